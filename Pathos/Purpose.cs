namespace Pathos
{
    /// <summary>
    /// What a use is for: the part of its precept it bears on.
    /// </summary>
    public enum Purpose
    {
        Talent,
        Resistance,
        Items
    }
}
