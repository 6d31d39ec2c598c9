/*
 * Adds gender records, each holding a name and the four pronoun forms of that gender: subject,
 * object, possessive and reflexive.
 */
namespace Pathos
{
    public sealed class GenderEditor : ManifestEditor<Gender>
    {
        public Gender Add(string Name, string He, string Him, string His, string Himself)
        {
            return New(R =>
            {
                R.Name = Name;
                R.He = He;
                R.Him = Him;
                R.His = His;
                R.Himself = Himself;
            });
        }
    }
}
