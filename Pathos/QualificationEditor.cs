/*
 * Registers qualification records through New, each with a code, a name and a whole-number rating.
 */
namespace Pathos
{
    public sealed class QualificationEditor : ManifestEditor<Qualification>
    {
        public Qualification Add(string Code, string Name, int Rating)
        {
            return New(R =>
            {
                R.Code = Code;
                R.Name = Name;
                R.Rating = Rating;
            });
        }
    }
}
