namespace Pathos
{
    /// <summary>
    /// Register of beams for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestBeams : ManifestRegister<BeamEditor, Beam>
    {
        private ManifestBeams()
        {
        }
        private ManifestBeams(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
