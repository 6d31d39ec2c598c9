namespace Pathos
{
    public sealed class AfflictionEditor : ManifestEditor<Affliction>
    {
        public Affliction Add(string Name, string Description, Glyph Glyph, Sonic Sonic)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Sonic = Sonic;
            });
        }
    }
}
