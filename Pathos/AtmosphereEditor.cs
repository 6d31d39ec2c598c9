/*
 * Creates atmosphere records through New, setting only the name.
 */
namespace Pathos
{
    public sealed class AtmosphereEditor : ManifestEditor<Atmosphere>
    {
        public Atmosphere Add(string Name) => New(R => R.Name = Name);
    }
}
