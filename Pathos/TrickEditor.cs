/*
 * Adds named tricks to a manifest; each trick's Apply starts empty for callers to fill.
 */
namespace Pathos
{
    public sealed class TrickEditor : ManifestEditor<Trick>
    {
        public Trick Add(string Name) => New(R => R.Name = Name);
    }
}
