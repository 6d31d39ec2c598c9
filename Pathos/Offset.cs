namespace Pathos
{
    public readonly struct Offset
    {
        public Offset(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public int X { get; }
        public int Y { get; }

        /// <summary>
        /// Squares apart when diagonal steps count as one.
        /// </summary>
        public int AsRange() => Math.Max(Math.Abs(X), Math.Abs(Y));
        public bool WithinRange(int Range) => AsRange() <= Range;

        public override string ToString() => $"{X}, {Y}";
    }
}
