/*
 * Holds what one character has engulfed: Consumed keeps at most one swallowed character, set
 * through SetConsumed, and Pouch, a stash built with null, takes the swallowed assets. Each asset
 * call passes straight to the pouch.
 */
namespace Pathos
{
    /// <summary>
    /// What an engulfing character holds inside: one consumed character and a pouch of assets.
    /// </summary>
    public sealed class Stomach
    {
        internal Stomach(Character Character)
        {
            this.Character = Character;
            this.Pouch = new Stash(null);
        }

        public Character Character { get; }
        public Character Consumed { get; private set; }
        public Stash Pouch { get; }

        public IEnumerable<Asset> GetAssets() => Pouch.GetAssets();

        internal void SetConsumed(Character Consumed) => this.Consumed = Consumed;
        internal void PlaceAsset(Asset Asset) => Pouch.Add(Asset);
        internal void RemoveAsset(Asset Asset) => Pouch.Remove(Asset);
        internal IEnumerable<Asset> RemoveAssets() => Pouch.RemoveAll();

        /// <summary>
        /// With no consumed character the interpolation starts with a space, which Trim removes.
        /// </summary>
        public override string ToString() => $"{Consumed} {Pouch}".Trim();
    }
}
