/*
 * Register of Grade entries; it adds only the constructors Manifest calls reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestGrades : ManifestRegister<GradeEditor, Grade>
    {
        private ManifestGrades()
        {
        }
        private ManifestGrades(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
