// Stands in for Inv.Point, Inv.Rect and Inv.Circle of the Inv framework: integer geometry value types.
namespace Inv
{
    public readonly struct Point : IEquatable<Point>
    {
        public Point(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public int X { get; }
        public int Y { get; }

        public Point Translate(int DX, int DY) => new Point(X + DX, Y + DY);
        public int ManhattanDistance(Point Other) => Math.Abs(X - Other.X) + Math.Abs(Y - Other.Y);

        public bool Equals(Point Other) => X == Other.X && Y == Other.Y;
        public override bool Equals(object Obj) => Obj is Point Other && Equals(Other);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => X + "," + Y;

        public static bool operator ==(Point Left, Point Right) => Left.Equals(Right);
        public static bool operator !=(Point Left, Point Right) => !Left.Equals(Right);
    }

    public readonly struct Rect : IEquatable<Rect>
    {
        public Rect(int Left, int Top, int Width, int Height)
        {
            this.Left = Left;
            this.Top = Top;
            this.Width = Width;
            this.Height = Height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }

        public bool Equals(Rect Other) => Left == Other.Left && Top == Other.Top && Width == Other.Width && Height == Other.Height;
        public override bool Equals(object Obj) => Obj is Rect Other && Equals(Other);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Width, Height);
        public override string ToString() => Left + "," + Top + " " + Width + "x" + Height;

        public static bool operator ==(Rect A, Rect B) => A.Equals(B);
        public static bool operator !=(Rect A, Rect B) => !A.Equals(B);
    }

    public readonly struct Circle : IEquatable<Circle>
    {
        public Circle(int X, int Y, int Radius)
            : this(new Point(X, Y), Radius)
        {
        }
        public Circle(Point Origin, int Radius)
        {
            this.Origin = Origin;
            this.Radius = Radius;
        }

        public Point Origin { get; }
        public int Radius { get; }
        public int X => Origin.X;
        public int Y => Origin.Y;

        public Circle Reduce(int Amount) => new Circle(Origin, Radius - Amount);
        public Circle Expand(int Amount) => new Circle(Origin, Radius + Amount);
        // The points within the radius (dx² + dy² <= r² + r, the filled midpoint circle), row by row.
        public IEnumerable<Point> GetAreaPoints()
        {
            for (var DY = -Radius; DY <= Radius; DY++)
            {
                for (var DX = -Radius; DX <= Radius; DX++)
                {
                    if (DX * DX + DY * DY <= Radius * Radius + Radius)
                        yield return new Point(X + DX, Y + DY);
                }
            }
        }

        public bool Equals(Circle Other) => Origin == Other.Origin && Radius == Other.Radius;
        public override bool Equals(object Obj) => Obj is Circle Other && Equals(Other);
        public override int GetHashCode() => HashCode.Combine(Origin, Radius);
        public override string ToString() => Origin + " r" + Radius;
    }
}
