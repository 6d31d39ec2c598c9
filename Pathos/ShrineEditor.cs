/*
 * Adds shrine records through New, filling name, glyph, keeper entity and feature; sonic, rarity
 * and keeper names keep their defaults.
 */
namespace Pathos
{
    public sealed class ShrineEditor : ManifestEditor<Shrine>
    {
        public Shrine Add(string Name, Glyph Glyph, Entity KeeperEntity, Feature KeeperFeature)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
                R.KeeperEntity = KeeperEntity;
                R.KeeperFeature = KeeperFeature;
            });
        }
    }
}
