/*
 * Creates anatomy records through the inherited New, setting Name and AbsenceText from the
 * arguments.
 */
namespace Pathos
{
    public sealed class AnatomyEditor : ManifestEditor<Anatomy>
    {
        public Anatomy Add(string Name, string AbsenceText)
        {
            return New(R =>
            {
                R.Name = Name;
                R.AbsenceText = AbsenceText;
            });
        }
    }
}
