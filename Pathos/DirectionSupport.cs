namespace Pathos
{
    public static class DirectionSupport
    {
        /// <summary>
        /// The eight compass directions, clockwise from north.
        /// </summary>
        public static readonly Direction[] List = { Direction.North, Direction.Northeast, Direction.East, Direction.Southeast, Direction.South, Direction.Southwest, Direction.West, Direction.Northwest };

        public static Offset AsOffset(this Direction Direction)
        {
            switch (Direction)
            {
                case Direction.North: return new Offset(0, -1);
                case Direction.Northeast: return new Offset(1, -1);
                case Direction.East: return new Offset(1, 0);
                case Direction.Southeast: return new Offset(1, 1);
                case Direction.South: return new Offset(0, 1);
                case Direction.Southwest: return new Offset(-1, 1);
                case Direction.West: return new Offset(-1, 0);
                case Direction.Northwest: return new Offset(-1, -1);
                default: return new Offset(0, 0);
            }
        }
        /// <summary>
        /// The direction of a step by the sign of each axis; (0, 0) is None.
        /// </summary>
        public static Direction FromOffset(int X, int Y)
        {
            var SignX = Math.Sign(X);
            var SignY = Math.Sign(Y);

            foreach (var Direction in List)
            {
                var Offset = Direction.AsOffset();
                if (Offset.X == SignX && Offset.Y == SignY)
                    return Direction;
            }

            return Direction.None;
        }
        public static Direction Reverse(this Direction Direction)
        {
            var Offset = Direction.AsOffset();
            return FromOffset(-Offset.X, -Offset.Y);
        }
        /// <summary>
        /// Bounces a diagonal off a wall: Vertical false flips the horizontal part (a wall to the
        /// side), true flips the vertical part (a wall above or below).
        /// </summary>
        public static Direction Deflect(Direction Direction, bool Vertical)
        {
            var Offset = Direction.AsOffset();
            return Vertical ? FromOffset(Offset.X, -Offset.Y) : FromOffset(-Offset.X, Offset.Y);
        }
        /// <summary>
        /// The two directions 45 degrees either side.
        /// </summary>
        public static Direction[] Approximate(Direction Direction)
        {
            var Index = Array.IndexOf(List, Direction);
            if (Index < 0)
                return Array.Empty<Direction>();

            return new[] { List[(Index + 7) % 8], List[(Index + 1) % 8] };
        }
    }
}
