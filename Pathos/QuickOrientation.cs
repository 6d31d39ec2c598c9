namespace Pathos
{
    /// <summary>
    /// The eight quick slots around the player, numbered from 1 in reading order (the order in which
    /// PersonalQuery pins its quick icons round the player). The left and right quick selects are the
    /// west and east slots.
    /// </summary>
    public enum QuickOrientation
    {
        NorthWest = 1,
        North,
        NorthEast,
        West,
        East,
        SouthWest,
        South,
        SouthEast,

        Left1 = West,
        Right0 = East
    }
}
