namespace Pathos
{
    /// <summary>
    /// Register of sonics for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestSonics : ManifestRegister<SonicEditor, Sonic>
    {
        private ManifestSonics()
        {
        }
        private ManifestSonics(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
