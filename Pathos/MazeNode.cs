namespace Pathos
{
    /// <summary>
    /// One cell of a maze grid, knowing its own position (MazeHelper reads X and Y).
    /// </summary>
    internal sealed class MazeNode
    {
        public MazeNode(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public int X { get; }
        public int Y { get; }
    }
}
