namespace Pathos
{
    /// <summary>
    /// The picture a player chose for a custom hero.
    /// </summary>
    public sealed class CustomPortrait
    {
        internal CustomPortrait(Glyph Glyph)
        {
            this.Glyph = Glyph;
        }

        public Glyph Glyph { get; }

        public override string ToString() => $"{Glyph}";
    }
}
