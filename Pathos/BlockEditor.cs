/*
 * Creates boulder kinds through New with name, description, glyph, material, size and weight;
 * damage, sonic, prison and weaknesses are not set here.
 */
namespace Pathos
{
    public sealed class BlockEditor : ManifestEditor<Block>
    {
        public Block Add(string Name, string Description, Glyph Glyph, Material Material, Size Size, Weight Weight)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Material = Material;
                R.Size = Size;
                R.Weight = Weight;
            });
        }
    }
}
