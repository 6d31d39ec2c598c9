namespace Pathos
{
    /// <summary>
    /// Register of heroes for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestHeroes : ManifestRegister<HeroEditor, Hero>
    {
        private ManifestHeroes()
        {
        }
        private ManifestHeroes(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
