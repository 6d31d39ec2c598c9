/*
 * Names seven locality scopes, declared from square through world.
 */
namespace Pathos
{
    public enum Locality
    {
        Square,
        Zone,
        Area,
        Map,
        Level,
        Site,
        World
    }
}
