/*
 * Declares the engulfment editor, adding nothing beyond its generic ManifestEditor base.
 */
namespace Pathos
{
    public sealed class EngulfmentEditor : ManifestEditor<Engulfment>
    {
    }
}
