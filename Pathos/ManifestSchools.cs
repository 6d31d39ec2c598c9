namespace Pathos
{
    /// <summary>
    /// Register of schools for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestSchools : ManifestRegister<SchoolEditor, School>
    {
        private ManifestSchools()
        {
        }
        private ManifestSchools(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
