namespace Pathos
{
    /// <summary>
    /// Register of eggs for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestEggs : ManifestRegister<EggEditor, Egg>
    {
        private ManifestEggs()
        {
        }
        private ManifestEggs(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
