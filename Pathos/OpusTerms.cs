/*
 * A single static array of fixed display names and nothing else: no methods and no state beyond
 * the list itself, which is read as a whole wherever these terms are needed.
 */
namespace Pathos
{
    /// <summary>
    /// The names the opus module writes as escaped module terms: its sites, maps and areas.
    /// </summary>
    internal static class OpusTerms
    {
        /// <summary>
        /// The entries are plain display strings kept exactly as written, some with spaces and some
        /// lower-case. The readonly keyword protects only the field, not the elements, so the array
        /// can still be changed in place.
        /// </summary>
        public static readonly string[] List =
        {
            "Kaloi", "Overland", "Underground", "Wilderness", "Rebirth", "Station", "Arena", "Respite", "Outpost", "Ruins", "Sewers", "Furnace",
            "Hamlet", "Village", "Township", "River", "Canyon", "Glacier", "Lava Flow",
            "Chicken Farm", "Sheep Farm", "Goat Farm", "Pig Farm", "Horse Farm", "Cow Farm", "Seal Farm", "Strange Farm",
            "strange chicken", "strange sheep", "strange goat", "strange pig", "strange horse", "strange cow", "strange seal",
            "Stone Henge", "Statue Henge", "Crystal Henge", "Moss Pit", "Slime Pit", "Jelly Pit", "Pudding Pit", "Snake Pit", "Rat Pit", "Eye Pit", "Worm Pit",
            "Spider Nest", "Spider Cave", "Spider Lair", "Serpent Nest", "Serpent Cave", "Serpent Lair", "Kobold Fort",
            "Black Lair", "Blue Lair", "Deep Lair", "Green Lair", "Orange Lair", "Red Lair", "Shimmer Lair", "White Lair", "Yellow Lair",
            "Rat Warren", "Snake Den", "Kobold Camp", "Troll Bridge",
        };
    }
}
