namespace Pathos
{
    /// <summary>
    /// Register of explosions for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestExplosions : ManifestRegister<ExplosionEditor, Explosion>
    {
        private ManifestExplosions()
        {
        }
        private ManifestExplosions(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
