/*
 * Adds grade records, setting only the name on each.
 */
namespace Pathos
{
    public sealed class GradeEditor : ManifestEditor<Grade>
    {
        public Grade Add(string Name) => New(R => R.Name = Name);
    }
}
