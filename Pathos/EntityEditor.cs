/*
 * Adds entity records, setting the name, description, glyph, level, difficulty, size and weight
 * passed to Add; any other entity property is left as it was for later setup.
 */
namespace Pathos
{
    public sealed class EntityEditor : ManifestEditor<Entity>
    {
        public Entity Add(string Name, string Description, Glyph Glyph, int Level, int Difficulty, Size Size, Weight Weight)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Level = Level;
                R.Difficulty = Difficulty;
                R.Size = Size;
                R.Weight = Weight;
            });
        }
    }
}
