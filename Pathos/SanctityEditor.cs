/*
 * Adds sanctity records through New, filling name, code and factor; glyph and frequency stay unset
 * here.
 */
namespace Pathos
{
    public sealed class SanctityEditor : ManifestEditor<Sanctity>
    {
        public Sanctity Add(string Name, string Code, int Factor)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Code = Code;
                R.Factor = Factor;
            });
        }
    }
}
