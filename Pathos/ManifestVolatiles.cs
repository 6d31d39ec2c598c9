namespace Pathos
{
    /// <summary>
    /// Register of volatiles for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestVolatiles : ManifestRegister<VolatileEditor, Volatile>
    {
        private ManifestVolatiles()
        {
        }
        private ManifestVolatiles(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
