/*
 * Names the two door orientations, horizontal and vertical.
 */
namespace Pathos
{
    public enum DoorOrientation
    {
        Horizontal,
        Vertical,
    }
}
