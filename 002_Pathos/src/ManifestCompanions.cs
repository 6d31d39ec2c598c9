namespace Pathos
{
    /// <summary>
    /// Register of companions for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestCompanions : ManifestRegister<CompanionEditor, Companion>
    {
        private ManifestCompanions()
        {
        }
        private ManifestCompanions(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
