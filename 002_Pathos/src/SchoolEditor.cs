namespace Pathos
{
    public sealed class SchoolEditor : ManifestEditor<School>
    {
        public School Add(string Name, Skill Skill)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Skill = Skill;
            });
        }
    }
}
