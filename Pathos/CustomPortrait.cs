namespace Pathos
{
    /// <summary>
    /// The picture a player chose for a custom hero.
    /// </summary>
    public sealed class CustomPortrait
    {
        public Glyph Glyph { get; }

        public override string ToString() => $"{Glyph}";
    }
}
