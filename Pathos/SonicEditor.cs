/*
 * Adds a sound record through New, setting only its name.
 */
namespace Pathos
{
    public sealed class SonicEditor : ManifestEditor<Sonic>
    {
        public Sonic Add(string Name) => New(R => R.Name = Name);
    }
}
