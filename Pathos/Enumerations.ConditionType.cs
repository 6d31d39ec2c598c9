/*
 * Names three conditions: turning hostile, turning friendly, being killed.
 */
namespace Pathos
{
    public enum ConditionType
    {
        TurnedHostile,
        TurnedFriendly,
        Killed,
    }
}
