/*
 * Registers portal records through New, setting name, description, glyph, material and traversal
 * on each one; its Sonic is not set by Add.
 */
namespace Pathos
{
    public sealed class PortalEditor : ManifestEditor<Portal>
    {
        public Portal Add(string Name, string Description, Glyph Glyph, Material Material, Traversal Traversal)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Material = Material;
                R.Traversal = Traversal;
            });
        }
    }
}
