namespace Pathos
{
    /// <summary>
    /// A character's record as a killer, with the corpse it keeps as a favourite.
    /// </summary>
    public sealed class Slayer
    {
        public Asset Favourite { get; }

        public override string ToString() => $"{Favourite}";
    }
}
