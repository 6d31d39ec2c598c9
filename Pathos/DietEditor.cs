/*
 * Registers a diet record from a name and a material array through the base editor's New callback.
 */
namespace Pathos
{
    public sealed class DietEditor : ManifestEditor<Diet>
    {
        public Diet Add(string Name, Material[] MaterialArray)
        {
            return New(R =>
            {
                R.Name = Name;
                R.MaterialArray = MaterialArray;
            });
        }
    }
}
