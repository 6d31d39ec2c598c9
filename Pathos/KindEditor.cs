/*
 * Adds a kind to the manifest with only its name set.
 */
namespace Pathos
{
    public sealed class KindEditor : ManifestEditor<Kind>
    {
        public Kind Add(string Name) => New(R => R.Name = Name);
    }
}
