/*
 * Three level categories with fixed integer values: entrance, special and finale.
 */
namespace Pathos
{
    public enum LevelType
    {
        Entrance = 0,

        Special = 1,

        Finale = 2
    }
}
