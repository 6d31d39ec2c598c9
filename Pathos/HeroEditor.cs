/*
 * Adds a ready-made hero to the manifest, setting its name, gender, entity and class through New.
 */
namespace Pathos
{
    public sealed class HeroEditor : ManifestEditor<Hero>
    {
        public Hero Add(string Name, Gender Gender, Entity Entity, Class Class)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Gender = Gender;
                R.Entity = Entity;
                R.Class = Class;
            });
        }
    }
}
