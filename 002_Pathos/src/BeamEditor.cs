namespace Pathos
{
    public sealed class BeamEditor : ManifestEditor<Beam>
    {
        public Beam Add(string Name, Sonic Sonic, Glyph HorizontalGlyph, Glyph VerticalGlyph, Glyph ForwardSlantGlyph, Glyph BackwardSlantGlyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Sonic = Sonic;
                R.HorizontalGlyph = HorizontalGlyph;
                R.VerticalGlyph = VerticalGlyph;
                R.ForwardSlantGlyph = ForwardSlantGlyph;
                R.BackwardSlantGlyph = BackwardSlantGlyph;
            });
        }
    }
}
