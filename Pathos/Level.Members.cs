/*
 * Exposes the level's maps as an enumerable, read through GetMaps.
 */
namespace Pathos
{
    public sealed partial class Level
    {
        public IEnumerable<Map> Maps => GetMaps();
    }
}
