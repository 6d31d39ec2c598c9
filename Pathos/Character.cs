/*
 * Holds the state of one creature and answers rule queries about it. State changes go through the
 * internal Set methods and a few managed operations such as Move, Mount and SetEngulfed. Many
 * queries first resolve the effective body through GetEntity, GetLife, GetCurrentForm and similar.
 * These switch to the Polymorph data while one is set, and animated objects substitute their
 * asset, boulder, trap or fixture. A hold is a Stuck record read through GetStuck, so a rider
 * shares its steed's state, and engulfing links the holder's Stomach back to the victim. Prices,
 * weight, resistance and defence bonus are recomputed on every call.
 */
namespace Pathos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Inv.Support;

    public sealed partial class Character
    {
        internal bool TeleportFatigued;
        internal bool TemporarilyAddled;
        /// <summary>
        /// Talents gained beyond the entity's own. SetAcquiredTalents replaces the whole set, and
        /// HasAcquiredTalent tests it.
        /// </summary>
        internal readonly PropertySet AcquiredTalentSet;
        /// <summary>
        /// Timed properties. Null until the first AddTransient and reset to null by
        /// RemoveTransients. RemoveTransient can leave the list empty, which is why HasTransients
        /// also checks Count.
        /// </summary>
        private Inv.DistinctList<Transient> TransientList;
        /// <summary>
        /// Resistances gained during play, one entry per element. Kept null rather than empty:
        /// AdjustResistance and SetResistance drop it to null when the last entry goes, and
        /// AcquiredResistances maps null to an empty array.
        /// </summary>
        private Inv.DistinctList<Resistance> AcquiredResistanceList;
        /// <summary>
        /// One competency per skill, added through ForceCompetency. Unlike the two lists above,
        /// this one is never null.
        /// </summary>
        private readonly Inv.DistinctList<Competency> CompetencyList;

        /// <summary>
        /// Creates no components, so every property keeps its default, including null forms, meters
        /// and inventory.
        /// </summary>
        private Character()
        {
        }
        /// <summary>
        /// Creates every always-present component fresh, and Inventory is given this character. The
        /// optional parts (Polymorph, Stuck, Stomach, Animated, Worm and others) stay null until
        /// their Set methods run.
        /// </summary>
        internal Character(Actor Actor)
        {
            this.Actor = Actor;
            this.CurrentForm = new Form();
            this.MaximumForm = new Form();
            this.Nutrition = new Nutrition();
            this.Karma = new Karma();
            this.Life = new Meter();
            this.Mana = new Meter();
            this.Inventory = new Inventory(this);
            this.Knowledge = new Knowledge();
            this.Decision = new Decision();
            this.Activity = new Activity();
            this.TransientList = null;
            this.AcquiredResistanceList = null;
            this.CompetencyList = new Inv.DistinctList<Competency>();
            this.AcquiredTalentSet = new PropertySet();
        }

        public Actor Actor { get; private set; }
        public string Name { get; private set; }
        public Glyph Glyph { get; private set; }
        public Entity Entity { get; private set; }
        public Special Special { get; private set; }
        public Class Class { get; private set; }
        public Gender Gender { get; private set; }
        public Form CurrentForm { get; private set; }
        public Form MaximumForm { get; private set; }
        public Meter Life { get; private set; }
        public Meter Mana { get; private set; }
        public Polymorph Polymorph { get; private set; }
        public Nutrition Nutrition { get; private set; }
        public Karma Karma { get; private set; }
        public Inventory Inventory { get; private set; }
        public Knowledge Knowledge { get; private set; }
        public Square Square { get; private set; }
        public Resident Resident { get; private set; }
        public Decision Decision { get; private set; }
        public Activity Activity { get; private set; }
        public Party Party { get; internal set; }
        public Character Steed { get; private set; }
        public Character Rider { get; private set; }
        public Stuck Stuck { get; private set; }
        public Stomach Stomach { get; private set; }
        public Concealed Concealed { get; private set; }
        public Punishment Punishment { get; private set; }
        public Affliction Affliction { get; private set; }
        public Animated Animated { get; private set; }
        public Worm Worm { get; private set; }
        public int Level { get; private set; }
        public int Experience { get; private set; }
        public int Challenge { get; private set; }
        public bool Neutral { get; private set; }
        public bool Dormant { get; private set; }
        public bool Deceased { get; private set; }
        public bool Revenant { get; private set; }
        public bool Constructed { get; private set; }
        public Inv.Colour Pulsation { get; private set; }
        /// <summary>
        /// Never null: an absent list reads as an empty array, so callers can enumerate without
        /// checking.
        /// </summary>
        public IReadOnlyList<Resistance> AcquiredResistances => (IReadOnlyList<Resistance>)this.AcquiredResistanceList ?? Array.Empty<Pathos.Resistance>();
        public IReadOnlyList<Competency> Competencies => this.CompetencyList;
        public Script Script { get; private set; }
        public Dialogue Dialogue { get; private set; }

        /// <summary>
        /// For a character that has no script yet. The assertion runs only when Inv.Assert is
        /// enabled; otherwise an existing script is replaced by a new one. RequireScript is the
        /// variant that keeps an existing script.
        /// </summary>
        public Script InsertScript()
        {
            if (Inv.Assert.IsEnabled)
                Inv.Assert.Check(this.Script == null, "Script should not be recreated.");

            this.Script = new Script();

            return this.Script;
        }
        public Script RequireScript()
        {
            if (this.Script == null)
                this.Script = new Script();

            return this.Script;
        }
        public bool IsResident()
        {
            return this.Resident != null;
        }
        public bool IsResident(Square Square)
        {
            return this.Resident != null && this.Resident.Square == Square;
        }
        /// <summary>
        /// True only when this character is a resident of exactly this square and that resident
        /// record reports itself as a keeper.
        /// </summary>
        public bool IsResidentKeeper(Square Square)
        {
            return this.Resident != null && this.Resident.Square == Square && this.Resident.IsKeeper();
        }
        public bool HasAcquiredTalent(Property Property)
        {
            return AcquiredTalentSet.Contains(Property);
        }

        internal bool HasTransients()
        {
            return this.TransientList != null && this.TransientList.Count > 0;
        }
        internal IEnumerable<Transient> GetTransients()
        {
            return (IEnumerable<Transient>)this.TransientList ?? Array.Empty<Transient>();
        }
        internal bool HasTransient(Property Property)
        {
            return this.TransientList != null && this.TransientList.Any(T => T.Property == Property);
        }
        internal Transient GetTransient(Property Property)
        {
            return this.TransientList?.Find(T => T.Property == Property);
        }
        /// <summary>
        /// Appends without checking for an existing transient of the same property. ExtendTransient
        /// is the path that reuses an existing one.
        /// </summary>
        internal void AddTransient(Property Property, Clock End)
        {
            if (this.TransientList == null)
                this.TransientList = new Inv.DistinctList<Transient>();

            this.TransientList.Add(new Transient(Property, End));
        }
        /// <summary>
        /// Returns the existing transient after extending it. When none existed, it adds a new one
        /// ending at the episode's end and returns null. For a Motionless property, an existing
        /// transient keeps its end unchanged.
        /// </summary>
        internal Transient ExtendTransient(Property Property, Episode Episode)
        {
            var Transient = this.TransientList?.Find(T => T.Property == Property);
            if (Transient == null)
            {
                AddTransient(Property, Episode.End);
            }
            else if (!Property.Motionless)
            {
                Transient.Extend(Episode);
            }

            return Transient;
        }
        /// <summary>
        /// Removes every transient for the property but keeps the list, even if it becomes empty.
        /// </summary>
        internal void RemoveTransient(Property Property)
        {
            this.TransientList?.RemoveAll(T => T.Property == Property);
        }
        internal void RemoveTransients()
        {
            this.TransientList = null;
        }

        /// <summary>
        /// Moves an acquired resistance by DeltaPercent, never raising it above CapPercent. With a
        /// cap of 60: 30 plus 50 gives 60; an entry already at 70 stays at 70, because gains apply
        /// only below the cap; 30 minus 40 reaches -10 and removes the entry. A zero delta, or a
        /// loss on an element with no entry, changes nothing.
        /// </summary>
        internal void AdjustResistance(Element Element, int DeltaPercent, int CapPercent)
        {
            if (Inv.Assert.IsEnabled)
                Inv.Assert.Check(CapPercent >= 0 && CapPercent <= 100, "CapPercent must be between 0 and 100.");

            var Resistance = this.AcquiredResistanceList?.Find(R => R.Element == Element);

            if (Resistance != null)
            {
                if (DeltaPercent < 0)
                {
                    Resistance.Set(Resistance.Percent + DeltaPercent);
                    if (Resistance.Percent <= 0)
                    {
                        this.AcquiredResistanceList.Remove(Resistance);

                        // Removing the last entry resets the list to null, keeping the
                        // null-when-empty rule that AcquiredResistances relies on.
                        if (this.AcquiredResistanceList.Count == 0)
                            this.AcquiredResistanceList = null;
                    }
                }
                else if (DeltaPercent > 0 && Resistance.Percent < CapPercent)
                {
                    Resistance.Set(Math.Min(CapPercent, Resistance.Percent + DeltaPercent));
                }
            }
            else if (DeltaPercent > 0)
            {
                // A new entry starts at the delta clipped to the cap, so a delta of 80 with a cap
                // of 50 stores 50.
                Resistance = new Resistance(Element, Math.Min(CapPercent, DeltaPercent));

                if (this.AcquiredResistanceList == null)
                    this.AcquiredResistanceList = new Inv.DistinctList<Resistance>();

                this.AcquiredResistanceList.Add(Resistance);
            }
        }
        /// <summary>
        /// Sets the acquired value directly, with no cap. Zero or below deletes the entry and nulls
        /// the list when it becomes empty.
        /// </summary>
        internal void SetResistance(Element Element, int Percent)
        {
            var Resistance = this.AcquiredResistanceList?.Find(R => R.Element == Element);
            if (Percent <= 0)
            {
                if (Resistance != null)
                {
                    this.AcquiredResistanceList.Remove(Resistance);

                    if (this.AcquiredResistanceList.Count == 0)
                        this.AcquiredResistanceList = null;
                }
            }
            else
            {
                if (Resistance == null)
                {
                    Resistance = new Resistance(Element, Percent);

                    if (this.AcquiredResistanceList == null)
                        this.AcquiredResistanceList = new Inv.DistinctList<Resistance>();

                    this.AcquiredResistanceList.Add(Resistance);
                }
                else
                {
                    Resistance.Set(Percent);
                }
            }
        }
        /// <summary>
        /// Returns 100 at the first full source found, checked in this order: the effective
        /// entity's startup, the special's startup, class feats reached at the current level, the
        /// animated asset's equipment, then equipped stacks. Only if none applies is the acquired
        /// percentage used, or 0 when there is no entry. An acquired 40% therefore never shows once
        /// any source grants the element.
        /// </summary>
        internal int GetResistancePercent(Element Element)
        {
            var Entity = GetEntity();
            if (Entity != null && Entity.Startup.Resistances.Contains(Element))
                return 100;

            if (this.Special != null && this.Special.Startup.Resistances.Contains(Element))
                return 100;

            var Class = GetClass();
            if (Class != null)
            {
                // Stops at the first feat above the character's level, so feats listed after it
                // are never consulted. This relies on Class.Feats being in ascending level order.
                foreach (var Feat in Class.Feats)
                {
                    if (Feat.Level > this.Level)
                        break;

                    if (Feat.Resistances.Contains(Element))
                        return 100;
                }
            }

            if (IsAnimatedAsset(A => A.Item.Equip?.Resistances?.Contains(Element) == true))
                return 100;

            // Only stacks with a positive quantity count, so an emptied stack grants nothing.
            foreach (var Asset in this.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
            {
                if (Asset.Item.Equip?.Resistances?.Contains(Element) == true)
                    return 100;
            }

            return this.AcquiredResistanceList?.Find(R => R.Element == Element)?.Percent ?? 0;
        }
        /// <summary>
        /// Maps 0 to Chance.Never; any other value becomes a percentage chance, such as 40 in 100.
        /// </summary>
        internal Chance GetResistanceChance(Element Element)
        {
            var ResistancePercent = GetResistancePercent(Element);
            return ResistancePercent > 0 ? Chance.Of(ResistancePercent, 100) : Chance.Never;
        }
        internal bool HasCompleteResistance(Element Element)
        {
            return GetResistancePercent(Element) >= 100;
        }
        /// <summary>
        /// Lazily yields one label per element that has any resistance. At exactly 100 the label is
        /// the translated name alone; below that, the name is followed by the percentage, such as
        /// 40%. Elements at 0 are skipped.
        /// </summary>
        internal IEnumerable<string> GetResistances(IEnumerable<Element> Elements)
        {
            foreach (var Element in Elements)
            {
                var ResistancePercent = GetResistancePercent(Element);

                if (ResistancePercent > 0)
                {
                    if (ResistancePercent == 100)
                        yield return Translation.GetName(Element);
                    else
                        yield return $"{Translation.GetName(Element)} {ResistancePercent}%";
                }
            }
        }

        /// <summary>
        /// A null skill yields null without searching the list.
        /// </summary>
        internal Competency GetCompetency(Skill Skill)
        {
            return Skill != null ? this.CompetencyList.Find(C => C.Skill == Skill) : null;
        }
        /// <summary>
        /// Returns an existing competency untouched, even when an InitialQualification is passed.
        /// Otherwise it adds one with that qualification and its rating, or with a null
        /// qualification and a rating of -1000.
        /// </summary>
        internal Competency ForceCompetency(Skill Skill, Qualification InitialQualification = null)
        {
            var Competency = this.CompetencyList.Find(C => C.Skill == Skill);

            if (Competency == null)
            {
                Competency = new Competency(Skill, InitialQualification, InitialQualification?.Rating ?? -1000);

                this.CompetencyList.Add(Competency);
            }

            return Competency;
        }
        internal void RemoveCompetency(Skill Skill)
        {
            this.CompetencyList.RemoveAll(C => C.Skill == Skill);
        }
        internal void RemoveCompetencies()
        {
            this.CompetencyList.Clear();
        }

        /// <summary>
        /// Keeps the square's character slot and the map's character registry in step with Square.
        /// Leaving for another map, or for no square, goes through the source map's TakeCharacter.
        /// A step within the same map clears the source slot only if it still holds this character.
        /// Arrival mirrors this: PlaceCharacter on a new map, or claiming the target slot only when
        /// it is empty, so an occupied target keeps its occupant. Square is assigned between the
        /// two halves.
        /// </summary>
        internal void Move(Square TargetSquare)
        {
            var SourceSquare = this.Square;
            if (SourceSquare != null)
            {
                if (TargetSquare == null || SourceSquare.Map != TargetSquare.Map)
                {
                    this.Square.Map.TakeCharacter(this);
                }
                else if (SourceSquare.Character == this)
                {
                    SourceSquare.Character = null;
                }
            }

            this.Square = TargetSquare;

            if (TargetSquare != null)
            {
                if (SourceSquare == null || SourceSquare.Map != TargetSquare.Map)
                {
                    TargetSquare.Map.PlaceCharacter(this);
                }
                else if (TargetSquare.Character == null)
                {
                    TargetSquare.Character = this;
                }
            }
        }
        internal void SetName(string Name)
        {
            this.Name = Name;
        }
        internal void SetClass(Class Class)
        {
            this.Class = Class;
        }
        internal void SetGender(Gender Gender)
        {
            this.Gender = Gender;
        }
        internal void SetEntity(Entity Entity)
        {
            this.Entity = Entity;
        }
        internal void SetSpecial(Special Special)
        {
            this.Special = Special;
        }
        internal void SetGlyph(Glyph Glyph)
        {
            this.Glyph = Glyph;
        }
        internal void SetDeceased(bool Deceased)
        {
            this.Deceased = Deceased;
        }
        internal void SetNeutral(bool Neutral)
        {
            this.Neutral = Neutral;
        }
        internal void SetRevenant(bool Revenant)
        {
            this.Revenant = Revenant;
        }
        internal void SetDormant(bool Dormant)
        {
            this.Dormant = Dormant;
        }
        internal void SetConstructed(bool Constructed)
        {
            this.Constructed = Constructed;
        }
        internal void SetPulsation(Inv.Colour Pulsation)
        {
            this.Pulsation = Pulsation;
        }
        internal void SetStuck(Stuck Stuck)
        {
            this.Stuck = Stuck;
        }
        /// <summary>
        /// Sets one side of the link only. Mount and Dismount set both sides together.
        /// </summary>
        internal void SetSteed(Character Character)
        {
            this.Steed = Character;
        }
        internal void SetRider(Character Character)
        {
            this.Rider = Character;
        }
        /// <summary>
        /// Unlike Move, only changes the property. Neither the map nor any square's character slot
        /// is updated.
        /// </summary>
        internal void SetSquare(Square Square)
        {
            this.Square = Square;
        }
        internal void SetPolymorph(Polymorph Polymorph)
        {
            this.Polymorph = Polymorph;
        }
        internal void SetStomach(Stomach Stomach)
        {
            this.Stomach = Stomach;
        }
        internal void SetConcealed(Concealed Concealed)
        {
            this.Concealed = Concealed;
        }
        internal void SetPunished(Punishment Punishment)
        {
            this.Punishment = Punishment;
        }
        internal void SetAfflicted(Affliction Affliction)
        {
            this.Affliction = Affliction;
        }
        internal void SetAnimated(Animated Animated)
        {
            this.Animated = Animated;
        }
        internal void SetWorm(Worm Worm)
        {
            this.Worm = Worm;
        }
        internal void SetResident(Resident Resident)
        {
            this.Resident = Resident;
        }
        /// <summary>
        /// Replaces the whole set, dropping any talent not in the list.
        /// </summary>
        internal void SetAcquiredTalents(IReadOnlyList<Property> TalentList)
        {
            this.AcquiredTalentSet.Clear();
            this.AcquiredTalentSet.AddRange(TalentList);
        }

        /// <summary>
        /// Links both directions: this character becomes the rider and Character the steed. The
        /// assertions, active only when Inv.Assert is enabled, require both to be free beforehand.
        /// </summary>
        internal void Mount(Character Character)
        {
            if (Inv.Assert.IsEnabled)
            {
                Inv.Assert.Check(this.Steed == null, "Rider must not already have a steed.");
                Inv.Assert.Check(Character.Rider == null, "Steed must not already have a rider.");
            }

            this.Steed = Character;
            this.Steed.Rider = this;
        }
        /// <summary>
        /// Clears both directions. It must be called on the rider, because it reads this.Steed.
        /// </summary>
        internal void Dismount()
        {
            if (Inv.Assert.IsEnabled)
            {
                Inv.Assert.Check(this.Steed != null, "Rider must have a steed.");
                Inv.Assert.Check(this.Steed.Rider == this, "Steed must have this rider.");
            }

            this.Steed.Rider = null;
            this.Steed = null;
        }
        /// <summary>
        /// Each Stuck form records this character and its current square and differs only in holder
        /// and engulfment. A plain stuck has neither, a grapple has a holder, and an engulfment has
        /// both.
        /// </summary>
        internal void SetStuck(int Tries)
        {
            this.Stuck = new Stuck(this, this.Square, null, null, Tries);
        }
        internal void SetGrappled(Character HoldingCharacter, int Tries)
        {
            this.Stuck = new Stuck(this, this.Square, HoldingCharacter, null, Tries);
        }
        /// <summary>
        /// Besides the Stuck record, gives the holder a Stomach if it lacks one and records this
        /// character as consumed. If the stomach already holds someone, the earlier consumed
        /// character is kept.
        /// </summary>
        internal void SetEngulfed(Character HoldingCharacter, Engulfment Engulfment, int Tries)
        {
            this.Stuck = new Stuck(this, this.Square, HoldingCharacter, Engulfment, Tries);

            if (HoldingCharacter.Stomach == null)
                HoldingCharacter.SetStomach(new Stomach(HoldingCharacter));

            if (HoldingCharacter.Stomach.Consumed == null)
                HoldingCharacter.Stomach.SetConsumed(this);
        }
        /// <summary>
        /// Uses GetStuck, so a mounted rider struggles against its steed's hold. Does nothing when
        /// there is no hold.
        /// </summary>
        internal void Struggle()
        {
            GetStuck()?.Try();
        }
        /// <summary>
        /// Passes the record's full Tries count to Try in a single call.
        /// </summary>
        internal void EscapeStuck()
        {
            var Stuck = GetStuck();

            Stuck.Try(Stuck.Tries);
        }
        /// <summary>
        /// Undoes SetEngulfed. While the holder is still engulfing this character, its consumed
        /// slot is cleared, and its stomach is dropped only if the pouch holds no assets, so
        /// swallowed items keep the stomach alive. Only this.Stuck is cleared, never a steed's
        /// record.
        /// </summary>
        internal void Unstuck()
        {
            if (this.Stuck != null)
            {
                if (this.Stuck.IsEngulfment() && this.Stuck.IsHoldingCharacter() && this.Stuck.HoldingCharacter.IsEngulfing(this))
                {
                    this.Stuck.HoldingCharacter.Stomach.SetConsumed(null);

                    if (this.Stuck.HoldingCharacter.Stomach.Pouch.Count == 0)
                        this.Stuck.HoldingCharacter.Stomach = null;
                }

                this.Stuck = null;
            }
        }
        /// <summary>
        /// Items without an Appearance are always known. Disguised items need discovery, and the
        /// Ignorance punishment hides every discovery.
        /// </summary>
        internal bool IsKnown(Item Item)
        {
            return Item.Appearance == null || (!IsIgnorant() && this.Knowledge.IsDiscoveredItem(Item));
        }
        internal bool IsKnown(Entity Entity)
        {
            return !IsIgnorant() && this.Knowledge.IsEncounteredEntity(Entity);
        }
        /// <summary>
        /// Known when either the hatchling entity or the layer entity has been encountered.
        /// </summary>
        internal bool IsKnown(Egg Egg)
        {
            return IsKnown(Egg.Hatchling) || IsKnown(Egg.Layer);
        }
        /// <summary>
        /// Takes from the same place GetReachStash reads, and DiscardAsset drops into it: the
        /// holder's stomach while engulfed, otherwise the current square.
        /// </summary>
        internal void ReachAsset(Asset Asset)
        {
            if (IsEngulfed())
            {
                GetStuck().HoldingCharacter.Stomach.RemoveAsset(Asset);
            }
            else
            {
                this.Square.RemoveAsset(Asset);
            }
        }
        internal void DiscardAsset(Asset Asset)
        {
            if (IsEngulfed())
            {
                GetStuck().HoldingCharacter.Stomach.PlaceAsset(Asset);
            }
            else
            {
                this.Square.PlaceAsset(Asset);
            }
        }

        internal bool IsPolymorphed()
        {
            return this.Polymorph != null;
        }
        /// <summary>
        /// 0 outside a party.
        /// </summary>
        internal int AllyCount()
        {
            return this.Party != null ? this.Party.GetAllyCount() : 0;
        }
        internal void DumpSkills()
        {
            this.CompetencyList.Clear();
        }
        /// <summary>
        /// An animated container carries in its own stash, asset container before fixture
        /// container. Every other character carries in Inventory.Carried.
        /// </summary>
        internal Stash GetCarryStash()
        {
            return this.Animated?.Asset?.Container?.Stash ?? this.Animated?.Fixture?.Container?.Stash ?? this.Inventory.Carried;
        }
        /// <summary>
        /// Creates an empty square stash on first use, so a character standing on a square always
        /// gets a stash back.
        /// </summary>
        internal Stash GetReachStash()
        {
            if (IsEngulfed())
            {
                return GetStuck().HoldingCharacter.Stomach.Pouch;
            }
            else
            {
                if (this.Square.Stash == null)
                    this.Square.SetStash(new Stash(null));

                return this.Square.Stash;
            }
        }

        internal void SetActor(Actor Actor)
        {
            this.Actor = Actor;
        }
        /// <summary>
        /// Negative values clamp to 0; SetExperience and SetChallenge follow the same rule.
        /// </summary>
        internal void SetLevel(int Level)
        {
            if (Level >= 0)
            {
                this.Level = Level;
            }
            else
            {
                this.Level = 0;
            }
        }
        internal void SetExperience(int Experience)
        {
            if (Experience >= 0)
            {
                this.Experience = Experience;
            }
            else
            {
                this.Experience = 0;
            }
        }
        internal void SetChallenge(int Challenge)
        {
            if (Challenge >= 0)
            {
                this.Challenge = Challenge;
            }
            else
            {
                this.Challenge = 0;
            }
        }

        /// <summary>
        /// Unit price times quantity, skipping the multiplication when the quantity is exactly 1.
        /// Example: 3000 coins times 1000000 is 3000000000, which exceeds int.MaxValue, so the line
        /// price becomes 2147483647 coins.
        /// </summary>
        internal Gold GetLinePrice(Asset Asset)
        {
            var Price = GetUnitPrice(Asset);
            if(Asset.Quantity != 1)
            {
                // NOTE: multiplication in long in order to cap at 2^31-1.
                var LineCoins = (long)Price.GetCoins() * Asset.Quantity;

                if (LineCoins > int.MaxValue)
                    Price = Gold.FromCoins(int.MaxValue);
                else
                    Price = Gold.FromCoins((int)LineCoins);
            }
            return Price;
        }
        /// <summary>
        /// Builds the price step by step in a long and clamps it to int.MaxValue only at the end.
        /// Replicated assets are free. While the item is undiscovered or the character is ignorant,
        /// the appearance price is used, so an unidentified item prices as its disguise.
        /// </summary>
        internal Gold GetUnitPrice(Asset Asset)
        {
            if (Asset.Replicated)
                return Gold.Zero;

            long Coins;

            if (Asset.Item.Appearance != null && Asset.Item.Appearance.Price.HasValue && (IsIgnorant() || !this.Knowledge.IsDiscoveredItem(Asset.Item)))
                Coins = Asset.Item.Appearance.Price.Value.GetCoins();
            else
                Coins = Asset.Item.Price.GetCoins();

            // Enchantment adds a tenth of the price per rank, moving the price by at least one
            // coin per rank. Examples: 100 coins at +2 adds 20, giving 120. 5 coins at +1 computes
            // 0.5, which truncates to 0 and is raised to 1, giving 6. 5 coins at -1 truncates to 0
            // and is lowered to -1, giving 4. The floor of 1 keeps any enchanted item priced.
            if (Asset.Enchantment.HasValue && Asset.Enchantment.Value.GetRank() != 0)
            {
                var Rank = Asset.Enchantment.Value.GetRank();

                var EnchantCoins = (long)(Coins * (Rank * 0.1f));

                if ((Rank > 0 && EnchantCoins < Rank) || (Rank < 0 && EnchantCoins > Rank))
                    EnchantCoins = Rank; // Boosts and nerfs apply a minimum swing in value.
                
                Coins += EnchantCoins;

                if (Coins < 1)
                    Coins = 1;
            }
            // Scales by the share of charges left, rounding up: 120 coins with 3 of 5 charges
            // gives ceil(360 / 5) = 72.
            if (Asset.Charges != null)
                Coins = (long)Math.Ceiling((float)(Coins * Asset.Charges.Remaining) / Asset.Charges.Capacity);

            // Eggs and tins add 10 coins per level of the hatchling or of the tin.
            if (Asset.IsEgg())
                Coins += Asset.Egg.Hatchling.Level * 10;

            if (Asset.IsTin())
                Coins += Asset.Tin.Level * 10;

            // A non-mundane sanctity adds a tenth of the price, at least one coin, times its
            // Factor. At 72 coins the step is 7, so a Factor of 2 adds 14 and a Factor of -1
            // subtracts 7. The total is floored at 1 coin.
            var Sanctity = Asset.GetSanctity();
            if (!Sanctity.IsMundane)
            {
                var MultiplierCoins = (long)(Coins * 0.1f);
                if (MultiplierCoins == 0)
                    MultiplierCoins = 1;

                Coins += MultiplierCoins * Sanctity.Factor;

                if (Coins < 1)
                    Coins = 1;
            }

            if (Coins > int.MaxValue)
                Coins = int.MaxValue;

            return Gold.FromCoins((int)Coins);
        }
        /// <summary>
        /// Armour and weapons need a qualification in their skill. A classless character also
        /// refuses a melee weapon weaker than its natural attacks, comparing rounded damage
        /// averages, each at least 1. Example: attacks averaging 5 and 3.5 (rounded to even as 4)
        /// total 9, which beats a weapon averaging 4.5 (rounded to 4), so the weapon is refused.
        /// </summary>
        internal bool CanUtiliseAsset(Asset Asset)
        {
            if (Asset.Item.IsArmour() && !IsSkilled(Asset.Item.Armour.Skill))
                return false;

            if (Asset.Item.IsWeapon())
            {
                if (!IsSkilled(Asset.Item.Weapon.Skill))
                    return false;

                if (this.Class == null && Asset.Item.IsMeleeWeapon())
                {
                    var PlayerWeaponAverage = Math.Max(1, (int)Math.Round(Asset.DamageDice().Average()));
                    var EntityWeaponAverage = 0;

                    foreach (var Attack in GetAttacks())
                        EntityWeaponAverage += Math.Max(1, (int)Math.Round(Attack.DamageDice.Average()));

                    if (EntityWeaponAverage > PlayerWeaponAverage)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An engulfed character reaches only the holder's stomach pouch; otherwise it reaches its
        /// current square. Having no square means nothing is in reach.
        /// </summary>
        internal bool CanReachAssets()
        {
            if (IsEngulfed())
                return GetStuck().HoldingCharacter.Stomach.Pouch.Count > 0;
            else
                return this.Square != null ? this.Square.HasAssets() : false;
        }
        internal IEnumerable<Asset> GetReachAssets()
        {
            if (IsEngulfed())
                return GetStuck().HoldingCharacter.Stomach.Pouch.GetAssets();
            else
                return this.Square != null ? this.Square.GetAssets() : Array.Empty<Asset>();
        }
        /// <summary>
        /// The last asset in reach order, or null when nothing is reachable.
        /// </summary>
        internal Asset TopReachAsset()
        {
            return GetReachAssets().LastOrDefault();
        }

        internal Gold RecruitmentCost(Recruitment Recruitment)
        {
            var Price = Recruitment.Cost; // NOTE: by-value Gold copying is intentional here.

            if (IsWanted())
                Price *= 2; // double the price when wanted.

            return Price;
        }
        /// <summary>
        /// Null when the spell has no mastery in the character's knowledge.
        /// </summary>
        internal Mastery GetMastery(Spell Spell)
        {
            return this.Knowledge.GetMasteries().Find(M => M.Spell == Spell);
        }
        /// <summary>
        /// Each mastery level beyond the first cuts the cost by Spell.Level / 2 + 1, and casting
        /// without a qualification doubles the result. Example: a level 5 spell costing 20 at
        /// mastery 3 gives 20 - 2 * 3 = 14, or 28 when unqualified. A null mastery returns
        /// int.MaxValue.
        /// </summary>
        internal int SpellCost(Mastery Mastery, Qualification Qualification)
        {
            if (Mastery == null)
                return int.MaxValue;

            var Spell = Mastery.Spell;

            var SpellMana = Spell.Mana;
            var SpellCasting = Spell.Level / 2 + 1;

            SpellMana -= (Mastery.Level - 1) * SpellCasting;

            if (Qualification == null)
                SpellMana *= 2;

            return SpellMana;
        }
        /// <summary>
        /// Looks up the adept tier for the character's qualification in the spell school's skill,
        /// passing null when unqualified.
        /// </summary>
        internal Adept GetAdept(Spell Spell)
        {
            return Spell.GetAdept(GetQualification(Spell.School.Skill));
        }

        internal bool IsActor()
        {
            return this.Actor != null;
        }
        /// <summary>
        /// An animated asset uses its item's drop sound; all others use the effective entity's
        /// sonic.
        /// </summary>
        internal Sonic GetSonic()
        {
            return IsAnimatedAsset() ? this.Animated.Asset.DropSonic : GetEntity().Sonic;
        }
        /// <summary>
        /// Precedence: an affliction taint, then purple for revenants, then the stored Pulsation. A
        /// null at each step falls through to the next.
        /// </summary>
        internal Inv.Colour GetPulsation()
        {
            return this.Affliction?.Taint ?? (Revenant ? Inv.Colour.Purple : null) ?? Pulsation;
        }
        /// <summary>
        /// One plus one per four levels: levels 0 to 3 give 1, levels 4 to 7 give 2.
        /// </summary>
        internal int GetSkillBonus()
        {
            return this.Level / 4 + 1;
        }
        /// <summary>
        /// Skilled means having a competency with a non-null qualification. A competency added by
        /// ForceCompetency without a qualification does not count here, though HasCompetency counts
        /// it.
        /// </summary>
        internal bool IsSkilled(Skill Skill)
        {
            return Skill != null ? GetQualification(Skill) != null : false;
        }
        internal bool HasCompetency(Skill Skill)
        {
            return this.CompetencyList.Any(C => C.Skill == Skill);
        }
        internal Qualification GetQualification(Skill Skill)
        {
            return GetCompetency(Skill)?.Qualification;
        }
        internal bool HasAttacks()
        {
            return GetEntity().Attacks.Count > 0;
        }
        /// <summary>
        /// Prefers close combat when the body has attacks, or when it has no retaliations at all.
        /// </summary>
        internal bool ShouldCloseCombat()
        {
            return HasAttacks() || !HasRetaliations();
        }
        internal IReadOnlyList<Attack> GetAttacks()
        {
            return GetEntity().Attacks;
        }
        internal IEnumerable<Attack> GetMeleeAttacks()
        {
            foreach (var Attack in GetAttacks())
            {
                if (!Attack.IsRanged())
                    yield return Attack;
            }
        }
        internal IEnumerable<Attack> GetRangedAttacks()
        {
            foreach (var Attack in GetAttacks())
            {
                if (Attack.IsRanged())
                    yield return Attack;
            }
        }
        /// <summary>
        /// Keeps only retaliations with no WhenDeceased value.
        /// </summary>
        internal IEnumerable<Retaliation> GetImpactRetaliations()
        {
            return GetEntity().Retaliations.Where(R => !R.WhenDeceased.HasValue);
        }
        internal bool HasImpactRetaliations()
        {
            return GetImpactRetaliations().Any();
        }
        internal bool HasRetaliations()
        {
            return GetEntity().Retaliations.Count > 0;
        }
        /// <summary>
        /// Returns the defence adjustment relative to the natural entity. For a level away from the
        /// entity's own, it interpolates along the chain of lesser and greater entities. Animated
        /// characters get half their level. Base entities, or a level equal to the entity's, get 0.
        /// </summary>
        internal int GetPromotionBonus()
        {
            var Result = 0;

            if (IsAnimated())
            {
                Result = this.Level / 2;
            }
            else
            {
                var Entity = GetEntity();

                var ProjectedDistance = this.Level - Entity.Level;

                if (Entity.IsBase || ProjectedDistance == 0)
                {
                    Result = 0;
                }
                else if (ProjectedDistance < 0)
                {
                    // Find the lesser form that's adjacent to the actual level.
                    var NativeDefence = Entity.Defence.Baseline;

                    // Steps down while the next lesser form is at or above the character's level.
                    // Example: native level 8 with baseline 14, character level 5, lesser form at
                    // level 4 with baseline 10. The fraction is 3 / 4 = 0.75, so 14 - (int)(0.75 *
                    // 4) = 11, and the result is 11 - 14 = -3. Without a lesser form, the
                    // interpolation runs toward level 0 and defence 0.
                    var LesserForm = Entity.LesserEntity();

                    while (LesserForm != null && LesserForm.Level >= this.Level)
                    {
                        Entity = LesserForm;

                        ProjectedDistance = this.Level - Entity.Level;

                        LesserForm = Entity.LesserEntity();
                    }

                    var LesserLevel = LesserForm?.Level ?? 0;
                    var LesserDefence = LesserForm?.Defence.Baseline ?? 0;

                    var LesserBonus = (float)-ProjectedDistance / (Entity.Level - LesserLevel);

                    Result = (Entity.Defence.Baseline - (int)(LesserBonus * (Entity.Defence.Baseline - LesserDefence))) - NativeDefence;
                }
                else
                {
                    // NativeDefence is captured before the walk, so the result stays relative to
                    // the natural entity even after Entity moves up the chain.
                    var NativeDefence = Entity.Defence.Baseline;

                    // Find the greater form that's adjacent to the actual level.
                    var GreaterForm = Entity.GreaterEntity();
                    // Steps up to the highest form not above the character's level. Example:
                    // entity level 4 with baseline 10, character level 6, greater form at level 8
                    // with baseline 14. The fraction is 2 / 4 = 0.5, so 10 + (int)(0.5 * 4) = 12,
                    // a result of 2. With no greater form, the next step is placed at level (4 +
                    // 1) * 2 = 10 with baseline 10 + 6 = 16.
                    while (GreaterForm != null && GreaterForm.Level <= this.Level)
                    {
                        Entity = GreaterForm;

                        ProjectedDistance = this.Level - Entity.Level;

                        GreaterForm = Entity.GreaterEntity();
                    }

                    var GreaterLevel = GreaterForm?.Level ?? ((Entity.Level + 1) * 2);
                    var GreaterDefence = GreaterForm?.Defence.Baseline ?? Entity.Defence.Baseline + (GreaterLevel - Entity.Level);

                    var GreaterBonus = (float)ProjectedDistance / (GreaterLevel - Entity.Level);

                    Result = (Entity.Defence.Baseline + (int)(GreaterBonus * (GreaterDefence - Entity.Defence.Baseline))) - NativeDefence;

                    // Cap the boost at the baseline of the next adjacent form.
                    if (Result > GreaterDefence)
                        Result = GreaterDefence;
                }
            }

            return Result;
        }
        /// <summary>
        /// Sums the enchantment ranks of every damage-boosting item, the animated asset included.
        /// An unenchanted item adds 0, and negative ranks lower the total.
        /// </summary>
        internal int GetDamageBoost()
        {
            var Result = 0;

            if (IsAnimatedAsset(A => A.Item.Equip != null && A.Item.Equip.DamageBoost)) // always available if equipped.
                Result += (this.Animated.Asset.Enchantment ?? Modifier.Zero).GetRank();

            foreach (var Asset in this.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
            {
                if (Asset.Item.Equip != null && Asset.Item.Equip.DamageBoost)
                    Result += (Asset.Enchantment ?? Modifier.Zero).GetRank();
            }

            return Result;
        }
        /// <summary>
        /// A mounted rider shares its steed's Stuck record, so every stuck, trapped, engulfed and
        /// grappled query on a rider reads the steed.
        /// </summary>
        internal Stuck GetStuck()
        {
            return this.Steed != null ? this.Steed.Stuck : this.Stuck;
        }
        /// <summary>
        /// A nonzero stored challenge wins. Otherwise the value is (Level + 1) squared plus 2 *
        /// Level: level 0 gives 1, and level 3 gives 16 + 6 = 22.
        /// </summary>
        internal int GetChallenge()
        {
            return this.Challenge == 0 ? (((this.Level + 1) * (this.Level + 1)) + (this.Level * 2)) : this.Challenge;
        }
        /// <summary>
        /// The same body: the character itself or, for a worm, its head or any tail segment.
        /// </summary>
        internal bool IsComposed(Character Character)
        {
            if (Character == null)
                return false;

            if (Character == this)
                return true;

            if (this.Worm != null)
            {
                if (this.Worm.Head == Character || this.Worm.Tails.Contains(Character))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Allied when composed with this character, in the same non-null party, or a tail segment
        /// whose head is allied. The last check recurses once, on the head.
        /// </summary>
        internal bool IsAllied(Character Character)
        {
            if (Character == null)
                return false;

            if (IsComposed(Character))
                return true;

            if (this.Party != null && this.Party == Character.Party)
                return true;

            // NOTE: characters in worms that are not the head compose with their head.
            if (Character.Worm != null && Character.Worm.Head != Character && IsAllied(Character.Worm.Head))
                return true;

            return false;
        }
        /// <summary>
        /// An ally that is also domestic, is the party leader, or has a loyalty of Clock.Zero.
        /// </summary>
        internal bool IsTameAllied(Character Character)
        {
            return IsAllied(Character) && (Character.Entity.IsDomestic || this.Party.Leader == Character || this.Party.GetLoyalty(Character) == Clock.Zero);
        }
        internal bool IsStuck()
        {
            var Stuck = GetStuck();

            return Stuck != null ? Stuck.IsStill() : false;
        }
        internal bool IsTrappedUnderground()
        {
            return IsTrapped() && GetStuck().HeldSquare.Trap.Device.StuckUnderground;
        }
        /// <summary>
        /// Held in place by the square itself: still, not an engulfment, no holding character, and
        /// a trap on the held square.
        /// </summary>
        internal bool IsTrapped()
        {
            return IsStuck() && !GetStuck().IsEngulfment() && !GetStuck().IsHoldingCharacter() && GetStuck().HeldSquare.Trap != null;
        }
        internal bool IsEngulfing()
        {
            return this.Stomach != null && this.Stomach.Consumed != null;
        }
        internal bool IsEngulfing(Character Character)
        {
            return IsEngulfing() && this.Stomach.Consumed == Character;
        }
        /// <summary>
        /// Needs the record to be still as well as an engulfment. A record that is no longer still
        /// counts as neither engulfed nor grappled.
        /// </summary>
        internal bool IsEngulfed()
        {
            var Stuck = GetStuck();

            return Stuck != null && Stuck.IsStill() && Stuck.IsEngulfment() && Stuck.IsHoldingCharacter();
        }
        internal bool IsEngulfedBy(Character ByCharacter)
        {
            return IsEngulfed() && GetStuck().IsHoldingCharacter(ByCharacter);
        }
        internal bool IsGrappled()
        {
            var Stuck = GetStuck();

            return Stuck != null && Stuck.IsStill() && !Stuck.IsEngulfment() && Stuck.IsHoldingCharacter();
        }
        internal bool IsGrappledBy(Character ByCharacter)
        {
            return IsGrappled() && GetStuck().IsHoldingCharacter(ByCharacter);
        }
        internal bool IsConcealed()
        {
            return this.Concealed != null;
        }
        internal bool IsMimic()
        {
            return this.Concealed != null && this.Concealed.IsMimic();
        }
        internal bool IsPunished()
        {
            return this.Punishment != null;
        }
        internal bool IsPursued()
        {
            return this.Punishment != null && this.Punishment.PursuitHorde != null;
        }
        internal bool IsAfflicted()
        {
            return this.Affliction != null;
        }
        internal bool IsImpeded()
        {
            return this.Punishment != null && this.Punishment.Impediment != null;
        }
        internal bool IsIlliterate()
        {
            return this.Punishment != null && this.Punishment.Illiteracy;
        }
        /// <summary>
        /// Ignorance also switches off item and entity knowledge in IsKnown and the discovered
        /// price in GetUnitPrice.
        /// </summary>
        internal bool IsIgnorant()
        {
            return this.Punishment != null && this.Punishment.Ignorance;
        }
        internal bool IsShunned()
        {
            return this.Punishment != null && this.Punishment.Shunned;
        }
        internal bool IsWanted()
        {
            return this.Punishment != null && this.Punishment.Wanted;
        }
        internal bool IsContrary()
        {
            return this.Punishment != null && this.Punishment.Contrary;
        }
        internal bool IsCompulsed()
        {
            return this.Punishment != null && this.Punishment.Compulsions != null;
        }
        internal bool IsConversionMaterial()
        {
            return this.Punishment != null && this.Punishment.ConversionMaterial != null;
        }
        internal bool IsConversionSanctity()
        {
            return this.Punishment != null && this.Punishment.ConversionSanctity != null;
        }
        /// <summary>
        /// Judged on the current body's diet through GetDiet, so a polymorph can change it.
        /// </summary>
        internal bool IsInediate()
        {
            return GetDiet().IsNone();
        }
        internal bool IsPassthrough()
        {
            return this.Square != null ? this.Square.RequiresPhasing() : false;
        }
        internal bool IsAnimated()
        {
            return this.Animated != null;
        }
        internal bool IsAnimatedAsset()
        {
            return IsAnimated() && this.Animated.Asset != null;
        }
        /// <summary>
        /// True for an animated asset or fixture that has a container, the same cases GetCarryStash
        /// reads a stash from.
        /// </summary>
        internal bool IsAnimatedStash()
        {
            return (IsAnimatedAsset() && this.Animated.Asset.Container != null) || (IsAnimatedFixture() && this.Animated.Fixture.Container != null);
        }
        internal bool IsAnimatedAsset(Func<Asset, bool> Function)
        {
            return IsAnimatedAsset() && Function(this.Animated.Asset);
        }
        internal bool IsAnimatedAsset(Asset Asset)
        {
            return IsAnimated() && this.Animated.Asset == Asset;
        }
        internal bool IsAnimatedBoulder()
        {
            return IsAnimated() && this.Animated.Boulder != null;
        }
        internal bool IsAnimatedPrisoner()
        {
            return IsAnimated() && this.Animated.Boulder?.Prisoner != null;
        }
        internal bool IsAnimatedTrap()
        {
            return IsAnimated() && this.Animated.Trap != null;
        }
        internal bool IsAnimatedFixture()
        {
            return IsAnimated() && this.Animated.Fixture != null;
        }
        internal bool IsAnimatedFixture(Func<Fixture, bool> Function)
        {
            return IsAnimatedFixture() && Function(this.Animated.Fixture);
        }
        internal bool CanHide()
        {
            return GetEntity().IsHiding();
        }
        internal bool CanMimic()
        {
            return GetEntity().IsMimicking();
        }
        /// <summary>
        /// An animated steed may be the same size as the rider; any other steed must be strictly
        /// larger.
        /// </summary>
        internal bool CanMount(Character Steed)
        {
            return Steed.IsAnimated() ? GetSize() <= Steed.GetSize() : GetSize() < Steed.GetSize();
        }
        internal bool CanIngest(Material Material)
        {
            return GetDiet().Materials.Contains(Material);
        }

        /// <summary>
        /// The polymorph entity's diet takes priority; otherwise a special's diet overrides the
        /// natural entity's.
        /// </summary>
        internal Diet GetDiet()
        {
            return IsPolymorphed() ? this.Polymorph.Entity.Diet : (this.Special?.Diet ?? this.Entity.Diet);
        }
        /// <summary>
        /// Life, mana and forms are held twice, as a natural set on this character and a separate
        /// set on the Polymorph. These getters return the Polymorph set while polymorphed.
        /// </summary>
        internal Meter GetLife()
        {
            return !IsPolymorphed() ? this.Life : this.Polymorph.Life;
        }
        internal Meter GetMana()
        {
            return !IsPolymorphed() ? this.Mana : this.Polymorph.Mana;
        }
        internal Form GetMaximumForm()
        {
            return !IsPolymorphed() ? this.MaximumForm : this.Polymorph.MaximumForm;
        }
        internal Form GetCurrentForm()
        {
            return !IsPolymorphed() ? this.CurrentForm : this.Polymorph.CurrentForm;
        }
        internal Form GetLimitForm()
        {
            return GetEntity().LimitForm;
        }
        /// <summary>
        /// Starts from the current form, or the natural one when ForceNatural is set, then applies
        /// the animated asset and each equipped stack with a quantity above 0. The form is cloned
        /// on the first change, so the stored form is never altered. With no crippling or boosting
        /// items, the same instance is returned.
        /// </summary>
        internal Form GetActiveForm(bool ForceNatural = false)
        {
            var ThisForm = ForceNatural ? CurrentForm : GetCurrentForm();
            var Result = ThisForm;
            void ApplyForm(Asset Asset)
            {
                if (Asset.Item.Equip != null)
                {
                    // Crippling caps each listed ability at 3 before this item's own boost
                    // applies, and a later item's boost can raise it again. Example: a score of 16
                    // is crippled to 3, then a +2 boost makes it 5.
                    if (Asset.Item.Equip.CrippleAttributes != null)
                    {
                        if (ReferenceEquals(Result, ThisForm)) // lazy clone, only when needed.
                        {
                            Result = new Pathos.Form();
                            Result.Assign(ThisForm);
                        }

                        foreach (var Attribute in Asset.Item.Equip.CrippleAttributes)
                        {
                            var Ability = Result[Attribute];
                            if (Ability.Score > 3)
                                Ability.Score = 3;
                        }
                    }

                    if (Asset.Item.Equip.BoostAttributes != null && Asset.Enchantment != null && Asset.Enchantment != Modifier.Zero)
                    {
                        if (ReferenceEquals(Result, ThisForm)) // lazy clone, only when needed.
                        {
                            Result = new Pathos.Form();
                            Result.Assign(ThisForm);
                        }

                        foreach (var Attribute in Asset.Item.Equip.BoostAttributes)
                        {
                            var Ability = Result[Attribute];
                            Ability.Score += Asset.Enchantment.Value.GetRank();
                        }
                    }
                }
            }

            if (IsAnimatedAsset())
                ApplyForm(this.Animated.Asset);

            foreach (var Asset in this.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
                ApplyForm(Asset);

            return Result;
        }
        /// <summary>
        /// For a non-base entity whose level differs from the character's, weight is interpolated
        /// between neighbouring forms as in GetPromotionBonus, and a special's multiplier is
        /// applied last. Example: entity level 6 weighing 300 units, character level 3, no lesser
        /// form. The fraction is 0.5, so 300 - (long)(0.5 * 150) = 225, and a multiplier of 1.5
        /// makes it 337.
        /// </summary>
        internal Weight GetWeight()
        {
            long WeightUnits;

            if (IsAnimated())
            {
                WeightUnits = this.Animated.GetWeight().GetUnits();
            }
            else
            {
                var Entity = GetEntity();

                var ProjectedDistance = this.Level - Entity.Level;

                if (Entity.IsBase || ProjectedDistance == 0)
                {
                    WeightUnits = Entity.Weight.GetUnits();
                }
                else if (ProjectedDistance < 0)
                {
                    // Find the lesser form that's adjacent to the actual level.
                    var LesserForm = Entity.LesserEntity();
                    while (LesserForm != null && LesserForm.Level >= this.Level)
                    {
                        Entity = LesserForm;

                        ProjectedDistance = this.Level - Entity.Level;

                        LesserForm = Entity.LesserEntity();
                    }

                    var LesserLevel = LesserForm?.Level ?? 0;
                    // Missing neighbours fall back to half the weight at level 0 below, or double
                    // the weight at level (Level + 1) * 2 above.
                    var LesserWeight = LesserForm?.Weight ?? Entity.Weight / 2;

                    var LesserBonus = (float)-ProjectedDistance / (Entity.Level - LesserLevel);

                    WeightUnits = Entity.Weight.GetUnits() - (long)(LesserBonus * (Entity.Weight - LesserWeight).GetUnits());
                }
                else
                {
                    // Find the greater form that's adjacent to the actual level.
                    var GreaterForm = Entity.GreaterEntity();
                    while (GreaterForm != null && GreaterForm.Level <= this.Level)
                    {
                        Entity = GreaterForm;

                        ProjectedDistance = this.Level - Entity.Level;

                        GreaterForm = Entity.GreaterEntity();
                    }

                    var GreaterLevel = GreaterForm?.Level ?? ((Entity.Level + 1) * 2);
                    var GreaterWeight = GreaterForm?.Weight ?? Entity.Weight * 2;

                    var GreaterBonus = (float)ProjectedDistance / (GreaterLevel - Entity.Level);

                    WeightUnits = Entity.Weight.GetUnits() + (long)(GreaterBonus * (GreaterWeight - Entity.Weight).GetUnits());
                }
            }

            if (this.Special != null && this.Special.WeightMultiplier != 1f)
                WeightUnits = (long)(WeightUnits * this.Special.WeightMultiplier);

            return Weight.FromUnits(WeightUnits);
        }
        /// <summary>
        /// The polymorph entity's size first, then the animated object's, then the natural
        /// entity's.
        /// </summary>
        internal Size GetSize()
        {
            return IsPolymorphed() ? this.Polymorph.Entity.Size : (IsAnimated() ? this.Animated.GetSize() : this.Entity.Size);
        }
        internal Material GetMaterial()
        {
            // An animated object without a material of its own falls back to the natural entity's.
            // A special's mask figure supplies the material only when the character is neither
            // polymorphed nor animated.
            return IsPolymorphed() ? this.Polymorph.Entity.Figure.Material : (IsAnimated() ? this.Animated.GetMaterial() ?? this.Entity.Figure.Material : this.Special?.MaskFigure?.Material ?? this.Entity.Figure.Material);
        }
        /// <summary>
        /// A polymorph without an entity falls back to the natural entity, so the result is
        /// non-null whenever Entity is.
        /// </summary>
        internal Entity GetEntity()
        {
            return IsPolymorphed() ? (this.Polymorph.Entity ?? this.Entity) : this.Entity;
        }
        /// <summary>
        /// The special's mask applies only to the natural body, not while polymorphed.
        /// </summary>
        internal Figure GetFigure()
        {
            var Result = GetEntity().Figure;

            if (this.Special?.MaskFigure != null && !IsPolymorphed())
                Result = Result.Mask(this.Special.MaskFigure);

            return Result;
        }
        internal Class GetClass()
        {
            return this.Class;
        }
        internal Special GetSpecial()
        {
            return this.Special;
        }
        /// <summary>
        /// Precedence: a given name, then the polymorph's name or entity, then an animated object's
        /// name, then the entity's name, then Nameless. Animated names return early through
        /// AnimateName and so skip the revenant format applied at the end. AnimateName reads
        /// Result, so it is called only after Result is assigned.
        /// </summary>
        internal string GetName(Actor Actor)
        {
            string Result;
            string AnimateName()
            {
                return Format.animate_CharacterName.Get(Result);
            }
            if (this.Name != null)
            {
                Result = Translation.GetCharacterName(Name);
            }
            else if (IsPolymorphed() && this.Polymorph.Entity != null)
            {
                if (this.Polymorph.Name != null)
                    Result = Translation.GetCharacterName(this.Polymorph.Name);
                else
                    Result = Translation.GetName(this.Polymorph.Entity);
            }
            else if (IsAnimatedAsset())
            {
                // With an Actor, the item is described through Actor.Describe rather than by its
                // plain translated name.
                if (Actor != null)
                    Result = Actor.Describe(this.Animated.Asset.Item);
                else
                    Result = Translation.GetName(this.Animated.Asset.Item);

                return AnimateName();
            }
            else if (IsAnimatedBoulder())
            {
                Result = this.Animated.Boulder.GetName(Actor);

                return AnimateName();
            }
            else if (IsAnimatedTrap())
            {
                Result = Translation.GetName(this.Animated.Trap.Device);

                return AnimateName();
            }
            else if (IsAnimatedFixture())
            {
                Result = Translation.GetName(this.Animated.Fixture.Feature);

                return AnimateName();
            }
            else if (this.Entity != null)
            {
                Result = Translation.GetName(this.Entity);
            }
            else
                Result = "Nameless";

            if (this.Revenant)
                return Format.revenant_CharacterName.Get(Result);

            return Result;
        }
        /// <summary>
        /// Uses the polymorph's glyph, or the polymorph entity's glyph when it has none. The
        /// Polymorph field is checked directly, matching IsPolymorphed.
        /// </summary>
        internal Glyph GetGlyph()
        {
            if (this.Polymorph != null)
                return this.Polymorph.Glyph ?? this.Polymorph.Entity.Glyph;
            else
                return this.Glyph;
        }
        /// <summary>
        /// Untranslated counterpart of GetName: the raw name, the polymorph entity's name, or the
        /// natural entity's name.
        /// </summary>
        internal string GetCause()
        {
            if (this.Name != null)
                return this.Name;
            else if (IsPolymorphed())
                return this.Polymorph.Entity.Name;
            else
                return this.Entity.Name;
        }
        internal bool IsObscuredFrom(Square ViewSquare)
        {
            return this.Square == null || this.Square.IsObscuredFrom(ViewSquare);
        }
        /// <summary>
        /// Requires the chosen light to have a Light state that is on. An unlit best light is not
        /// replaced by a weaker lit one.
        /// </summary>
        internal bool HasLight()
        {
            var Asset = GetLightAsset();

            return Asset != null && Asset.Light != null && Asset.Light.On;
        }
        /// <summary>
        /// Picks the equipped light with the longest range, skipping charged items with no charges
        /// left. A tie goes to a later uncharged item: between two range-3 lights, an uncharged one
        /// beats a charged one listed first. A charged light never displaces an earlier uncharged
        /// one of equal range. Returns null when no usable light is equipped.
        /// </summary>
        internal Equipment GetLightEquipment()
        {
            Equipment LightEquipment = null;
            var LightRange = 0;

            foreach (var Equipment in this.Inventory.GetEquipments())
            {
                var Asset = Equipment.Asset;

                var Illumination = Asset.Item.Illumination;
                if (Illumination != null)
                {
                    if (Asset.Charges == null || Asset.Charges.Remaining > 0)
                    {
                        if (Illumination.Range > LightRange || (Illumination.Range == LightRange && Asset.Charges == null))
                        {
                            LightRange = Illumination.Range;

                            LightEquipment = Equipment;
                        }
                    }
                }
            }

            return LightEquipment;
        }
        internal Asset GetLightAsset()
        {
            return GetLightEquipment()?.Asset;
        }
        /// <summary>
        /// Checks the effective entity's chemistry and, when present, the special's; either one is
        /// enough.
        /// </summary>
        internal bool HasWeakness(Element Element)
        {
            return GetEntity().Chemistry.HasWeakness(Element) || ((this.Special?.Chemistry.HasWeakness(Element)) == true);
        }
        internal bool HasVulnerability(Material Material)
        {
            return GetEntity().Chemistry.HasVulnerability(Material) || ((this.Special?.Chemistry.HasVulnerability(Material)) == true);
        }
        internal bool HasInvulnerability(Material Material)
        {
            return GetEntity().Chemistry.HasInvulnerability(Material) || ((this.Special?.Chemistry.HasInvulnerability(Material)) == true);
        }
        internal bool IsMercenary()
        {
            return this.Entity.IsMercenary;
        }
        /// <summary>
        /// A guardian entity counts unless it is a revenant that is not neutral. Any character
        /// whose party leader has a guardian entity also counts.
        /// </summary>
        internal bool IsGuardian()
        {
            if (this.Entity.IsGuardian)
            {
                if (!this.Revenant || this.Neutral)
                    return true;
            }

            if (this.Party?.Leader?.Entity?.IsGuardian == true)
                return true;

            return false;
        }
        /// <summary>
        /// Every worm member other than the head counts as a tail in IsWormTail.
        /// </summary>
        internal bool IsWormHead()
        {
            return this.Worm != null && this.Worm.Head == this;
        }
        internal bool IsWormTail()
        {
            return this.Worm != null && this.Worm.Head != this;
        }
        /// <summary>
        /// Sums TotalWeight over owned assets only; the body weight from GetWeight is not included.
        /// </summary>
        internal Weight TotalWeight()
        {
            var Result = Weight.Zero;

            foreach (var Asset in this.Inventory.GetOwnedAssets())
                Result += Asset.TotalWeight();

            return Result;
        }
        /// <summary>
        /// Unique-grade possessed items, ignoring replicated copies.
        /// </summary>
        internal IEnumerable<Asset> GetPossessedUniques()
        {
            return this.Inventory.GetPossessedAssets().Where(A => A.Item.Grade.Unique && !A.Replicated);
        }
        internal void SetDialogue(Dialogue Dialogue)
        {
            this.Dialogue = Dialogue;
        }

        /// <summary>
        /// Debug text: an optional revenant prefix, then the name, animated object or entity name,
        /// plus the polymorph in brackets.
        /// </summary>
        public override string ToString()
        {
            return $"{(Revenant ? "revenant " : "")}{Name ?? Animated?.ToString() ?? GetEntity().Name ?? "Nameless"}{(Polymorph != null ? $" (polymorph {Polymorph.Name ?? Polymorph.Entity.Name})" : "")}";
        }
    }
}
