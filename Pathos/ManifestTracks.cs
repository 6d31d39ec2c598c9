namespace Pathos
{
    /// <summary>
    /// Register of tracks for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestTracks : ManifestRegister<TrackEditor, Track>
    {
        private ManifestTracks()
        {
        }
        private ManifestTracks(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
