/*
 * Editor for beams that adds nothing to the generic manifest editor.
 */
namespace Pathos
{
    public sealed class BeamEditor : ManifestEditor<Beam>
    {
    }
}
