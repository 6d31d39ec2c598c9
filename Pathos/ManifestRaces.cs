namespace Pathos
{
    /// <summary>
    /// Register of races for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestRaces : ManifestRegister<RaceEditor, Race>
    {
        private ManifestRaces()
        {
        }
        private ManifestRaces(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
