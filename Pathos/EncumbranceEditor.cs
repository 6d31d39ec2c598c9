/*
 * Registers an encumbrance step from its name, description and glyph; the maximum weight and both
 * flags are not set here.
 */
namespace Pathos
{
    public sealed class EncumbranceEditor : ManifestEditor<Encumbrance>
    {
        public Encumbrance Add(string Name, string Description, Glyph Glyph)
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
