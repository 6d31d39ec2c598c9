/*
 * Add hands the inherited New a callback that sets the Zoo's Name, Difficulty and Rarity, and
 * returns whatever New returns.
 */
namespace Pathos
{
    public sealed class ZooEditor : ManifestEditor<Zoo>
    {
        public Zoo Add(string Name, int Difficulty, int Rarity)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Difficulty = Difficulty;
                R.Rarity = Rarity;
            });
        }
    }
}
