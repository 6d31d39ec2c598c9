/*
 * An immutable inclusive rectangle compared by value. It is built from edges, from two corner
 * points or as a circle's bounding box. Width and Height count both edges. Reduce and Expand
 * return new regions rather than changing this one.
 */
namespace Pathos
{
    /// <summary>
    /// An inclusive rectangle of squares: Left..Right by Top..Bottom.
    /// </summary>
    public readonly struct Region : IEquatable<Region>
    {
        public Region(int Left, int Top, int Right, int Bottom)
        {
            this.Left = Left;
            this.Top = Top;
            this.Right = Right;
            this.Bottom = Bottom;
        }
        public Region(Inv.Point TopLeft, Inv.Point BottomRight)
            : this(TopLeft.X, TopLeft.Y, BottomRight.X, BottomRight.Y)
        {
        }
        /// <summary>
        /// The bounding box of the circle.
        /// </summary>
        public Region(Inv.Circle Circle)
            : this(Circle.X - Circle.Radius, Circle.Y - Circle.Radius, Circle.X + Circle.Radius, Circle.Y + Circle.Radius)
        {
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
        /// <summary>
        /// Both edges count: Left 2 and Right 5 give a Width of 4.
        /// </summary>
        public int Width => Right - Left + 1;
        public int Height => Bottom - Top + 1;

        /// <summary>
        /// Integer division rounds down. Left 2 with Width 4 gives X 4; with Width 5 it also gives
        /// 4, the true centre.
        /// </summary>
        public Inv.Point Midpoint() => new Inv.Point(Left + Width / 2, Top + Height / 2);
        public bool Contains(int X, int Y) => X >= Left && X <= Right && Y >= Top && Y <= Bottom;
        /// <summary>
        /// The overlap test is inclusive, so regions that share only an edge row or column
        /// intersect.
        /// </summary>
        public bool Intersects(Region Other) => Left <= Other.Right && Other.Left <= Right && Top <= Other.Bottom && Other.Top <= Bottom;
        /// <summary>
        /// Shrinks each side by Amount, so Reduce(1) gives the interior inside a one-square frame.
        /// </summary>
        public Region Reduce(int Amount) => new Region(Left + Amount, Top + Amount, Right - Amount, Bottom - Amount);
        /// <summary>
        /// This is the mirror of Reduce, so Expand(-n) equals Reduce(n). Reducing by more than half
        /// the size leaves Left above Right and a Width of zero or less.
        /// </summary>
        public Region Expand(int Amount) => new Region(Left - Amount, Top - Amount, Right + Amount, Bottom + Amount);

        public bool Equals(Region Other) => Left == Other.Left && Top == Other.Top && Right == Other.Right && Bottom == Other.Bottom;
        public override bool Equals(object Other) => Other is Region Region && Equals(Region);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Region A, Region B) => A.Equals(B);
        public static bool operator !=(Region A, Region B) => !A.Equals(B);

        public override string ToString() => $"{Left},{Top} {Right},{Bottom}";
    }
}
