namespace Pathos
{
    /// <summary>
    /// Register of specials for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestSpecials : ManifestRegister<SpecialEditor, Special>
    {
        private ManifestSpecials()
        {
        }
        private ManifestSpecials(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
