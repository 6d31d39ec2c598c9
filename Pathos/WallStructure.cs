namespace Pathos
{
    /// <summary>
    /// Solid walls can be dug, permanent walls cannot, and illusionary walls can be walked through.
    /// Auto and Simple are requests resolved by the generator.
    /// </summary>
    public enum WallStructure
    {
        Solid,
        Permanent,
        Illusionary,
        Auto,
        Simple
    }
}
