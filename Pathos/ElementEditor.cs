/*
 * Registers an element record from its name, description and glyph; Destruction is not set here.
 */
namespace Pathos
{
    public sealed class ElementEditor : ManifestEditor<Element>
    {
        public Element Add(string Name, string Description, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
            });
        }
    }
}
