/*
 * Adds a named material with its element; its weaknesses keep their empty default.
 */
namespace Pathos
{
    public sealed class MaterialEditor : ManifestEditor<Material>
    {
        public Material Add(string Name, Element Element)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Element = Element;
            });
        }
    }
}
