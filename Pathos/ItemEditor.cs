/*
 * Adds an item kind to the manifest, setting its name, description, type, glyph, material, grade,
 * weight and price through New. These values replace the zero weight and price set by the record
 * constructor.
 */
namespace Pathos
{
    public sealed class ItemEditor : ManifestEditor<Item>
    {
        public Item Add(string Name, string Description, ItemType Type, Glyph Glyph, Material Material, Grade Grade, Weight Weight, Gold Price)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Type = Type;
                R.Glyph = Glyph;
                R.Material = Material;
                R.Grade = Grade;
                R.Weight = Weight;
                R.Price = Price;
            });
        }
    }
}
