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
        }
    }
}
