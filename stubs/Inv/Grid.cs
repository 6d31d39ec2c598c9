// Stands in for Inv.Grid<T> of the Inv framework: a fixed-size two-dimensional array of cells addressed by X and Y.
using System.Collections;

namespace Inv
{
    // Enumerates the cells column by column (X-major), as Map.GetSquares(Region) does.
    public sealed class Grid<T> : IEnumerable<T>
    {
        public Grid(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            this.CellArray = new T[Width, Height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public T this[int X, int Y]
        {
            get => CellArray[X, Y];
            set => CellArray[X, Y] = value;
        }

        public bool IsValid(int X, int Y) => X >= 0 && Y >= 0 && X < Width && Y < Height;
        public void Fill(T Value)
        {
            for (var X = 0; X < Width; X++)
            {
                for (var Y = 0; Y < Height; Y++)
                    CellArray[X, Y] = Value;
            }
        }
        public void Fill(Func<int, int, T> ValueFunc)
        {
            for (var X = 0; X < Width; X++)
            {
                for (var Y = 0; Y < Height; Y++)
                    CellArray[X, Y] = ValueFunc(X, Y);
            }
        }
        public Grid<T> Copy()
        {
            var Result = new Grid<T>(Width, Height);
            Array.Copy(CellArray, Result.CellArray, CellArray.Length);
            return Result;
        }
        // Turns the grid a quarter clockwise: width and height swap and the cell at (X, Y) moves to (Height - 1 - Y, X).
        public void Rotate90Degrees()
        {
            var RotateArray = new T[Height, Width];
            for (var X = 0; X < Width; X++)
            {
                for (var Y = 0; Y < Height; Y++)
                    RotateArray[Height - 1 - Y, X] = CellArray[X, Y];
            }
            this.CellArray = RotateArray;
            (this.Width, this.Height) = (Height, Width);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var X = 0; X < Width; X++)
            {
                for (var Y = 0; Y < Height; Y++)
                    yield return CellArray[X, Y];
            }
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private T[,] CellArray;
    }
}
