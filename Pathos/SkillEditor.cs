/*
 * Adds skill records through New, filling name, description and glyph; Selectable keeps its
 * default of true.
 */
namespace Pathos
{
    public sealed class SkillEditor : ManifestEditor<Skill>
    {
        public Skill Add(string Name, string Description, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
            });
        }
    }
}
