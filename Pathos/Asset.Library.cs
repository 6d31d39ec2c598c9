using System;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    public sealed partial class Asset
    {
        /// <summary>
        /// Quantity is set before Item is assigned, and the optional parts are created only when an
        /// item is supplied. With a null Item, Quantity stays 0 and the asset gets no charges,
        /// enchantment, container or light. Character must already be stored before
        /// ResetCalculatedWeight runs, because the corpse and porter checks read it.
        /// </summary>
        internal Asset(Item Item, Sanctity Sanctity, int? OverrideQuantity, Character Character)
        {
            this.Character = Character;
            this.Sanctity = Sanctity;

            if (Item != null)
            {
                // An explicit override always wins. Otherwise the bundle dice are rolled, or the
                // quantity is 1 when the item has no bundle dice. For example, an override of 3
                // gives 3 whatever the dice are.
                Quantity = OverrideQuantity ?? (Item.BundleDice != null ? Item.BundleDice.Value.Roll() : 1);
            }

            this.Item = Item;
            
            if (Item != null)
            {
                // New charges start full: Remaining and Capacity both equal the same rolled value.
                if (Item.HasCharges())
                    this.Charges = new Charges(Item.ChargesDice.Value.Roll());

                // An enchantable item starts at Modifier.Zero rather than null, so a non-null
                // Enchantment marks an asset that can hold one.
                if (Item.HasEnchantment())
                    this.Enchantment = Modifier.Zero;

                if (Item.Storage != null)
                    this.Container = new Container();

                if (Item.Illumination != null)
                    this.Light = new Light();

                // Egg and Tin are still null here, so a new egg or tin falls through to a zero
                // calculated weight. SetEgg and SetTin recompute it once the contents are
                // attached.
                ResetCalculatedWeight();
            }
        }
        /// <summary>
        /// Used only by the object initialiser in Duplicate, which fills every property itself.
        /// </summary>
        private Asset()
        {
        }

        public Item Item { get; private set; }
        public string Alias { get; private set; }
        public string Inscription { get; private set; }
        public int Quantity { get; private set; }
        public Character Character { get; private set; }
        public Charges Charges { get; private set; }
        /// <summary>
        /// Replicas never report a sanctity, and neither does an asset whose Sanctity was never
        /// assigned.
        /// </summary>
        public bool HasSanctity => (this.Item == null || this.Item.HasSanctity) && !Replicated && this.Sanctity != null;
        public bool HasEnchantment => this.Item != null && this.Item.HasEnchantment();
        public Sanctity Sanctity { get; private set; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (HasSanctity &amp;&amp; Divined) ||
        /// Replicated: a replica always shows a qualifier.
        /// </summary>
        public bool HasQualifier => HasSanctity && Divined || Replicated;
        public bool Appraised { get; private set; }
        public bool Divined { get; private set; }
        public bool Assayed { get; private set; }
        public bool Replicated { get; private set; }
        public Modifier? Enchantment { get; private set; }
        public Egg Egg { get; private set; }
        public Entity Tin { get; private set; }
        public Container Container { get; private set; }
        public Light Light { get; private set; }
        internal Sonic DropSonic => this.Item.Sonic;
        /// <summary>
        /// Items without a weapon reuse their drop sound for attacks, and their attack audibility
        /// defaults to 10.
        /// </summary>
        internal Sonic AttackSonic => this.Item.Weapon?.AttackSonic ?? DropSonic;
        internal int AttackAudibility => this.Item.Weapon?.AttackAudibility ?? 10;
        /// <summary>
        /// Per-unit weight for corpses, tins, eggs and porters, kept by ResetCalculatedWeight. It
        /// stays Zero for other items, whose weight comes from Item.Weight in GetIndividualWeight.
        /// </summary>
        private Weight CalculatedWeight;

        /// <summary>
        /// A mundane sanctity is accepted even when HasSanctity is false, for example when Sanctity
        /// is still null. Any other value is ignored after the assertion in that case.
        /// </summary>
        public void SetSanctity(Sanctity Sanctity)
        {
            Inv.Assert.Check(HasSanctity || Sanctity.IsMundane, "This asset does not have any applicable sanctity.");
            if (HasSanctity || Sanctity.IsMundane)
                this.Sanctity = Sanctity;
        }
        /// <summary>
        /// Any enchantable asset can be upgraded, whatever the item's own flag says; the same holds
        /// for CanDowngrade.
        /// </summary>
        public bool CanUpgrade() => Enchantment != null || Item.CanUpgrade;
        public bool CanDowngrade() => Enchantment != null || Item.CanDowngrade;
        /// <summary>
        /// A corpse counts only when it carries a character; likewise a tin or egg counts only once
        /// its contents are set.
        /// </summary>
        public bool IsCorpse() => Item.Type == ItemType.Corpse && Character != null;
        public bool IsPorter() => Item.Confinement && Character != null;
        public bool IsTin() => Item.Type == ItemType.Tin && Tin != null;
        public bool IsEgg() => Item.Type == ItemType.Egg && Egg != null;
        public bool IsCharacterEgg() => IsEgg() && Character != null;
        public override string ToString()
        {
            // Empty segments such as a missing sanctity or charges leave double spaces, which
            // MinimiseSpaces collapses. GetSanctity is only reached when HasSanctity is true.
            return LexiconSupport.MinimiseSpaces($"{Quantity} x {(Replicated ? "replica" : HasSanctity ? GetSanctity().Name : "")} {Enchantment} {Character} {Item.Name} {(Charges != null ? "(" + Charges + ")" : "")}");
        }
        internal void SetQuantity(int Quantity)
        {
            // Zero is accepted, so an emptied stack is a valid state.
            Inv.Assert.Check(Quantity >= 0, "Quantity must be a positive number.");
            this.Quantity = Quantity;
        }
        internal void SetAlias(string Alias)
        {
            // Null clears the alias. Any other value must be non-blank and at most 50 characters.
            Inv.Assert.Check(Alias == null || (!Alias.IsNullOrWhiteSpace() && Alias.Length <= 50), $"Alias must be a valid string.");
            this.Alias = Alias;
        }
        internal void SetInscription(string Text)
        {
            Inscription = Text;
        }
        internal void SetEgg(Egg Egg)
        {
            Inv.Assert.Check(this.Item.Type == ItemType.Egg, "Item type must be egg.");
            this.Egg = Egg;
            // Recomputed because an egg's weight derives from its hatchling's weight.
            ResetCalculatedWeight();
        }
        internal void SetTin(Entity Tin)
        {
            Inv.Assert.Check(this.Item.Type == ItemType.Tin, "Item type must be tin.");
            this.Tin = Tin;
            ResetCalculatedWeight();
        }
        internal void SetEnchantment(Modifier? Enchantment)
        {
            // Clearing with null is always allowed; only a value needs an enchantable item.
            Inv.Assert.Check(!Enchantment.HasValue || HasEnchantment, "This item does not support enchantments.");
            this.Enchantment = Enchantment;
        }
        internal void SetReplicated()
        {
            Replicated = true;
        }
        internal void SetAppraised()
        {
            Appraised = true;
        }
        internal void SetDivined()
        {
            Divined = true;
        }
        internal void SetAssayed()
        {
            Assayed = true;
        }
        /// <summary>
        /// Full identification also reveals a trap on a trapped container. SetForget below clears
        /// the three flags but leaves a revealed trap as it is.
        /// </summary>
        internal void SetIdentified()
        {
            Appraised = true;
            Assayed = true;
            Divined = true;
            if (Container != null && Container.Trapped)
                Container.Trap.SetRevealed(true);
        }
        /// <summary>
        /// Learns charges and enchantment but not sanctity, since Divined stays unchanged.
        /// </summary>
        internal void SetAssessed()
        {
            Appraised = true;
            Assayed = true;
        }
        internal void SetForget()
        {
            Appraised = false;
            Divined = false;
            Assayed = false;
        }

        /// <summary>
        /// Charges and Light become new objects carrying the same values, and Container comes from
        /// Container.Duplicate. Item, Character, Egg and Tin are the same references, and
        /// CalculatedWeight is carried over, so no weight recomputation is needed.
        /// </summary>
        internal Asset Duplicate(int DuplicateQuantity)
        {
            return new Asset
            {
                Item = Item,
                Alias = Alias,
                Quantity = DuplicateQuantity,
                Character = Character,
                Charges = Charges?.Duplicate(),
                CalculatedWeight = CalculatedWeight,
                Sanctity = Sanctity,
                Appraised = Appraised,
                Divined = Divined,
                Assayed = Assayed,
                Replicated = Replicated,
                Enchantment = Enchantment,
                Container = Container?.Duplicate(),
                Light = Light?.Duplicate(),
                Egg = Egg,
                Tin = Tin,
            };
        }
        /// <summary>
        /// Quantity 5 split 2 leaves 3 here and returns a copy of 2. A split of zero or less
        /// returns a copy of 0 and leaves this stack unchanged. If the assertion does not stop
        /// execution, an oversized request takes the whole stack: split 8 from 5 returns 5 and
        /// leaves 0.
        /// </summary>
        internal Asset Split(int SplitQuantity)
        {
            Inv.Assert.Check(SplitQuantity <= Quantity, "Cannot split more than the quantity.");
            if (SplitQuantity <= 0)
                return Duplicate(0);
            else if (SplitQuantity <= Quantity)
            {
                Quantity -= SplitQuantity;
                return Duplicate(SplitQuantity);
            }
            else
            {
                var result = Quantity;
                Quantity = 0;
                return Duplicate(result);
            }
        }
        /// <summary>
        /// Turns the asset into another item while keeping each piece of state the new item can
        /// still hold. Item is assigned first, so every later HasSanctity check is evaluated
        /// against the new item.
        /// </summary>
        internal void Convert(Item ConvertItem, Sanctity FallbackSanctity)
        {
            Item = ConvertItem;

            if (Charges == null && ConvertItem.ChargesDice != null)
                Charges = new Charges(ConvertItem.ChargesDice.Value.Roll());
            else if (Charges != null && ConvertItem.ChargesDice == null)
                Charges = null;
            else if (Charges != null && ConvertItem.ChargesDice != null)
            {
                // Existing charges are kept if their capacity fits within the new dice range.
                // Otherwise a new capacity is rolled and the old fraction carried over: 3 of 6
                // re-rolled to 10 gives (int)(10 * 0.5) = 5 remaining.
                if (Charges.Capacity < ConvertItem.ChargesDice.Value.AsPotential().Minimum || Charges.Capacity > ConvertItem.ChargesDice.Value.AsPotential().Maximum)
                    Charges = new Charges(ConvertItem.ChargesDice.Value.Roll(), Charges.Capacity <= 0 ? 0 : (float)Charges.Remaining / Charges.Capacity);
            }

            // Appraisal only concerns charges (see CanAppraise and IsAssessed), so the flag is
            // reset when there are none. Assayed is handled the same way for enchantment below.
            if (Charges == null)
                Appraised = false;

            if (Enchantment == null && ConvertItem.HasEnchantment())
                Enchantment = Modifier.Zero;
            else if (Enchantment != null && !ConvertItem.HasEnchantment())
                Enchantment = null;

            if (Enchantment == null)
                Assayed = false;

            // The new item's default sanctity takes priority over everything. The other branches
            // substitute the fallback where the old sanctity cannot carry across.
            if (ConvertItem.DefaultSanctity != null)
                Sanctity = ConvertItem.DefaultSanctity;
            else if (!HasSanctity && ConvertItem.HasSanctity)
                Sanctity = FallbackSanctity;
            else if (HasSanctity && !ConvertItem.HasSanctity)
                Sanctity = FallbackSanctity;
            else if (!HasSanctity && Sanctity != null)
                Sanctity = FallbackSanctity;

            if (Container == null && ConvertItem.Storage != null)
                Container = new Container();
            else if (Container != null && ConvertItem.Storage == null)
                Container = null;
            
            if (Container != null)
            {
                // Storage that cannot lock clears both the locked and broken states, and storage
                // that cannot trap drops any trap.
                if (!ConvertItem.Storage.Locking)
                {
                    Container.Locked = false;
                    Container.Broken = false;
                }

                if (!ConvertItem.Storage.Trapping)
                    Container.Trap = null;
            }

            if (Light == null && ConvertItem.Illumination != null)
                Light = new Light();
            else if (Light != null && ConvertItem.Illumination == null)
                Light = null;

            if (Tin != null && ConvertItem.Type != ItemType.Tin)
                Tin = null;

            if (Egg != null && ConvertItem.Type != ItemType.Egg)
                Egg = null;

            // The character is dropped when the new item cannot hold one.
            if (Character != null && !ConvertItem.HasCharacter())
                Character = null;
            
            // Done last, because the Tin, Egg and Character pruning above decides which weight
            // branch applies.
            ResetCalculatedWeight();
        }

        /// <summary>
        /// An egg is one size smaller than its hatchling, but never below Tiny. Items without a
        /// size default to Small.
        /// </summary>
        internal Size GetSize()
        {
            if (IsTin())
                return Tin.Size;
            else if (IsCorpse())
                return Character.GetSize();
            else if (IsEgg())
                return Egg.Hatchling.Size == Size.Tiny ? Egg.Hatchling.Size : Egg.Hatchling.Size - 1;
            else
                return Item.Size ?? Size.Small;
        }
        /// <summary>
        /// A partial quantity is used only when it lies strictly between 0 and Quantity: of 10
        /// items, 3 weighs 3 units of individual weight, while 0 or 12 weighs all 10. The long cast
        /// keeps the product from overflowing int.
        /// </summary>
        internal long GetWeightUnits(int PartialQuantity = 0)
        {
            return (long)(PartialQuantity > 0 && PartialQuantity < Quantity ? PartialQuantity : Quantity) * (long)GetIndividualWeight().GetUnits();
        }
        /// <summary>
        /// The partial quantity limits only the asset's own weight; container contents are always
        /// added in full.
        /// </summary>
        internal Weight TotalWeight(int PartialQuantity = 0)
        {
            var result = GetWeightUnits(PartialQuantity);

            if (Container != null)
            {
                var contentUnits = Container.Stash.TotalWeight().GetUnits();

                if (Item.Storage == null || Item.Storage.Compression == 1.0F)
                    result += contentUnits;
                else
                {
                    // Compression depends on sanctity. Contents of 100 units at a factor of 0.5
                    // add Math.Round(50) = 50 units.
                    var compression = Item.Storage.GetCompression(GetSanctity());

                    var absorption = Math.Round(contentUnits * compression);

                    result += (long)absorption;
                }
            }

            return Weight.FromUnits(result);
        }
        /// <summary>
        /// Non-weapons deal 1d(weight / 10 pounds), using integer division with a floor of d1: 25
        /// pounds gives 1d2 and 5 pounds gives 1d1.
        /// </summary>
        internal Dice DamageDice()
        {
            if (Item.Weapon != null)
                return Item.Weapon.DamageDice;
            else
                return 1.d(Math.Max(1, GetIndividualWeight().GetUnits() / Weight.TenPounds.GetUnits()));
        }

        /// <summary>
        /// Corpses, tins and eggs take their material from the creature inside rather than from the
        /// item.
        /// </summary>
        internal Material GetMaterial()
        {
            if (IsCorpse())
                return Character.GetMaterial();
            else if (IsTin())
                return Tin.Figure.Material;
            else if (IsEgg())
                return Egg.Hatchling.Figure.Material;
            else
                return Item.Material;
        }
        /// <summary>
        /// Asserts that a sanctity exists. Callers such as IsBlessed, CanStack and GetEssence
        /// therefore reach this assertion before their null-conditional checks.
        /// </summary>
        internal Sanctity GetSanctity()
        {
            Inv.Assert.CheckNotNull(Sanctity, nameof(Sanctity));
            return Sanctity;
        }
        /// <summary>
        /// Porters are fed like corpses. Both add weight-based food on top of the item's nutrition,
        /// using the per-unit CalculatedWeight, and the result never drops below 1.
        /// </summary>
        internal int BaseNutrition()
        {
            var result = Item.Nutrition +
                    (IsCorpse() ? Rules.FoodNutrition(CalculatedWeight) :
                    IsPorter() ? Rules.FoodNutrition(CalculatedWeight) :
                    IsTin() ? Rules.TinNutrition(CalculatedWeight) :
                    IsEgg() ? Rules.EggNutrition(CalculatedWeight) :
                    0);

            if (result <= 0)
                result = 1;

            return result;
        }
        /// <summary>
        /// Blessed food gives 1.5 times and cursed food 0.5 times, rounded: 10 becomes 15 or 5. A
        /// cursed 1 rounds to 0 and is raised back to 1.
        /// </summary>
        internal int GetNutrition()
        {
            var result = BaseNutrition();

            if (IsBlessed())
                result = (int)Math.Round(result * 1.5F);
            else if (IsCursed())
                result = (int)Math.Round(result * 0.5F);

            if (result <= 0)
                result = 1;

            return result;
        }
        internal bool HasConsumeConsequences(Motion Motion)
        {
            // Sanctity is passed on only once it is divined; otherwise effects are judged with a
            // null sanctity.
            var sanctity = Divined ? GetSanctity() : null;

            // True if the use itself or any creature inside (corpse, character egg, porter, tin or
            // hatchling) has actual effects.
            return Item.GetUse(Motion)?.Apply.HasActualEffects(sanctity) == true ||
                ((IsCorpse() || IsCharacterEgg() || IsPorter()) && Character.GetEntity().Conveyance.HasActualEffects(sanctity)) ||
                (IsTin() && Tin.Conveyance.HasActualEffects(sanctity)) ||
                (IsEgg() && Egg.Hatchling.Conveyance.HasActualEffects(sanctity));
        }
        internal bool HasEssence() => !Replicated && Item.Essence > Essence.Zero;
        /// <summary>
        /// The base essence is multiplied by 1, plus 1 if blessed or cursed, plus the absolute
        /// enchantment rank, plus the level of the contained creature. A cursed item enchanted to
        /// rank 2 is multiplied by 4. Charges then scale it by their remaining fraction, floored at
        /// 5%. Finally it is multiplied by SplitQuantity when positive, otherwise by Quantity.
        /// Replicas yield zero.
        /// </summary>
        internal Essence GetEssence(int SplitQuantity = 0)
        {
            var result = Essence.Zero;

            if (HasEssence())
            {
                result = Item.Essence;

                var sanctityBonus = 1;
                if (!IsUncursed())
                    sanctityBonus++;

                if (Enchantment != null)
                    sanctityBonus += Math.Abs(Enchantment.Value.GetRank());

                if (IsEgg())
                    sanctityBonus += Egg.Hatchling.Level;

                if (IsTin())
                    sanctityBonus += Tin.Level;

                if (IsCorpse())
                    sanctityBonus += Character.Level;

                result *= sanctityBonus;

                if (Charges != null)
                    result = Essence.FromUnits((long)Math.Round(result.GetUnits() * Math.Max(0.05F, Charges.Capacity > 0 ? ((float)Charges.Remaining / Charges.Capacity) : 0)));
            }

            var quantity = SplitQuantity <= 0 ? Quantity : SplitQuantity;
            return result * quantity;
        }
        internal int GetLightRange() => Item.Illumination?.Range ?? 0;
        internal Weight GetIndividualWeight()
        {
            // The per-unit weight, before multiplying by quantity.
            if (IsCorpse() || IsTin() || IsEgg() || IsPorter())
                return CalculatedWeight;
            else
                return Item.Weight;
        }
        /// <summary>
        /// The corpse test runs before the porter test, so an item meeting both takes the corpse
        /// branch. A porter weighs the item plus a reduced weight of the carried character and
        /// everything that character holds.
        /// </summary>
        internal void ResetCalculatedWeight()
        {
            if (IsCorpse())
                CalculatedWeight = Character.GetWeight();
            else if (IsTin())
                CalculatedWeight = Rules.GetTinReduction(Tin.Weight);
            else if (IsEgg())
                CalculatedWeight = Rules.GetEggReduction(Egg.Hatchling.Weight);
            else if (IsPorter())
                CalculatedWeight = Item.Weight + Rules.GetPorterReduction(Character.GetWeight() + Character.TotalWeight());
            else
                CalculatedWeight = Weight.Zero;
        }
        internal void SetCharacter(Character Character)
        {
            this.Character = Character;
            // Recomputed because corpse and porter weight come from the character.
            ResetCalculatedWeight();
        }
        internal void SetLight()
        {
            Light = new Light();
        }
        /// <summary>
        /// Does not check CanStack itself. Quantities are added in long and capped at int.MaxValue,
        /// knowledge and replica flags are OR-ed, and the alias is taken from the other asset only
        /// if this one has none.
        /// </summary>
        internal void Merge(Asset Asset)
        {
            var result = (long)Quantity + Asset.Quantity;
            if (result > int.MaxValue)
                result = int.MaxValue;
            Quantity = (int)result;

            if (Asset.Divined)
                Divined = true;

            if (Asset.Assayed)
                Assayed = true;

            if (Asset.Appraised)
                Appraised = true;

            if (Asset.Replicated)
                Replicated = true;

            if (Asset.Alias != null && Alias == null)
                Alias = Asset.Alias;
        }
        internal Inv.Colour GetLightColour()
        {
            // Black when off. Turquoise when lit with charges left or with no charges at all. Red
            // when lit but drained.
            if (Light == null || !Light.On)
                return Inv.Colour.Black;
            else if (Charges == null || Charges.Remaining > 0)
                return Inv.Colour.DarkTurquoise;
            else
                return Inv.Colour.DarkRed;
        }
        internal string GetChargesPercent()
        {
            // With no charges the result is "∞"; zero capacity reads as "0%". For 1 of 3 the
            // result is "33%".
            return Charges != null ?
                (Charges.Capacity > 0 ? ((float)Charges.Remaining / Charges.Capacity) * 100 : 0).ToString("N0") + "%"
                : "∞";
        }
        internal bool CanStack(Asset Asset)
        {
            // Stacking needs identical identity and state. Anything with charges, a container or
            // confinement never stacks, even with its own kind.
            return Item == Asset.Item && Alias == Asset.Alias && Replicated == Asset.Replicated && Enchantment == Asset.Enchantment && GetSanctity() == Asset.GetSanctity() && Egg == Asset.Egg && Tin == Asset.Tin && Character == Asset.Character && Charges == null && Asset.Charges == null && Container == null && Asset.Container == null && !Item.Confinement;
        }
        internal bool CanDivine() => HasSanctity && !Divined;
        internal bool CanAppraise() => !Appraised && Charges != null;
        /// <summary>
        /// True when there is anything for cancellation to strip: replica status, a curse or
        /// blessing, a non-zero enchantment, remaining charges, a polymorphed character, or a
        /// downgradable item.
        /// </summary>
        internal bool CanCancel()
        {
            return Replicated ||
                !IsUncursed() ||
                (Enchantment != null && Enchantment.Value != Modifier.Zero) ||
                (Charges != null && Charges.Remaining > 0) ||
                Character?.IsPolymorphed() == true ||
                Item.CanDowngrade;
        }
        internal bool CanPolymorph(Item PolymorphItem)
        {
            // A target must be able to appear (Rarity above zero) and must differ from the current
            // item. It must match stock, type and grade, and agree on whether it has charges and
            // storage.
            return PolymorphItem.Rarity > 0
                && Item != PolymorphItem
                && Item.Stock == PolymorphItem.Stock
                && Item.Type == PolymorphItem.Type
                && Item.Grade == PolymorphItem.Grade
                && Item.HasCharges() == PolymorphItem.HasCharges()
                && Item.HasStorage() == PolymorphItem.HasStorage();
        }
        internal bool IsDestructible() => !Item.Grade.Indestructible || Replicated;
        internal bool IsBlessed() => GetSanctity()?.IsPositive == true;
        /// <summary>
        /// Counts a null sanctity as uncursed.
        /// </summary>
        internal bool IsUncursed() => GetSanctity()?.IsMundane != false;
        internal bool IsCursed() => GetSanctity()?.IsNegative == true;
        internal bool IsAmmunition(Asset MissileAsset)
        {
            // This asset is the launcher. The missile must be a ranged missile or a thrown weapon
            // and use the same ammunition kind.
            return Item.IsRangedWeapon() && Item.Weapon != null && MissileAsset.Item.Weapon != null && ((MissileAsset.Item.IsRangedMissile() || MissileAsset.Item.IsThrownWeapon()) && Item.Weapon.Ammunition == MissileAsset.Item.Weapon.Ammunition);
        }
        internal bool IsIdentified(Character Character)
        {
            // Needs assessment, divined sanctity where one applies, and the character's knowledge
            // of the item and of any egg or tin contents.
            return IsAssessed(Character) && (Divined || !HasSanctity) && (Egg == null || Character.IsKnown(Egg)) && (Tin == null || Character.IsKnown(Tin)) && Character.IsKnown(Item);
        }
        internal bool IsAssessed(Character Character)
        {
            // Each aspect is either learned or absent: charges appraised or missing, enchantment
            // assayed or missing.
            return (Appraised || Charges == null) && (Assayed || Enchantment == null);
        }
    }

    /// <summary>
    /// Whether a light-giving asset is lit. Asset.GetLightColour reads this state, and
    /// Asset.Duplicate copies it.
    /// </summary>
    public sealed class Light
    {
        internal Light()
        {
        }

        public bool On { get; private set; }

        internal void Set(bool On)
        {
            this.On = On;
        }
        internal Light Duplicate()
        {
            return new Light
            {
                On = On,
            };
        }
        public override string ToString()
        {
            return On ? "on" : "off";
        }
    }

    public sealed class Charges
    {
        internal Charges()
        {
        }
        internal Charges(int Total)
        {
            Remaining = Total;
            Capacity = Total;
        }
        /// <summary>
        /// Remaining is truncated: a total of 7 at 0.5 gives 3 of 7.
        /// </summary>
        internal Charges(int Total, float Percent)
        {
            Remaining = (int)(Total * Percent);
            Capacity = Total;
        }

        public int Remaining { get; internal set; }
        public int Capacity { get; internal set; }

        public void Set(int Remaining, int Capacity)
        {
            // Only the upper bound is asserted; negative values pass.
            Inv.Assert.Check(Remaining <= Capacity, "Remaining must not be more than the capacity");

            this.Remaining = Remaining;
            this.Capacity = Capacity;
        }
        public void Set(int Total)
        {
            Inv.Assert.Check(Total >= 0, "Total must be at least zero.");

            this.Capacity = Total;
            Remaining = Total;
        }
        /// <summary>
        /// Exhausted means no charges remain and the capacity is at most 1.
        /// </summary>
        public bool IsExhausted() => Remaining <= 0 && Capacity <= 1;
        /// <summary>
        /// With capacity 5, recharging is possible while 3 or fewer charges remain.
        /// </summary>
        public bool IsChargeable() => Remaining < Capacity - 1;
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            return $"{Remaining} / {Capacity}";
        }
        internal Charges Duplicate()
        {
            return new Charges
            {
                Remaining = Remaining,
                Capacity = Capacity,
            };
        }
    }
    /// <summary>
    /// A movable block that may have a character trapped inside. When it does, that character
    /// supplies its size, glyph, name and a weight four times the character's total.
    /// </summary>
    public sealed class Boulder
    {
        private Boulder() { }

        internal Boulder(Block Block)
        {
            SetBlock(Block);
        }

        public Block Block { get; private set; }
        public bool Rigid { get; private set; }
        public Character Prisoner { get; private set; }
        public bool IsPrisoner() => Prisoner != null;

        internal void SetBlock(Block Block)
        {
            this.Block = Block;
        }
        internal void SetRigid(bool Rigid)
        {
            this.Rigid = Rigid;
        }
        internal void SetPrisoner(Character Character)
        {
            Prisoner = Character;
        }
        internal Material GetMaterial() => Block.Material;
        internal Size GetSize() => Prisoner?.GetSize() ?? Block.Size;
        internal Weight TotalWeight() => IsPrisoner() ? Prisoner.TotalWeight() * 4 : Block.Weight;
        internal Dice DamageDice() => Block.DamageDice;
        /// <summary>
        /// Either square may be null. The source is cleared before the target is set, so moving
        /// onto the same square keeps the boulder.
        /// </summary>
        internal void Move(Square SourceSquare, Square TargetSquare)
        {
            SourceSquare?.SetBoulder(null);
            TargetSquare?.SetBoulder(this);
        }
        internal void Animate(Episode Episode) => AnimatingEpisode = Episode;
        /// <summary>
        /// Only true while a stored episode spans the given clock; with no episode stored the
        /// result is false.
        /// </summary>
        internal bool IsAnimating(Clock Clock) => AnimatingEpisode?.Spans(Clock) == true;
        internal string GetName(Actor Actor) => IsPrisoner() ? Format.PrisonerCharacterName_BlockName.Get(Prisoner.GetName(Actor), Translation.GetName(Block)) : Translation.GetName(Block);
        internal Glyph GetGlyph() => IsPrisoner() ? Prisoner.GetGlyph() : Block.Glyph;
        internal Sonic GetSonic() => Block.MoveSonic;
        /// <summary>
        /// Trim removes the leading space left when not rigid, but an inner double space can remain
        /// when there is no prisoner.
        /// </summary>
        public override string ToString() => $"{(Rigid ? "rigid" : "")} {Prisoner} {Block}".Trim();

        private Episode? AnimatingEpisode;
    }

    public sealed class Polymorph
    {
        /// <summary>
        /// The meters and forms are created once here so that Assign copies values into these
        /// existing objects rather than replacing them.
        /// </summary>
        internal Polymorph() { 
            Life = new Meter();
            Mana = new Meter();
            CurrentForm = new Form();
            MaximumForm = new Form();
        }

        public Entity Entity { get; internal set; }
        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Meter Life { get; private set; }
        public Meter Mana { get; private set; }
        public Form CurrentForm { get; private set; }
        public Form MaximumForm { get; private set; }

        public override string ToString() => $"{Entity}";

        /// <summary>
        /// Name, Entity and Glyph are taken as references, while the meters and forms copy their
        /// values through their own Assign.
        /// </summary>
        internal void Assign(Polymorph Polymorph)
        {
            Name = Polymorph.Name;
            Entity = Polymorph.Entity;
            Glyph = Polymorph.Glyph;
            Life.Assign(Polymorph.Life);
            Mana.Assign(Polymorph.Mana);
            CurrentForm.Assign(Polymorph.CurrentForm);
            MaximumForm.Assign(Polymorph.MaximumForm);
        }
    }
}
