/*
 * Adds a horde to the manifest with only its name set.
 */
namespace Pathos
{
    public sealed class HordeEditor : ManifestEditor<Horde>
    {
        public Horde Add(string Name) => New(R => R.Name = Name);
    }
}
