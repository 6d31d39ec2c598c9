/*
 * Creates barrier kinds through New with name, description, material, underlay and opacity;
 * segment glyphs, reactions and other fields are not set here.
 */
namespace Pathos
{
    public sealed class BarrierEditor : ManifestEditor<Barrier>
    {
        public Barrier Add(string Name, string Description, Material Material, Ground Underlay, bool Opaque)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Material = Material;
                R.Underlay = Underlay;
                R.Opaque = Opaque;
            });
        }
    }
}
