namespace Pathos
{
    /// <summary>
    /// Picks the assets a cast may target; a cast with a filter acts on a chosen asset, not on
    /// squares.
    /// </summary>
    public delegate bool AssetFilter(Asset Asset);
}
