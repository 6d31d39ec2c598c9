/*
 * Lists nine directions with None first as the zero default, plus aliases that share those same
 * values.
 */
namespace Pathos
{
    public enum Direction
    {
        None,
        North,
        Northeast,
        East,
        Southeast,
        South,
        Southwest,
        West,
        Northwest,

        // aliases used by callers.
        Null = None,
        Up = North,
        Down = South,
        Left = West,
        Right = East,
        UpLeft = Northwest
    }
}
