/*
 * Names the nine cells of a three-by-three engulfment grid, row by row.
 */
namespace Pathos
{
    public enum EngulfmentArea
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
