/*
 * Adds gate records, giving each a name, a description and the material it is made of.
 */
namespace Pathos
{
    public sealed class GateEditor : ManifestEditor<Gate>
    {
        public Gate Add(string Name, string Description, Material Material)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Material = Material;
            });
        }
    }
}
