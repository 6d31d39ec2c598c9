namespace Pathos
{
    public sealed class SpellEditor : ManifestEditor<Spell>
    {
        public Spell Add(string Name, string Description, Glyph Glyph, School School, int Level, int Mana)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.School = School;
                R.Level = Level;
                R.Mana = Mana;
            });
        }
    }
}
