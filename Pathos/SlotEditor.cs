/*
 * Adds slot records through New, setting only each slot's name and glyph.
 */
namespace Pathos
{
    public sealed class SlotEditor : ManifestEditor<Slot>
    {
        public Slot Add(string Name, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
            });
        }
    }
}
