/*
 * Names five fragment kinds, from point to break, for internal use.
 */
namespace Pathos
{    
    internal enum FragmentType
    {
        Point,
        Code,
        Bullet,
        Table,
        Break,
    }
}
