/*
 * Holds the data model of a generated world. A World owns a 128 by 128 overland Map and a list of
 * Sites; each Site has an overland entrance and a list of Levels, and each Level pairs a Map with
 * up and down points. Level's Map, Up and Down start null until a caller sets them. Map wraps a
 * tile grid that starts as Tile.Unused. Room gives rectangle tests for placing rooms, Rng wraps
 * System.Random with inclusive ranges and dice, and Point and Direction carry grid coordinates and
 * the eight compass steps.
 */
namespace Cylavex
{
    internal sealed class World
    {
        public World()
        {
            this.OverlandMap = new Map(128, 128);
            this.SiteList = new Inv.DistinctList<Site>();
        }

        public Map OverlandMap { get; }

        public Inv.DistinctList<Site> SiteList { get; }
    }

    internal sealed class Site
    {
        public Site()
        {
            this.LevelList = new Inv.DistinctList<Level>();
        }

        public Point OverlandEntrance { get; set; }

        public Inv.DistinctList<Level> LevelList { get; }
    }

    internal sealed class Level
    {
        public Level()
        {
        }

        public Map Map { get; set; }
        public Point Up { get; set; }
        public Point Down { get; set; }
    }

    internal sealed class Map
    {
        public readonly int Width;
        public readonly int Height;
        /// <summary>
        /// Not readonly, so Move can swap in a whole new grid.
        /// </summary>
        private Inv.Grid<Tile> TileGrid;

        public Map(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            this.TileGrid = new Inv.Grid<Tile>(Width, Height);
            // Every cell reads as Tile.Unused until a generator writes over it.
            this.TileGrid.Fill(Tile.Unused);
        }

        /// <summary>
        /// Bounds are half-open: on a 128-wide map X from 0 to 127 passes and 128 fails. GetTile
        /// and SetTile do not call this, so callers test first.
        /// </summary>
        public bool IsInBounds(int X, int Y)
        {
            return X >= 0 && X < this.Width && Y >= 0 && Y < this.Height;
        }

        public bool IsInBounds(Point Point)
        {
            return this.IsInBounds(Point.X, Point.Y);
        }

        public void SetTile(int X, int Y, Tile Tile)
        {
            this.TileGrid[X, Y] = Tile;
        }

        public void SetTile(Point Point, Tile Tile)
        {
            this.SetTile(Point.X, Point.Y, Tile);
        }

        public Tile GetTile(int X, int Y)
        {
            return this.TileGrid[X, Y];
        }

        public Tile GetTile(Point Point)
        {
            return this.GetTile(Point.X, Point.Y);
        }

        public void Fill(Tile Tile)
        {
            this.TileGrid.Fill(Tile);
        }

        /// <summary>
        /// Stores the given grid by reference and keeps no copy, so later edits to that grid show
        /// here. Width and Height are left as they were whatever the new grid's size. With Copy, a
        /// caller can edit a copy and then Move it back in.
        /// </summary>
        public void Move(Inv.Grid<Tile> TileGrid)
        {
            this.TileGrid = TileGrid;
        }

        public Inv.Grid<Tile> Copy()
        {
            return this.TileGrid.Copy();
        }
    }

    internal sealed class Room
    {
        /// <summary>
        /// Left and Top are inclusive; Right() and Bottom() are one past the last column and row.
        /// </summary>
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        /// <summary>
        /// Left 2 and Width 3 cover columns 2 to 4, so Right is 5.
        /// </summary>
        public int Right()
        {
            return this.Left + this.Width;
        }

        public int Bottom()
        {
            return this.Top + this.Height;
        }

        public bool Contains(int X, int Y)
        {
            return X >= this.Left && X < this.Right() && Y >= this.Top && Y < this.Bottom();
        }

        public bool Contains(Point Point)
        {
            return this.Contains(Point.X, Point.Y);
        }

        /// <summary>
        /// Compares centres: rooms overlap when the centre gap on each axis is below half their
        /// summed sizes. With A at Left 0, Width 4 (centre 2) and B at Left 4, Width 2 (centre 5),
        /// the gap 3 is not below 3, so rooms that only share an edge do not intersect.
        /// </summary>
        public bool Intersects(Room Room)
        {
            return System.Math.Abs(this.Left + this.Width / 2f - (Room.Left + Room.Width / 2f)) < (this.Width + Room.Width) / 2f && System.Math.Abs(this.Top + this.Height / 2f - (Room.Top + Room.Height / 2f)) < (this.Height + Room.Height) / 2f;
        }
    }

    internal sealed class Rng
    {
        public Rng()
        {
            this.Reset();
        }

        public Rng(int Seed)
        {
            this.SetSeed(Seed);
        }

        /// <summary>
        /// Leaves the stored seed alone, so GetSeed still reports the last value given to SetSeed,
        /// or 0 if there was none.
        /// </summary>
        public void Reset()
        {
            this.Random = new System.Random();
        }

        /// <summary>
        /// A System.Random built from the same seed replays the same sequence of values.
        /// </summary>
        public void SetSeed(int Seed)
        {
            this.seed = Seed;
            this.Random = new System.Random(Seed);
        }

        public int GetSeed()
        {
            return this.seed;
        }

        public int GetInt(int ExclusiveMax)
        {
            return this.Random.Next(ExclusiveMax);
        }

        /// <summary>
        /// Adds 1 so the upper bound is inclusive: GetInt(1, 6) calls Next(1, 7) and yields 1 to 6.
        /// </summary>
        public int GetInt(int Min, int InclusiveMax)
        {
            return this.Random.Next(Min, InclusiveMax + 1);
        }

        public bool GetBool()
        {
            return Inv.Support.RandomHelper.NextBoolean(this.Random);
        }

        /// <summary>
        /// Sums n rolls of 1 to s: RollDice(3, 6) gives 3 to 18, and n of 0 gives 0.
        /// </summary>
        public int RollDice(int n, int s)
        {
            var d = 0;
            for (var t = 0; t < n; t++)
                d += this.GetInt(1, s);
            return d;
        }

        /// <summary>
        /// For an empty list Next(0) returns 0, and indexing it throws.
        /// </summary>
        public T GetOne<T>(System.Collections.Generic.List<T> vector)
        {
            return vector[this.GetInt(vector.Count)];
        }

        private int seed;
        private System.Random Random;
    }

    /// <summary>
    /// A class with public mutable fields; ==, != and Equals compare coordinates rather than
    /// references.
    /// </summary>
    internal sealed class Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public static Point operator +(Point Left, Point Right)
        {
            return new Point(Left.X + Right.X, Left.Y + Right.Y);
        }

        public static Point operator -(Point Left, Point Right)
        {
            return new Point(Left.X - Right.X, Left.Y - Right.Y);
        }

        public static Point operator *(Point Left, int Right)
        {
            return new Point(Left.X * Right, Left.Y * Right);
        }

        /// <summary>
        /// Integer division truncates toward zero: (-3, 5) / 2 gives (-1, 2).
        /// </summary>
        public static Point operator /(Point Left, int Right)
        {
            return new Point(Left.X / Right, Left.Y / Right);
        }

        public static readonly Point Zero = new Point(0, 0);

        public bool EqualTo(Point Other)
        {
            return this.X == Other.X && this.Y == Other.Y;
        }

        public override string ToString()
        {
            return this.X + "," + this.Y;
        }

        public override bool Equals(object Other)
        {
            return Other is Point && this.EqualTo((Point)Other);
        }

        public override int GetHashCode()
        {
            // Equal points hash alike; swapped pairs such as (1, 2) and (2, 1) also share a hash.
            return this.X.GetHashCode() ^ this.Y.GetHashCode();
        }

        public static bool operator ==(Point Left, Point Right)
        {
            return Left.EqualTo(Right);
        }

        public static bool operator !=(Point Left, Point Right)
        {
            return !Left.EqualTo(Right);
        }
    }

    internal sealed class Direction
    {
        private Direction(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public readonly int X;
        public readonly int Y;

        /// <summary>
        /// Y grows downward, so N (0, -1) becomes (-1, -1), which is NW. Clamping keeps a
        /// diagonal's summed components in -1 to 1: NE gives (0, -1), which is N.
        /// </summary>
        public Direction Left45()
        {
            // Returns a new instance rather than one of the static fields, and Direction does not
            // override Equals, so compare X and Y instead of references.
            return new Direction(this.Clamp(this.X + this.Y, -1, 1), this.Clamp(this.Y - this.X, -1, 1));
        }

        public Direction Right45()
        {
            return new Direction(this.Clamp(this.X - this.Y, -1, 1), this.Clamp(this.Y + this.X, -1, 1));
        }

        public Direction Left90()
        {
            // Swaps the axes: N (0, -1) becomes (-1, 0), which is W; Right90 turns N into E.
            return new Direction(this.Y, -this.X);
        }

        public Direction Right90()
        {
            return new Direction(-this.Y, this.X);
        }

        public static implicit operator Point(Direction Self)
        {
            return new Point(Self.X, Self.Y);
        }

        public static Point operator *(Direction Self, int Factor)
        {
            return new Point(Self.X * Factor, Self.Y * Factor);
        }

        private int Clamp(int Value, int Min, int Max)
        {
            return System.Math.Max(Min, System.Math.Min(Value, Max));
        }

        public static readonly Direction None = new Direction(0, 0);
        public static readonly Direction N = new Direction(0, -1);
        public static readonly Direction NE = new Direction(1, -1);
        public static readonly Direction E = new Direction(1, 0);
        public static readonly Direction SE = new Direction(1, 1);
        public static readonly Direction S = new Direction(0, 1);
        public static readonly Direction SW = new Direction(-1, 1);
        public static readonly Direction W = new Direction(-1, 0);
        public static readonly Direction NW = new Direction(-1, -1);

        /// <summary>
        /// All runs clockwise from north; Cardinal and Diagonal each hold four of the same
        /// instances.
        /// </summary>
        public static readonly Direction[] All = new[] { N, NE, E, SE, S, SW, W, NW };
        public static readonly Direction[] Cardinal = new[] { N, E, S, W };
        public static readonly Direction[] Diagonal = new[] { NE, SE, SW, NW };
    }
}
