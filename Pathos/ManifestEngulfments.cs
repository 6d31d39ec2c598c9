namespace Pathos
{
    /// <summary>
    /// Register of engulfments for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestEngulfments : ManifestRegister<EngulfmentEditor, Engulfment>
    {
        private ManifestEngulfments()
        {
        }
        private ManifestEngulfments(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
