namespace Pathos
{
    /// <summary>
    /// Sets the glyph of a shortcut button while the manifest is being built.
    /// </summary>
    public sealed class QuickEditor
    {
        internal QuickEditor(Manifest Manifest, Quick Quick)
        {
            this.Manifest = Manifest;
            this.Quick = Quick;
        }

        public void SetGlyph(Glyph Glyph)
        {
            Manifest.CheckFinal();

            Quick.Glyph = Glyph;
        }

        private readonly Manifest Manifest;
        private readonly Quick Quick;
    }
}
