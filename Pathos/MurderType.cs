namespace Pathos
{
    /// <summary>
    /// How a murder effect kills; Fright and Decapitation are told apart in the journal.
    /// </summary>
    public enum MurderType
    {
        Death,
        Fright,
        Decapitation
    }
}
