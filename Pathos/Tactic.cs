namespace Pathos
{
    /// <summary>
    /// How an ally behaves in its party.
    /// </summary>
    public enum Tactic
    {
        Follow,
        Indiscriminate
    }
}
