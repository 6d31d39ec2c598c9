namespace Pathos
{
    /// <summary>
    /// Register of glyphs for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestGlyphs : ManifestRegister<GlyphEditor, Glyph>
    {
        private ManifestGlyphs()
        {
        }
        private ManifestGlyphs(Manifest Manifest) : base(Manifest)
        {
            this.Icons = new Icons(Manifest);
            this.Quicks = new Quicks(Manifest);
        }

        /// <summary>
        /// The interface icons and shortcut buttons, each given its glyph by content setup.
        /// </summary>
        public Icons Icons { get; }
        public Quicks Quicks { get; }
    }
}
