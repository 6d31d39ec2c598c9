namespace Pathos
{
    /// <summary>
    /// Register of standings for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestStandings : ManifestRegister<StandingEditor, Standing>
    {
        private ManifestStandings()
        {
        }
        private ManifestStandings(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
