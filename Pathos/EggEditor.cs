/*
 * Registers an egg record from its name, layer and hatchling; the element is not set here.
 */
namespace Pathos
{
    public sealed class EggEditor : ManifestEditor<Egg>
    {
        public Egg Add(string Name, Entity Layer, Entity Hatchling)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Layer = Layer;
                R.Hatchling = Hatchling;
            });
        }
    }
}
