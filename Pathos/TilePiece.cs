namespace Pathos
{
    /// <summary>
    /// One bit per neighbour of a wall square; WallSegments combines them into a table index.
    /// </summary>
    [Flags]
    public enum TilePiece : byte
    {
        None = 0,
        Left = 1,
        Up = 2,
        Right = 4,
        Down = 8,
        TopLeft = 16,
        BottomLeft = 32,
        TopRight = 64,
        BottomRight = 128
    }
}
