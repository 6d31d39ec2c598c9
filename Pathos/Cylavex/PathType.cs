/*
 * Names three kinds of path as plain enum values starting at zero.
 */
namespace Cylavex
{
    internal enum PathType
    {
        Straight,
        Corridor,
        WindingRoad
    }
}
