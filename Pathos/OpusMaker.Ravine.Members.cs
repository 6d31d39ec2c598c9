namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class RavineBuilder
        {
            /// <summary>
            /// True when the square lies in a two by two block of unbridged squares of its own
            /// ground, so a bridge spans a real channel rather than a trickle a ford can cross.
            /// </summary>
            private static bool Min2x2(Square Square)
            {
                bool Same(Square Other) => Other != null && Other.Bridge == null && Other.Floor?.Ground == Square.Floor?.Ground;

                bool Block(Direction Horizontal, Direction Vertical, Direction Diagonal) => Same(Square.Adjacent(Horizontal)) && Same(Square.Adjacent(Vertical)) && Same(Square.Adjacent(Diagonal));

                return Block(Direction.Left, Direction.Up, Direction.UpLeft) || Block(Direction.Right, Direction.Up, Direction.Northeast) || Block(Direction.Left, Direction.Down, Direction.Southwest) || Block(Direction.Right, Direction.Down, Direction.Southeast);
            }
        }
    }
}
