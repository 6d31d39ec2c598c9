namespace Pathos
{
    /// <summary>
    /// Register of tricks for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestTricks : ManifestRegister<TrickEditor, Trick>
    {
        private ManifestTricks()
        {
        }
        private ManifestTricks(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
