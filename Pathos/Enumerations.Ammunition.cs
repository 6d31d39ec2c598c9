/*
 * Names the eight ammunition kinds, from arrows through grenades.
 */
namespace Pathos
{
    public enum Ammunition
    {
        Arrow,
        Dart,
        Bolt,
        Pellet,
        Bullet,
        Shell,
        Rocket,
        Grenade,
    }
}
