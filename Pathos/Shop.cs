/*
 * Declares the manifest records for shop and shrine kinds and for paid services, plus the plain
 * Boon class. Shops and shrines have the same keeper, glyph, sound and rarity fields; only shops
 * list items for sale. Collection properties start as empty arrays, so they can be counted or
 * enumerated before an editor sets them.
 */
namespace Pathos
{
    /// <summary>
    /// A shop kind: its keeper and counter, and the items it sells.
    /// </summary>
    public sealed class Shop : ManifestRecord
    {
        private Shop()
        {
        }
        private Shop(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public Entity KeeperEntity { get; internal set; }
        public Feature KeeperFeature { get; internal set; }
        public int Rarity { get; internal set; }
        public IReadOnlyList<string> KeeperNames { get; internal set; } = Array.Empty<string>();
        public IReadOnlyList<Item> SellItems { get; internal set; } = Array.Empty<Item>();

        /// <summary>
        /// The Count check makes an empty shop return false; All alone would return true for an
        /// empty list.
        /// </summary>
        public bool SellsOnlyAbolitionCandidates() => SellItems.Count > 0 && SellItems.All(I => I.IsAbolitionCandidate());
        public override string ToString() => Name;
    }

    /// <summary>
    /// A shrine kind: its keeper and altar.
    /// </summary>
    public sealed class Shrine : ManifestRecord
    {
        private Shrine()
        {
        }
        private Shrine(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public Entity KeeperEntity { get; internal set; }
        public Feature KeeperFeature { get; internal set; }
        public int Rarity { get; internal set; }
        public IReadOnlyList<string> KeeperNames { get; internal set; } = Array.Empty<string>();

        public override string ToString() => Name;
    }

    /// <summary>
    /// A shrine's favour, paid for with karma.
    /// </summary>
    public sealed class Boon
    {
        public string Name { get; }
        public string Description { get; }
        public int Cost { get; }
        public Cast Cast { get; }
        public Apply Apply { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A paid service, such as healing, paid for with gold.
    /// </summary>
    public sealed class Service : ManifestRecord
    {
        private Service()
        {
        }
        /// <summary>
        /// Apply has no setter, so this constructor is the only place it is given a value; the
        /// parameterless constructor leaves Cost and Apply at their type defaults.
        /// </summary>
        private Service(int Index) : base(Index)
        {
            Cost = Gold.Zero;
            Apply = new Apply();
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Gold Cost { get; internal set; }
        public Cast Cast { get; internal set; }
        public Apply Apply { get; }

        public override string ToString() => Name;
    }
}
