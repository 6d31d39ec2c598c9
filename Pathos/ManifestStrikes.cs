namespace Pathos
{
    /// <summary>
    /// Register of strikes for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestStrikes : ManifestRegister<StrikeEditor, Strike>
    {
        private ManifestStrikes()
        {
        }
        private ManifestStrikes(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
