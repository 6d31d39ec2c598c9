/*
 * Creates a class record through the manifest editor's New callback, setting only its name and
 * description.
 */
namespace Pathos
{
    public sealed class ClassEditor : ManifestEditor<Class>
    {
        public Class Add(string Name, string Description)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
            });
        }
    }
}
