namespace Pathos
{
    /// <summary>
    /// Register of kinds for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestKinds : ManifestRegister<KindEditor, Kind>
    {
        private ManifestKinds()
        {
        }
        private ManifestKinds(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
