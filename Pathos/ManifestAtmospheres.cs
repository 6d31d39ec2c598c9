namespace Pathos
{
    /// <summary>
    /// Register of atmospheres for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestAtmospheres : ManifestRegister<AtmosphereEditor, Atmosphere>
    {
        private ManifestAtmospheres()
        {
        }
        private ManifestAtmospheres(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
