namespace Pathos
{
    /// <summary>
    /// Register of rumours for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestRumours : ManifestRegister<RumourEditor, Rumour>
    {
        private ManifestRumours()
        {
        }
        private ManifestRumours(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
