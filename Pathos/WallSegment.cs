namespace Pathos
{
    /// <summary>
    /// The drawn shape of a wall square. Auto asks for the shape to be worked out from the
    /// neighbouring walls; None and Whole draw the barrier without joins.
    /// </summary>
    public enum WallSegment
    {
        None,
        Auto,
        Whole,
        Pillar,
        Horizontal,
        Vertical,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner,
        EndUp,
        EndDown,
        EndLeft,
        EndRight,
        TeeUp,
        TeeDown,
        TeeLeft,
        TeeRight,
        Cross
    }
}
