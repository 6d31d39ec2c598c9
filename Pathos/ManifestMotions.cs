/*
 * Register of Motion entries; it adds only the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestMotions : ManifestRegister<MotionEditor, Motion>
    {
        private ManifestMotions()
        {
        }
        private ManifestMotions(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
