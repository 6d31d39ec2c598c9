namespace Pathos
{
    /// <summary>
    /// Register of evolutions for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestEvolutions : ManifestRegister<EvolutionEditor, Evolution>
    {
        private ManifestEvolutions()
        {
        }
        private ManifestEvolutions(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
