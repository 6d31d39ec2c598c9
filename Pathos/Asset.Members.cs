namespace Pathos
{
    public sealed partial class Asset
    {
        public Glyph Glyph => Item.Glyph;
        /// <summary>
        /// How the item can be worn or wielded, when it can.
        /// </summary>
        public Equip Equipment => Item.Equip;
        /// <summary>
        /// The creature this asset holds or stands for: a corpse's character, a tin's contents or
        /// an egg's hatchling.
        /// </summary>
        public Entity Entity => Character?.Entity ?? Tin ?? Egg?.Hatchling;

        /// <summary>
        /// A character can carry an asset no larger than itself.
        /// </summary>
        internal bool CanCarry(Character Character) => GetSize() <= Character.GetSize();
        /// <summary>
        /// The weight of one unit as the character would carry it.
        /// </summary>
        internal Weight TotalWeight(Character Character) => TotalWeight(1);
        /// <summary>
        /// Anything can be animated except coins, replicas and corpses.
        /// </summary>
        internal bool HasCapacity(AssetCapacity Capacity)
        {
            switch (Capacity)
            {
                case AssetCapacity.Animate:
                    return !Replicated && !IsCorpse() && Item.Type != ItemType.Coin;

                default:
                    return false;
            }
        }
    }
}
