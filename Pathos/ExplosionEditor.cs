/*
 * Declares the explosion editor, adding nothing beyond its generic ManifestEditor base.
 */
namespace Pathos
{
    public sealed class ExplosionEditor : ManifestEditor<Explosion>
    {
    }
}
