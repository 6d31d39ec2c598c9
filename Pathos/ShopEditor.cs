/*
 * Adds shop records through New, filling name, glyph and keeper; sonic, rarity, keeper names and
 * sold items keep their defaults.
 */
namespace Pathos
{
    public sealed class ShopEditor : ManifestEditor<Shop>
    {
        public Shop Add(string Name, Glyph Glyph, Entity KeeperEntity, Feature KeeperFeature)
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
