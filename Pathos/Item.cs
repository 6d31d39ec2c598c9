namespace Pathos
{
    /// <summary>
    /// An item kind; the optional parts (Weapon, Armour, Equip, Storage, Illumination, Impact,
    /// Appearance) stay null when the item has no such role.
    /// </summary>
    public sealed class Item : ManifestRecord
    {
        private Item()
        {
        }
        private Item(int Index) : base(Index)
        {
            Weight = Weight.Zero;
            CapacityBonusFactor = Weight.Zero;
            Price = Gold.Zero;
            Essence = Essence.Zero;
            HasSanctity = true;
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public ItemType Type { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public Material Material { get; internal set; }
        public Grade Grade { get; internal set; }
        public Stock Stock { get; internal set; }
        public Appearance Appearance { get; internal set; }
        /// <summary>
        /// Items of one series (such as wands) shuffle their appearances in each adventure.
        /// </summary>
        public string Series { get; internal set; }
        public Size? Size { get; internal set; }
        public Weight Weight { get; internal set; }
        public Gold Price { get; internal set; }
        public Gold Value => Price;
        public Essence Essence { get; internal set; }
        public int Rarity { get; internal set; }
        public int Nutrition { get; internal set; }
        public Dice? BundleDice { get; internal set; }
        public Dice? ChargesDice { get; internal set; }
        public bool IsBundled => BundleDice != null;
        public bool Stacked { get; internal set; }
        public bool HasSanctity { get; internal set; }
        public Sanctity DefaultSanctity { get; internal set; }
        public bool InfiniteQuantity { get; internal set; }
        public bool Confinement { get; internal set; }
        public bool Mountable { get; internal set; }
        public bool Irreplicable { get; internal set; }
        /// <summary>
        /// Setting a downgrade also marks that item as one that can be upgraded.
        /// </summary>
        public Item DowngradeItem
        {
            get => DowngradeItemField;
            internal set
            {
                DowngradeItemField = value;
                if (value != null)
                    value.CanUpgrade = true;
            }
        }
        public bool CanUpgrade { get; private set; }
        public bool CanDowngrade => DowngradeItem != null;
        public Race OriginRace { get; internal set; }
        public Skill UtilitySkill { get; internal set; }
        public Weight CapacityBonusFactor { get; internal set; }
        public bool HasCapacityBonus => CapacityBonusFactor != Weight.Zero;
        public Entity[] DerivativeEntities { get; internal set; }

        public Weapon Weapon { get; internal set; }
        public Armour Armour { get; internal set; }
        public Equip Equip { get; internal set; }
        public Storage Storage { get; internal set; }
        public Illumination Illumination { get; internal set; }
        public Impact Impact { get; internal set; }
        public IReadOnlyList<Use> Uses => UseList;

        public bool IsWeapon() => Type == ItemType.MeleeWeapon || Type == ItemType.ReachWeapon || Type == ItemType.ThrownWeapon || Type == ItemType.RangedWeapon || Type == ItemType.RangedMissile;
        public bool IsMeleeWeapon() => Type == ItemType.MeleeWeapon || Type == ItemType.ReachWeapon;
        public bool IsThrownWeapon() => Type == ItemType.ThrownWeapon;
        public bool IsRangedWeapon() => Type == ItemType.RangedWeapon;
        public bool IsRangedMissile() => Type == ItemType.RangedMissile;
        /// <summary>
        /// Firearm ammunition is used up when fired; arrows, bolts, darts and pellets land.
        /// </summary>
        public bool IsConsumedAmmunition() => Weapon?.Ammunition is Ammunition.Bullet or Ammunition.Shell or Ammunition.Rocket or Ammunition.Grenade;
        public bool IsArmour() => Type >= ItemType.Shield && Type <= ItemType.Boots;
        /// <summary>
        /// Drunk rather than eaten, so it is not bound by diet.
        /// </summary>
        public bool IsIngested() => Type == ItemType.Potion;
        public bool HasCharges() => ChargesDice != null;
        public bool HasStorage() => Storage != null;
        /// <summary>
        /// Enchantment counts wherever something reads it: weapons, armour, capacity and the
        /// boosts of equipment.
        /// </summary>
        public bool HasEnchantment() => Weapon != null || Armour != null || HasCapacityBonus || (Equip != null && (Equip.AttackBoost || Equip.DamageBoost || Equip.DefenceBoost || Equip.SpeedBoost || Equip.BoostAttributes != null));
        public bool HasCharacter() => Type == ItemType.Corpse || Type == ItemType.Egg || Confinement;
        public bool HasWeakness(Element Element) => Material != null && Material.Weaknesses.Contains(Element);
        public Use GetUse(Motion Motion) => UseList.FirstOrDefault(U => U.Motion == Motion);
        public IEnumerable<Skill> GetSkills() => new[] { Weapon?.Skill, Armour?.Skill, UtilitySkill }.Where(S => S != null).Distinct();
        /// <summary>
        /// Items that train a skill which may be abolished (such as firearms) are candidates too.
        /// </summary>
        public bool IsAbolitionCandidate() => GetSkills().Any(S => S.AbolitionCandidate);

        public override string ToString() => Name;

        internal Inv.DistinctList<Use> UseList { get; } = new Inv.DistinctList<Use>();

        private Item DowngradeItemField;
    }

    public sealed class Weapon
    {
        internal Weapon()
        {
            DamageApply = new Apply();
            AttackModifier = Modifier.Zero;
            AttackAudibility = 10;
        }

        public Skill Skill { get; internal set; }
        public Dice DamageDice { get; internal set; }
        public Element DamageElement { get; internal set; }
        public DamageType? DamageType { get; internal set; }
        public Modifier AttackModifier { get; internal set; }
        public Sonic AttackSonic { get; internal set; }
        public int AttackAudibility { get; internal set; }
        public Ammunition? Ammunition { get; internal set; }
        public int BurstRate { get; internal set; }
        public bool TwoHanded { get; internal set; }
        public bool Momentum { get; internal set; }
        public Apply DamageApply { get; }
        public IReadOnlyList<Detonation> Detonations { get; internal set; } = Array.Empty<Detonation>();
    }

    public sealed class Detonation
    {
        public Explosion Explosion { get; }
        public Apply Apply { get; }
    }

    public sealed class Armour
    {
        internal Armour(Skill Skill, Defence Defence)
        {
            this.Skill = Skill;
            this.Defence = Defence;
        }

        public Skill Skill { get; }
        public Defence Defence { get; }
    }

    /// <summary>
    /// What wearing or wielding does: the time and sound of equipping, granted talents and
    /// resistances, and which enchantment bonuses apply.
    /// </summary>
    public sealed class Equip
    {
        internal Equip()
        {
            Audibility = 5;
        }

        public Delay Delay { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public int Audibility { get; internal set; }
        public IReadOnlyList<Property> Talents { get; internal set; }
        public IReadOnlyList<Element> Resistances { get; internal set; }
        public IReadOnlyList<Attribute> BoostAttributes { get; internal set; }
        public IReadOnlyList<Attribute> CrippleAttributes { get; internal set; }
        public bool AttackBoost { get; internal set; }
        public bool DamageBoost { get; internal set; }
        public bool DefenceBoost { get; internal set; }
        public bool SpeedBoost { get; internal set; }
    }

    public sealed class Illumination
    {
        public int Range { get; }
    }

    /// <summary>
    /// What happens where a thrown or fired item lands.
    /// </summary>
    public sealed class Impact
    {
        public Sonic Sonic { get; }
        public Apply Apply { get; }
    }

    /// <summary>
    /// The disguise of an unidentified item.
    /// </summary>
    public sealed class Appearance
    {
        public string Name { get; }
        public string Description { get; }
        public Glyph Glyph { get; }
        public Gold? Price { get; }
        /// <summary>
        /// Whether the real item is told apart once identified.
        /// </summary>
        public bool Discriminate { get; internal set; } = true;

        public override string ToString() => Name;
    }

    /// <summary>
    /// Replaces an item when its skill is abolished in an adventure.
    /// </summary>
    public sealed class AbolitionReplacement
    {
        public Item AbolitionItem { get; }
        public Item ReplacementItem { get; }
    }

    public sealed class Defence
    {
        internal Defence(int Baseline)
        {
            this.Baseline = Baseline;
            this.Bias = new DefenceBias();
        }

        public int Baseline { get; }
        public DefenceBias Bias { get; }

        public int Against(DamageType? DamageType) => Baseline + Bias.Get(DamageType);
    }

    /// <summary>
    /// Adjustments to defence against each kind of damage.
    /// </summary>
    public sealed class DefenceBias
    {
        internal DefenceBias()
        {
        }

        public int Bludgeon { get; internal set; }
        public int Pierce { get; internal set; }
        public int Slash { get; internal set; }

        public int Get(DamageType? DamageType) => DamageType switch
        {
            Pathos.DamageType.Bludgeon => Bludgeon,
            Pathos.DamageType.Pierce => Pierce,
            Pathos.DamageType.Slash => Slash,
            _ => 0
        };
    }
}
