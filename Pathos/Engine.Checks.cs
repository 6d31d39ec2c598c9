/*
 * Computes the character-facing numbers and display text for the engine: a fame score, an asset's
 * display name, base speed, base attack class and trade prices. It also re-validates a character's
 * state after a change through a family of Check methods, which CheckCharacter runs one after
 * another on the same character. Several checks read the character's current entity, figure or
 * property set and then act on it, for example by releasing holds, springing traps, growing or
 * cutting worm tails, or lifting punishments and afflictions. Busy periods are set against
 * Adventure.Clock, and visible changes are reported through Story and Journal.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// Weighs exploration, discoveries, experience and stat gains into one score, working in
        /// long so the weighted sum cannot overflow before it is clamped back to int. A negative
        /// FamePenalty short-circuits to zero whatever else the actor achieved.
        /// </summary>
        internal int CalculateFame(Actor Actor)
        {
            if (Actor.Conduct.FamePenalty < 0)
                return 0;
            else
            {
                var Result = (long)0;
                // Subtracting one means the starting depth and map earn nothing, and Math.Max
                // keeps the count from going below zero when nothing has been explored.
                var ExploredDepth = Math.Max(0, Actor.Conduct.ExploredDepth() - 1);
                var ExploredMaps = Math.Max(0, Actor.Conduct.ExploredMaps() - 1);
                var ExploredLocations = Math.Max(0, Actor.Conduct.ExploredLocations());
                var DiscoveredItems = Actor.Conduct.DiscoveredItems();
                var EncounteredEntities = Actor.Conduct.EncounteredEntities();
                // Distinct by item means several copies of the same unique item count once, valued
                // at their coin price.
                var AcquiredPossessions = Actor.Character.GetPossessedUniques().Distinct(A => A.Item).Sum(A => A.Item.Price.GetCoins());
                // Level 1 earns nothing, and the level term is capped at LevelCap; experience
                // points are capped separately at ExperienceCap.
                var ExperienceLevel = Math.Min(Manifest.Levelling.LevelCap, Math.Max(0, Actor.Character.Level - 1));
                var ExperiencePoint = Math.Min(Manifest.Levelling.ExperienceCap, Actor.Conduct.EarnedExperience);
                var PractisedSkills = Actor.Conduct.PractisedSkills();
                var LearnedSpells = Actor.Conduct.LearnedSpells();
                // Gains are measured against the starting values, with the current total capped at
                // the limit, so a total below the start yields a negative gain that lowers fame.
                var GainedLife = Math.Min(Generator.GetLifeLimit(Actor.Character, true), Actor.Character.Life.Total) - Actor.Conduct.StartingLife;
                var GainedMana = Math.Min(Generator.GetManaLimit(Actor.Character, true), Actor.Character.Mana.Total) - Actor.Conduct.StartingMana;
                // Like the life and mana gains, these differences can be negative, and each lost
                // point costs the same weight as a gained one.
                var BonusAttributes = Actor.Character.CurrentForm.Abilities.Sum(A => A.Score) - Actor.Conduct.StartingAttributes;
                var BonusAcquisitions = Actor.Character.AcquiredTalentSet.Count() - Actor.Conduct.StartingAcquisitions;
                var BonusResistances = Actor.Character.AcquiredResistances.Sum(R => R.Percent);

                // The integer division runs before the multiply, so locations count only in whole
                // hundreds: 250 locations give 2 * 100 = 200.
                var ExplorationLevels = ExploredDepth * 2000L + ExploredMaps * 1000L + ExploredLocations / 100 * 100L;
                var DiscoveredEntities = DiscoveredItems * 100L + EncounteredEntities * 100L + AcquiredPossessions * 20L;
                var ExperienceLevels = ExperienceLevel * 1000L + ExperiencePoint + PractisedSkills * 5L + LearnedSpells * 100L;
                var BonusLevels = GainedLife * 100L + GainedMana * 100L + BonusAttributes * 10000L + BonusAcquisitions * 10000L + BonusResistances * 200L;

                Result = ExplorationLevels + DiscoveredEntities + ExperienceLevels + BonusLevels;

                var AssetWorth = Actor.Conduct.AssetWorth();
                // Asset worth can at most double the fame already earned, and adds nothing when
                // the sum so far is zero or negative: a sum of 5000 with worth 8000 becomes 10000.
                Result += Math.Min(Math.Max(0, Result), AssetWorth);

                // The penalty is taken after the asset bonus, so it does not shrink the cap that
                // the bonus was measured against.
                Result -= Actor.Conduct.FamePenalty;

                // This clamps to the int range so the cast below cannot wrap around.
                if (Result < int.MinValue)
                    Result = int.MinValue;
                else if (Result > int.MaxValue)
                    Result = int.MaxValue;

                return (int)Result;
            }
        }
        /// <summary>
        /// Builds each descriptive part as an empty string when it does not apply or the actor has
        /// not learned it, and lets Format.AssetDescription place the parts around the subject.
        /// </summary>
        internal string Describe(Actor Actor, Asset Asset, bool WithQuantity)
        {
            var IsEgg = Asset.IsEgg();
            var IsTin = Asset.IsTin();
            var IsCorpse = Asset.IsCorpse();
            var IsPorter = Asset.IsPorter();

            // Quantity is shown only when asked for and not exactly 1, so zero is shown too; "N0"
            // adds group separators, as in "1,200 x".
            var QuantityDescription = WithQuantity && Asset.Quantity != 1 ? Asset.Quantity.ToString("N0") + " x" : "";
            // A replica marker takes precedence over sanctity, and sanctity appears only once the
            // asset is divined.
            var EnchantmentDescription = Asset.Replicated ? Literal.replica_Name.Get() : Asset.Divined && Asset.HasSanctity ? Translation.GetName(Asset.GetSanctity()) : "";
            var CharacterDescription = Asset.Character != null && Actor.Character.IsKnown(Asset.Item) ? Actor.Describe(Asset.Character) : "";
            // Egg and tin contents are named only when the actor knows that egg or tin, and they
            // are appended after any character name.
            var CharacterActionDescription = IsEgg && Actor.Character.IsKnown(Asset.Egg) ? Translation.GetName(Asset.Egg) : IsTin && Actor.Character.IsKnown(Asset.Tin) ? Translation.GetName(Asset.Tin) : "";
            if (CharacterActionDescription != "")
            {
                if (CharacterDescription == "")
                    CharacterDescription = CharacterActionDescription;
                else
                    CharacterDescription = CharacterDescription + " " + CharacterActionDescription;
            }

            // The enchantment value stays hidden until the asset is assayed.
            var ModifierDescription = !Asset.Assayed || Asset.Enchantment == null ? "" : Asset.Enchantment.Value.ToString();
            var ContainerDescription = "";
            // A broken container is described as broken whatever its lock state; a locked one
            // shows as trapped only when its trap is revealed; an unlocked, intact container gets
            // no word.
            if (Asset.Container is var Container && Container != null)
            {
                if (Container.Broken)
                    ContainerDescription = Literal.broken;
                else
                {
                    if (Container.Locked && Container.Trapped && Container.Trap.Revealed)
                        ContainerDescription = Literal.trapped;
                    else if (Container.Locked)
                        ContainerDescription = Literal.locked;
                }
            }
            // An alias overrides everything. With no character description the item's own
            // description is used; with one, corpses, tins, eggs and porters use a generic noun so
            // the character name qualifies it, and anything else falls back to the item
            // description.
            var AssetDescription = Asset.Alias ?? (CharacterDescription == "" ? Actor.Describe(Asset.Item) : IsCorpse ? Literal.CorpseItemName.Get() : IsTin ? Literal.TinItemName.Get() : IsEgg ? Literal.EggItemName.Get() : IsPorter ? Literal.PorterItemName.Get() : Actor.Describe(Asset.Item));
            // Charges show only after appraisal: lights give a percentage, and other assets give
            // the remaining count in brackets, or "(-)" once exhausted.
            var ChargesDescription = !Asset.Appraised || Asset.Charges == null ? "" : Asset.Light != null ? Asset.GetChargesPercent() : "(" + (Asset.Charges.IsExhausted() ? "-" : Asset.Charges.Remaining.ToString()) + ")";

            var Result = Format.AssetDescription.Get(
                QuantityDescription,
                EnchantmentDescription,
                CharacterDescription,
                ModifierDescription,
                ContainerDescription,
                AssetDescription, // subject
                ChargesDescription);

            return Result;
        }

        /// <summary>
        /// Each of these three tests is true when the character's current figure lacks the named
        /// anatomy, so the answer follows polymorphs and other form changes.
        /// </summary>
        internal bool IsLimbless(Character Character)
        {
            return !Character.GetFigure().Has(Manifest.Anatomies.limbs);
        }
        internal bool IsMindless(Character Character)
        {
            return !Character.GetFigure().Has(Manifest.Anatomies.mind);
        }
        internal bool IsHandless(Character Character)
        {
            return !Character.GetFigure().Has(Manifest.Anatomies.hands);
        }
        /// <summary>
        /// Returns false (not obscured) only when nothing blocks the line and the square lies
        /// within range 1 or within the range of the viewer's light. With no light asset the range
        /// defaults to 1, so only adjacent squares count as seen.
        /// </summary>
        internal bool IsViewerObscured(Character ViewCharacter, Square ViewSquare)
        {
            if (!ViewCharacter.IsObscuredFrom(ViewSquare))
            {
                var ViewDistance = ViewCharacter.Square.AsOffset(ViewSquare).AsRange();
                if (ViewDistance <= 1)
                    return false;
                if (ViewDistance <= (ViewCharacter.GetLightAsset()?.GetLightRange() ?? 1))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The starting inventory is marked identified right after generation, so the actor knows
        /// its own kit.
        /// </summary>
        private void GenerateActor(Actor Actor)
        {
            var Character = Actor.Character;
            Generator.GenerateCharacter(null, Character);
            foreach (var Asset in Character.Inventory.GetOwnedAssets())
                Asset.SetIdentified();
        }
        /// <summary>
        /// Reacts to properties a character has just lost. An off-map character is skipped, and
        /// each trap branch acts only when the square's occupant is this character.
        /// </summary>
        private void CheckLostProperty(Character Changer, Character Character, PropertySet LostPropertySet)
        {
            var CharacterSquare = Character.Square;
            if (CharacterSquare == null)
                return;

            // Trap check.
            if (CharacterSquare.Trap is var Trap && Trap != null)
            {
                if (CharacterSquare.Character == Character)
                {
                    // A trapped character who still holds an escape property is freed. Otherwise
                    // the trap springs only on a free character who has just lost an escape
                    // property and no longer has any, with the one who caused the loss passed as
                    // the source.
                    if (Character.IsTrapped() && this.GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
                        Character.EscapeStuck();
                    else if (!Character.IsStuck() && LostPropertySet.ContainsAny(Trap.Device.EscapeProperties) && !this.GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
                        TrapSquare(Changer, Character.Square, null, false);
                }
            }

            // Airborne check.
            if (LostPropertySet.ContainsAny(PropertyLookup.AirborneLifting.List) || LostPropertySet.ContainsAny(PropertyLookup.AirborneSteering.List))
                CheckTerrain(Character, true);
        }
        /// <summary>
        /// CheckEntity runs first and may change the entity through SetEntity; the later checks
        /// then read the character's entity, figure and inventory.
        /// </summary>
        private void CheckCharacter(Character Character)
        {
            CheckEntity(Character);
            CheckMount(Character);
            CheckEngulf(Character);
            CheckStuck(Character);
            CheckWorm(Character);
            CheckPunished(Character);
            CheckAfflicted(Character);
            CheckConcealed(Character);
            CheckInventory(Character);
        }
        /// <summary>
        /// A non-polymorphed character's entity tracks its level along the lesser and greater
        /// chain. The first loop steps down while the level is below the current entity's level,
        /// and the second steps up while the level reaches the next one. For example, at level 3
        /// with a current level 5 entity whose lesser entity is level 1, it steps down to the level
        /// 1 entity, then stops going back up because 3 &lt; 5.
        /// </summary>
        private void CheckEntity(Character Character)
        {
            if (!Character.IsPolymorphed())
            {
                var TransientEntity = Character.Entity;
                for (var Entity = TransientEntity.LesserEntity(); Entity != null; Entity = TransientEntity.LesserEntity())
                {
                    if (Character.Level >= TransientEntity.Level)
                        break;

                    TransientEntity = Entity;
                }
                for (var Entity = TransientEntity.GreaterEntity(); Entity != null; Entity = TransientEntity.GreaterEntity())
                {
                    if (Character.Level < Entity.Level)
                        break;

                    TransientEntity = Entity;
                }

                if (TransientEntity != Character.Entity)
                {
                    var BeforeGlyph = Character.GetGlyph();
                    // The glyph is replaced only when the character still wears its entity's
                    // default glyph, so a custom glyph survives the change.
                    if (Character.Glyph == Character.Entity.Glyph)
                        Character.SetGlyph(TransientEntity.Glyph);
                    Character.SetEntity(TransientEntity);
                    var AfterGlyph = Character.GetGlyph();
                    // A busy period is added only when the character is idle, so an ongoing action
                    // keeps its timing. The polymorph story is told only when the visible glyph
                    // actually changed.
                    if (!Character.Activity.IsBusy(Adventure.Clock))
                        SetBusy(Character, GetMoveDelay(Character));
                    if (BeforeGlyph != AfterGlyph)
                        Story.Polymorphing(Character.Activity.GetBusy(Adventure.Clock), Character, BeforeGlyph, AfterGlyph);
                }
            }
        }
        /// <summary>
        /// Unequips any item whose slot needs anatomy that the figure now lacks. Missing hands
        /// force a drop only for held slots, or for slots that also need limbs while the figure is
        /// mounted; any other missing anatomy always forces it.
        /// </summary>
        private void CheckDrop(Character Character, bool Stow)
        {
            var Figure = Character.GetFigure();
            foreach (var Equipment in Character.Inventory.GetEquipments())
            {
                var Slot = Equipment.Slot;
                var RequiresDrop = false;
                foreach (var RequiredAnatomy in Slot.RequiresAnatomies)
                {
                    if (!Figure.Has(RequiredAnatomy))
                    {
                        if (RequiredAnatomy == Manifest.Anatomies.hands)
                        {
                            if (Slot.Held)
                                RequiresDrop = true;
                            if (Slot.RequiresAnatomies.Contains(Manifest.Anatomies.limbs) && Figure.Has(Manifest.Anatomies.mounted))
                                RequiresDrop = true;
                        }
                        else
                            RequiresDrop = true;
                    }
                }

                if (RequiresDrop)
                {
                    var RemovedAsset = Equipment.RemoveAsset();
                    // A removed asset with zero quantity has nothing to stow or drop.
                    if (RemovedAsset.Quantity > 0)
                    {
                        var ActionDelay = GetActionDelay(Character);
                        // Cursed items are dropped even when stowing is requested.
                        if (Stow && !RemovedAsset.IsCursed())
                        {
                            GainCarriedAsset(Character, RemovedAsset);
                            Story.Invoking(ActionDelay, Character.Square, RemovedAsset, null);
                            Journal.RemoveAsset(Character, RemovedAsset);
                        }
                        else
                            DropAsset(Character, RemovedAsset, ActionDelay);
                    }
                }
            }
        }
        /// <summary>
        /// For a steed, the rider is dismounted when either side can no longer mount, and the
        /// method returns so the rider branch below is not also checked.
        /// </summary>
        private void CheckMount(Character Character)
        {
            if (Character.Rider != null)
            {
                if (!CanMount(Character) || !Character.Rider.CanMount(Character))
                {
                    Dismount(Character.Rider);
                    return;
                }
            }

            if (Character.Steed != null)
            {
                if (IsLimbless(Character) || !Character.CanMount(Character.Steed))
                    Dismount(Character);
            }
        }
        /// <summary>
        /// A grapple held by a non-hostile character is broken, and both sides are made busy for
        /// the longer of their two move delays.
        /// </summary>
        internal void CheckGrapple(Character Character)
        {
            if (Character.IsGrappled())
            {
                var Holding = Character.GetStuck().HoldingCharacter;
                if (!IsHostile(Holding, Character))
                {
                    var BusyDelay = Delay.Max(GetMoveDelay(Holding), GetMoveDelay(Character));
                    SetBusy(Holding, BusyDelay);
                    SetBusy(Character, BusyDelay);
                    Character.EscapeStuck(); // holding becomes unstuck.
                }
            }
        }
        private void CheckEngulf(Character Character)
        {
            // The engulfed character escapes once it is at least as large as its holder.
            if (Character.IsEngulfed() && Character.GetSize() >= Character.GetStuck().HoldingCharacter.GetSize())
            {
                var Holding = Character.GetStuck().HoldingCharacter;
                var BusyDelay = Delay.Max(GetMoveDelay(Holding), GetMoveDelay(Character));
                SetBusy(Holding, BusyDelay);
                SetBusy(Character, BusyDelay);
                Character.EscapeStuck(); // holding becomes unstuck.
            }

            var HasEngulf = Character.GetEntity().HasEngulf();
            // The engulfer releases its victim when its entity can no longer engulf, or when it is
            // no larger than the victim, equal sizes included.
            if (Character.IsEngulfing() && (!HasEngulf || Character.GetSize() <= Character.Stomach.Consumed.GetSize()))
            {
                var Consumed = Character.Stomach.Consumed;
                var BusyDelay = Delay.Max(GetMoveDelay(Consumed), GetMoveDelay(Character));
                SetBusy(Character, BusyDelay);
                SetBusy(Consumed, BusyDelay);
                Consumed.EscapeStuck(); // holding becomes unstuck.
            }
            // Stomach contents are expelled whenever the entity has lost its engulf ability.
            if (Character.Stomach != null && !HasEngulf && Character.Stomach.Pouch.Count > 0)
                ExpelStomachAssets(Character);
        }
        /// <summary>
        /// Same trap rules as the lost-property check, but it does not need a lost property: any
        /// free occupant without an escape property is trapped, with no changer given.
        /// </summary>
        private void CheckStuck(Character Character)
        {
            if (Character.Square == null)
                return;

            if (Character.Square.Trap is var Trap && Trap != null)
            {
                if (Character.Square.Character == Character)
                {
                    if (Character.IsTrapped() && this.GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
                        Character.EscapeStuck();
                    else if (!Character.IsStuck() && !this.GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
                        TrapSquare(null, Character.Square, null, false);
                }
            }
        }
        /// <summary>
        /// Keeps worm tails consistent with the entity. An existing worm has its tail segments
        /// re-typed, a worm whose entity has no tail has its segments taken off the map and its
        /// Worm cleared, and a new tail is grown to a rolled length.
        /// </summary>
        private void CheckWorm(Character Character)
        {
            var Entity = Character.GetEntity();
            if (Character.Worm != null && Entity.Tail != null)
            {
                foreach (var Tail in Character.Worm.Tails)
                    Tail.SetEntity(Entity.Tail.Entity);
            }
            else if (Character.Worm != null && Entity.Tail == null)
            {
                foreach (var Tail in Character.Worm.Truncate())
                    Tail.Move(null);

                Character.SetWorm(null);
            }
            else if (Character.Worm == null && Entity.Tail != null)
            {
                var NewWorm = new Worm(Character);
                var TailLength = Entity.Tail.Length.Roll();
                var BackSquare = Character.Square;
                foreach (var TailIndex in Inv.Support.NumberHelper.NumberSeries(TailLength))
                {
                    // Each segment is searched for from the previous segment's square, so the tail
                    // forms a chain; growth stops early when no square is found.
                    BackSquare = ConcentricFindSquare(BackSquare, 1, null);
                    if (BackSquare == null)
                        break;

                    var NewCharacter = Generator.CreateCharacter(BackSquare, Entity.Tail.Entity);
                    NewWorm.AddTail(NewCharacter);
                    // Each new segment copies the head's neutral, constructed, dormant, revenant
                    // and pulsation states so it behaves like the head.
                    NewCharacter.SetNeutral(Character.Neutral);
                    NewCharacter.SetConstructed(Character.Constructed);
                    NewCharacter.SetDormant(Character.Dormant);
                    NewCharacter.SetRevenant(Character.Revenant);
                    NewCharacter.SetPulsation(Character.Pulsation);
                    NewCharacter.Move(BackSquare);
                }
            }
        }
        /// <summary>
        /// Lifts a punishment whose effect no longer applies; the early returns make sure
        /// UnpunishCharacter is called at most once.
        /// </summary>
        private void CheckPunished(Character Character)
        {
            var Punishment = Character.Punishment;
            if (Punishment != null)
            {
                // All() is true on an empty list, so a non-null but empty compulsion list also
                // lifts the punishment for an inediate character.
                if (Punishment.Compulsions != null && Punishment.Compulsions.All(C => C.Ingesting) && Character.IsInediate())
                {
                    UnpunishCharacter(Character);
                    return;
                }

                if (Punishment.Impediment != null && IsLimbless(Character))
                {
                    UnpunishCharacter(Character);
                    return;
                }

                if (Punishment.ConversionMaterial != null && Character.GetMaterial() == Punishment.ConversionMaterial)
                    UnpunishCharacter(Character);
            }
        }
        /// <summary>
        /// Removes an affliction when the figure lacks a required anatomy, when a current property
        /// is one of its immunities, or when the character fully resists any of its listed
        /// resistances.
        /// </summary>
        private void CheckAfflicted(Character Character)
        {
            var Affliction = Character.Affliction;
            if (Affliction != null)
            {
                if (Affliction.RequiresAnatomies.Count > 0 && !Character.GetFigure().HasAll(Affliction.RequiresAnatomies))
                {
                    UnafflictCharacter(Character);
                    return;
                }

                if (Affliction.Immunities.Count > 0 && Manifest.Properties.GetProperties(GetPropertySet(Character)).Intersect(Affliction.Immunities).Any())
                {
                    UnafflictCharacter(Character);
                    return;
                }

                if (Affliction.Resistances.Count > 0 && Affliction.Resistances.Any(R => Character.HasCompleteResistance(R)))
                    UnafflictCharacter(Character);
            }
        }
        /// <summary>
        /// Brings concealment in line with the entity, revealing the character if the entity has no
        /// concealment and concealing it on its square if the entity has one.
        /// </summary>
        private void CheckConcealed(Character Character)
        {
            var Entity = Character.GetEntity();
            if (Character.IsConcealed() && Entity.Concealment == null)
                RevealCharacter(Character);
            else if (!Character.IsConcealed() && Entity.Concealment != null)
                Generator.ConcealCharacter(Character.Square, Character, Entity);
        }
        private void CheckInventory(Character Character)
        {
            foreach (var Asset in Character.Inventory.GetPossessedAssets())
                HandleAsset(Character, Asset);
        }
        /// <summary>
        /// Returns null when the beam is dodged, otherwise the defender. Each dodging property gets
        /// its own chance roll, and the roll only counts against an attacker who has eyes and a
        /// mind, does not negate illusions and is not prevented from seeing.
        /// </summary>
        private Character CheckBeamDodge(Character Attacker, Character Defender)
        {
            if (Attacker != null && Defender != null && Attacker != Defender)
            {
                var DefenderProperties = GetPropertySet(Defender);

                foreach (var DodgeRateProperty in PropertyLookup.IllusionBeamDodging.Scan(DefenderProperties))
                {
                    var AttackerFigure = Attacker.GetFigure();
                    var AttackerProperties = GetPropertySet(Attacker);
                    if (!PropertyLookup.IllusionNegation.Found(AttackerProperties) && !PropertyLookup.VisionPrevented.Found(AttackerProperties) && AttackerFigure.Has(Manifest.Anatomies.eyes) && AttackerFigure.Has(Manifest.Anatomies.mind) && DodgeRateProperty.IllusionBeamDodgeChance.Hit())
                        return null;
                }
            }

            return Defender;
        }

        /// <summary>
        /// Adjusts the entity's base rate in a fixed order, so additions made after a multiplier
        /// are not scaled by it, and then clamps to the rule limits.
        /// </summary>
        private Speed GetBaseSpeed(Character Character, bool Attacking)
        {
            float Result = Character.GetEntity().Speed.GetRate();
            if (Character.Special != null && Character.Special.SpeedRateDelta != 0)
                Result += Character.Special.SpeedRateDelta;
            if (Character.IsAnimated())
                Result -= ((int)Character.Animated.GetSize() - 1);
            if (Character.IsImpeded())
                Result *= Character.Punishment.Impediment.SpeedMultiplier;
            if (Character.IsActor() && !Character.IsInediate())
                Result += (Character.Nutrition.Appetite?.SpeedModifier ?? 0);

            var Encumbrance = GetEncumbrance(Character);
            // Encumbrance divides the rate: at index 2 a rate of 12 becomes 12 / 1.4, about 8.57.
            if (Encumbrance.Index > 0)
                Result = Result / (1f + Encumbrance.Index * 0.2f);

            var PropertySet = GetPropertySet(Character);
            foreach (var Property in PropertyLookup.SpeedMultiplying.Scan(PropertySet))
                Result *= Property.SpeedMultiplier;

            // Factor in animate asset.
            if (Character.IsAnimatedAsset())
                ApplyEquipmentSpeedBonus(Character.Animated.Asset);

            // Factor in the bonuses from all of the worn armour and other weapons.
            foreach (var Asset in Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
                ApplyEquipmentSpeedBonus(Asset);

            // Any wielded weapon without a qualification costs 0.6. Otherwise the lowest index
            // among the three hand slots adds 0.2 per step, and an empty or non-weapon slot counts
            // as 0 in that minimum.
            if (Attacking)
            {
                var BothHandsWeaponIndex = CalculateWieldWeaponQualificationIndex(Character.Inventory.GetEquippedAsset(Manifest.Slots.both_hands));
                var MainHandWeaponIndex = CalculateWieldWeaponQualificationIndex(Character.Inventory.GetEquippedAsset(Manifest.Slots.main_hand));
                var OffHandWeaponIndex = CalculateWieldWeaponQualificationIndex(Character.Inventory.GetEquippedAsset(Manifest.Slots.offhand));
                if (BothHandsWeaponIndex < 0 || MainHandWeaponIndex < 0 || OffHandWeaponIndex < 0)
                    Result -= 0.6f; // the entire speed is reduced by the unskilled multiplier.
                else
                    Result += 0.2f * Math.Min(Math.Min(BothHandsWeaponIndex, MainHandWeaponIndex), OffHandWeaponIndex);
            }

            if (Result < Rules.MinimumSpeedRate)
                Result = Rules.MinimumSpeedRate;
            else if (Result > Rules.MaximumSpeedRate)
                Result = Rules.MaximumSpeedRate;

            return Speed.FromRate(Result);

            // Armour with a skill costs the skilled or unskilled penalty, and speed-boost
            // equipment adds its enchantment rank times the per-enchantment boost, which is zero
            // when it has no enchantment.
            void ApplyEquipmentSpeedBonus(Asset ThisAsset)
            {
                var ThisItem = ThisAsset.Item;
                var WornArmour = ThisItem.Armour;
                var WornArmourSkill = WornArmour?.Skill;
                if (WornArmourSkill != null)
                    Result -= Character.IsSkilled(WornArmourSkill) ? WornArmourSkill.ArmourSkilledSpeedPenalty : WornArmourSkill.ArmourUnskilledSpeedPenalty;
                var WornEquip = ThisItem.Equip;
                if (WornEquip != null && WornEquip.SpeedBoost)
                    Result += ((ThisAsset.Enchantment ?? Modifier.Zero).GetRank() * Rules.SpeedBoostPerEnchantment);
            }

            // Gives -1 for a weapon whose skill is unqualified, the qualification index for a
            // qualified one, and 0 for an empty slot or a non-weapon.
            int CalculateWieldWeaponQualificationIndex(Asset ThisAsset)
            {
                if (ThisAsset != null && ThisAsset.Item.IsWeapon())
                {
                    var Qualification = Character.GetQualification(ThisAsset.Item.Weapon.Skill);
                    if (Qualification == null)
                        return -1;
                    else
                        return Qualification.Index;
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Sums integer bonuses for an attack made with the given asset, or else with the animated
        /// asset, or else with the primary wield.
        /// </summary>
        private int GetBaseAttackClass(Character Character, Asset Asset)
        {
            var Result = 0;

            if (Character.Special != null && Character.Special.AttackModifier != Modifier.Zero)
                Result += Character.Special.AttackModifier.GetRank();

            var Encumbrance = GetEncumbrance(Character);
            // The encumbrance penalty is 2 * index - 1: index 1 gives -1 and index 3 gives -5.
            if (Encumbrance.Index > 0)
                Result -= (Encumbrance.Index * 2 - 1);
            var Stuck = Character.GetStuck();
            if (Stuck != null && Stuck.IsStill())
                Result--;

            var ThisAsset = Asset ?? Character.Animated?.Asset ?? GetPrimaryWield(Character);
            var Item = ThisAsset?.Item;
            var Weapon = Item?.Weapon;
            var Class = Character.GetClass();
            // The qualification comes from the weapon's skill, from the figure's combat skill when
            // nothing is used, and is null for a non-weapon item.
            var Qualification = Weapon != null ? Character.GetQualification(Weapon.Skill) : ThisAsset == null ? Character.GetQualification(Character.GetFigure().CombatSkill) : null;

            // Characters without a class add their level instead of the skill bonus.
            if (Class == null)
                Result += Character.Level;
            else if ((ThisAsset == null && IsHandless(Character)) || (Qualification != null || (ThisAsset != null && Weapon == null)))
                Result += Character.GetSkillBonus(); // if there's no prime piece of equipment then it must use the combat skill (which might not be mastered), or the prime is worn and not wielded.

            if (Qualification != null)
                Result += Qualification.Index;

            if (Item != null && Item.OriginRace != null && Item.OriginRace == Character.Entity.Race)
                Result++;

            if (Weapon != null)
            {
                // A ranged weapon adds its attack modifier only when IsRangedEquipped holds for
                // it.
                if (!ThisAsset.Item.IsRangedWeapon() || IsRangedEquipped(Character, ThisAsset))
                    Result += Weapon.AttackModifier.GetRank();
            }

            // When nothing is held, enchanted gloves supply the enchantment bonus.
            ThisAsset = ThisAsset ?? Character.Inventory.GetEquippedAsset(Manifest.Slots.gloves);
            Result += (ThisAsset?.Enchantment ?? Modifier.Zero).GetRank();

            foreach (var ItemAsset in Character.Inventory.GetEquippedAssets()) // Even the asset in hand could be providing attack point bonus as a result of magic item slot quantities (e.g. amulets).
            {
                if (ItemAsset.Enchantment != null && ItemAsset.Item.Equip != null && ItemAsset.Item.Equip.AttackBoost)
                    Result += ItemAsset.Enchantment.Value.GetRank();
            }

            if (IsDualWeapon(Character))
            {
                var DualQualification = Character.GetQualification(Manifest.Skills.dual_wielding);
                if (DualQualification != null)
                {
                    // secondary/paired weapon is at offhand level, while the primary/unpaired weapon is at half-skilled level.
                    if (Character.Inventory.GetEquippedAsset(Manifest.Slots.offhand) == Asset)
                        Result += (DualQualification.Index - 2);
                    else if (Character.Inventory.GetEquippedAsset(Manifest.Slots.main_hand) == Asset)
                        Result += DualQualification.Index;
                }
                else
                {
                    // unskilled requires that weapons in both hands suffer the offhand level, with the exception of the main hand.
                    if (Character.Inventory.GetEquippedAsset(Manifest.Slots.offhand) == Asset)
                        Result -= 4;
                    else if (Character.Inventory.GetEquippedAsset(Manifest.Slots.main_hand) == Asset)
                        Result -= 2;
                }
            }

            return Result;
        }
        /// <summary>
        /// Prices one unit for buying or selling and then multiplies by the count. Each attribute
        /// modifier rank shifts the price by 2%.
        /// </summary>
        private Gold PlayerBasePrice(Character Character, Attribute Attribute, Skill Skill, bool Purchasing, Asset Asset, int PartialQuantity)
        {
            var AttributeModifier = Character.GetActiveForm(false)[Attribute].GetModifier().GetRank() * 0.02f;
            var PriceUnitGold = Character.GetUnitPrice(Asset);
            var PricingModifier = Purchasing ? IncreasingPercent(Character, Skill) - AttributeModifier : DecreasingPercent(Character, Skill) + AttributeModifier;
            // The clamps mean skill and attribute can never make buying cheaper than the unit
            // price or selling dearer than it.
            if (Purchasing && PricingModifier < 1.0f)
                PricingModifier = 1.0f;
            else if (!Purchasing && PricingModifier > 1.0f)
                PricingModifier = 1.0f;
            if (PricingModifier != 1.0f)
                PriceUnitGold = Gold.FromCoins((int)Math.Floor(PriceUnitGold.GetCoins() * PricingModifier));

            var Multiplier = Character.Nutrition.Appetite?.PriceMultiplier ?? 1;
            // An appetite multiplier above 1 on a character who is not inediate replaces any
            // trade-price property; the two never stack.
            if (Multiplier > 1 && !Character.IsInediate())
            {
                if (Purchasing)
                    PriceUnitGold *= Multiplier;
                else
                    PriceUnitGold /= Multiplier;
            }
            else
            {
                var MultiplyingProperty = PropertyLookup.TradePriceMultiplying.Find(GetPropertySet(Character));
                if (MultiplyingProperty != null)
                {
                    if (Purchasing)
                        PriceUnitGold *= MultiplyingProperty.TradePriceMultiplier;
                    else
                        PriceUnitGold /= MultiplyingProperty.TradePriceMultiplier;
                }
            }

            if (Character.IsWanted())
            {
                if (Purchasing)
                    PriceUnitGold *= 2;
                else
                    PriceUnitGold /= 2;
            }

            // A price is never below one coin, even after dividing it down.
            if (PriceUnitGold <= Gold.Zero)
                PriceUnitGold = Gold.One;

            // A partial quantity applies only between 1 and one less than the stack; 0 or a full
            // stack prices the whole stack.
            var Count = PartialQuantity > 0 && PartialQuantity < Asset.Quantity ? PartialQuantity : Asset.Quantity;

            return PriceUnitGold * Count;
        }
    }
}
