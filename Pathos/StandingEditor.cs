/*
 * Builds Standing records for the manifest: Add makes one through the base New, whose callback
 * sets its name, glyph and karma threshold.
 */
namespace Pathos
{
    public sealed class StandingEditor : ManifestEditor<Standing>
    {
        public Standing Add(string Name, Glyph Glyph, int Threshold)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
                R.Threshold = Threshold;
            });
        }
    }
}
