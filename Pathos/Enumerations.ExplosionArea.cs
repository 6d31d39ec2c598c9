/*
 * Names the nine cells of a three-by-three explosion grid, row by row.
 */
namespace Pathos
{
    public enum ExplosionArea
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
    }
}
