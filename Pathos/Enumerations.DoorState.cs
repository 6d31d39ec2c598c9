/*
 * Names the four door states: open, closed, locked, broken.
 */
namespace Pathos
{
    public enum DoorState
    {
        Open,
        Closed,
        Locked,
        Broken
    }
}
