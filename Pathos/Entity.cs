namespace Pathos
{
    /// <summary>
    /// A creature kind: its body, abilities, attacks, reactions and what it leaves behind.
    /// </summary>
    public sealed class Entity : ManifestRecord
    {
        private Entity()
        {
        }
        private Entity(int Index) : base(Index)
        {
            Weight = Weight.Zero;
            Figure = new Figure();
            Startup = new Startup();
            DefaultForm = new Form();
            LimitForm = new Form();
            LifeAdvancement = new Advancement();
            ManaAdvancement = new Advancement();
            Defence = new Defence(0);
            Chemistry = new Chemistry();
            Conveyance = new Apply();
            DropLoot = new Loot();
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public int Level { get; internal set; }
        public int Difficulty { get; internal set; }
        public int Challenge { get; internal set; }
        public int Frequency { get; internal set; }
        public Size Size { get; internal set; }
        public Weight Weight { get; internal set; }
        public Speed Speed { get; internal set; }
        public Race Race { get; internal set; }
        /// <summary>
        /// Setting the kind also lists this entity among the kind's entities.
        /// </summary>
        public Kind Kind
        {
            get => KindField;
            internal set
            {
                KindField = value;
                value?.EntityList.Add(this);
            }
        }
        public Element Element { get; internal set; }
        public Diet Diet { get; internal set; }
        public Evolution Evolution { get; internal set; }
        public IReadOnlyList<Gender> Genders { get; internal set; } = Array.Empty<Gender>();
        /// <summary>
        /// The materials the entity lives in, such as water; empty means ordinary ground only.
        /// </summary>
        public IReadOnlyList<Material> Terrains { get; internal set; } = Array.Empty<Material>();
        public Figure Figure { get; internal set; }
        public Startup Startup { get; }
        public Form DefaultForm { get; }
        public Form LimitForm { get; }
        public Advancement LifeAdvancement { get; }
        public Advancement ManaAdvancement { get; }
        public Defence Defence { get; internal set; }
        public Chemistry Chemistry { get; }
        public Concealment Concealment { get; internal set; }
        public Corpse Corpse { get; internal set; }
        public Tail Tail { get; internal set; }
        public Engulf Engulf { get; internal set; }
        /// <summary>
        /// Effects on whoever eats the corpse, tin or egg of this entity.
        /// </summary>
        public Apply Conveyance { get; }
        public Loot DropLoot { get; }
        public IReadOnlyList<Attack> Attacks => AttackList;
        public IReadOnlyList<Reaction> Reactions => ReactionList;
        public IReadOnlyList<Retaliation> Retaliations => RetaliationList;

        public bool IsEncounter { get; internal set; }
        public bool IsUnique { get; internal set; }
        public bool IsDomestic { get; internal set; }
        public bool IsGuardian { get; internal set; }
        public bool IsMercenary { get; internal set; }
        /// <summary>
        /// The entity can animate an object and take on its form.
        /// </summary>
        public bool IsAnimate { get; internal set; }
        /// <summary>
        /// A playable base form (such as a race's entity), which does not grow into another.
        /// </summary>
        public bool IsBase { get; internal set; }
        public bool IsHead => Tail != null;
        public bool IsTail { get; internal set; }

        public bool MayDropCorpse() => Corpse != null && Corpse.Item != null;
        public bool IsHiding() => Concealment != null && !Concealment.Mimicry;
        public bool IsMimicking() => Concealment != null && Concealment.Mimicry;
        public bool HasEngulf() => Engulf != null;
        public bool HasTerrain(Material Terrain) => Terrain == null ? Terrains.Count == 0 : Terrains.Contains(Terrain);
        public bool HasOnlyTerrain(Material Terrain) => Terrains.Count == 1 && Terrains[0] == Terrain;
        /// <summary>
        /// The next and previous forms along the entity's evolution, or null at either end.
        /// </summary>
        public Entity GreaterEntity() => EvolutionStep(+1);
        public Entity LesserEntity() => EvolutionStep(-1);

        public override string ToString() => Name;

        internal Inv.DistinctList<Attack> AttackList { get; } = new Inv.DistinctList<Attack>();
        internal Inv.DistinctList<Reaction> ReactionList { get; } = new Inv.DistinctList<Reaction>();
        internal Inv.DistinctList<Retaliation> RetaliationList { get; } = new Inv.DistinctList<Retaliation>();

        private Entity EvolutionStep(int Step)
        {
            if (Evolution == null)
                return null;

            var Position = Evolution.EntityList.IndexOf(this) + Step;

            return Position >= 0 && Position < Evolution.Entities.Count ? Evolution.Entities[Position] : null;
        }

        private Kind KindField;
    }

    public sealed class Corpse
    {
        internal Corpse(Item Item, Chance Chance)
        {
            this.Item = Item;
            this.Chance = Chance;
        }

        public Item Item { get; }
        public Chance Chance { get; }
        /// <summary>
        /// Released where the entity dies, such as a burst of acid.
        /// </summary>
        public Volatile Volatile { get; internal set; }
    }

    /// <summary>
    /// The segments that follow a worm's head.
    /// </summary>
    public sealed class Tail
    {
        public Entity Entity { get; }
        public Dice Length { get; }
    }

    /// <summary>
    /// How an entity keeps out of sight: hiding, or mimicking an object (chosen at random when
    /// no disguise is given).
    /// </summary>
    public sealed class Concealment
    {
        internal Concealment(bool Mimicry)
        {
            this.Mimicry = Mimicry;
        }

        public bool Mimicry { get; }
        public Item MimicItem { get; internal set; }
        public Feature MimicFeature { get; internal set; }
        public Block MimicBlock { get; internal set; }
        public Barrier MimicBarrier { get; internal set; }
    }

    /// <summary>
    /// What happens to a creature swallowed by this entity each turn.
    /// </summary>
    public sealed class Engulf
    {
        public Engulfment Engulfment { get; }
        public Strike Strike { get; }
        public Apply Apply { get; }
    }

    /// <summary>
    /// Elements that destroy a body's belongings, and materials it is vulnerable or immune to.
    /// </summary>
    public sealed class Chemistry
    {
        internal Chemistry()
        {
        }

        public IReadOnlyList<Element> Weaknesses { get; internal set; } = Array.Empty<Element>();
        public IReadOnlyList<Material> Vulnerabilities { get; internal set; } = Array.Empty<Material>();
        public IReadOnlyList<Material> Invulnerabilities { get; internal set; } = Array.Empty<Material>();

        public bool HasWeakness(Element Element) => Weaknesses.Contains(Element);
        public bool HasVulnerability(Material Material) => Vulnerabilities.Contains(Material);
        public bool HasInvulnerability(Material Material) => Invulnerabilities.Contains(Material);
    }

    /// <summary>
    /// An entity's own starting belongings, kept aside while an inventory is borrowed.
    /// </summary>
    public sealed class EntityInventory
    {
        internal EntityInventory(Entity Entity)
        {
            this.Entity = Entity;
            this.Base = new Inventory();
        }

        public Entity Entity { get; }

        internal void CopyFrom(Inventory Inventory) => Base.CopyFrom(Inventory);

        public static implicit operator Inventory(EntityInventory EntityInventory) => EntityInventory.Base;

        private readonly Inventory Base;
    }

    /// <summary>
    /// A chain of forms an entity grows through, from least to greatest.
    /// </summary>
    public sealed class Evolution : ManifestRecord
    {
        private Evolution()
        {
        }
        private Evolution(int Index) : base(Index)
        {
        }

        public IReadOnlyList<Entity> Entities => EntityList;

        internal Inv.DistinctList<Entity> EntityList { get; } = new Inv.DistinctList<Entity>();
    }

    public sealed class Kind : ManifestRecord
    {
        private Kind()
        {
        }
        private Kind(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public IReadOnlyList<Entity> Entities => EntityList;

        public bool In(params Kind[] Kinds) => Kinds.Contains(this);
        public override string ToString() => Name;

        internal Inv.DistinctList<Entity> EntityList { get; } = new Inv.DistinctList<Entity>();
    }

    public sealed class Race : ManifestRecord
    {
        private Race()
        {
        }
        private Race(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public bool IsUnique { get; internal set; }

        public override string ToString() => Name;
    }
}
