namespace Pathos
{
    /// <summary>
    /// The eight quick slots around the player, numbered from 1. The left and right quick selects
    /// are the west and east slots.
    /// </summary>
    public enum QuickOrientation
    {
        North = 1,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest,

        Left1 = West,
        Right0 = East
    }
}
