namespace Pathos
{
    /// <summary>
    /// Sets the glyph of an interface icon while the manifest is being built.
    /// </summary>
    public sealed class IconEditor
    {
        internal IconEditor(Manifest Manifest, Icon Icon)
        {
            this.Manifest = Manifest;
            this.Icon = Icon;
        }

        public void SetGlyph(Glyph Glyph)
        {
            Manifest.CheckFinal();

            Icon.Glyph = Glyph;
        }

        private readonly Manifest Manifest;
        private readonly Icon Icon;
    }
}
