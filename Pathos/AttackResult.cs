/*
 * Records whether an attack hit and whether it was critical, and turns that outcome into a damage
 * roll.
 */
namespace Pathos;

internal sealed class AttackResult
{
    public AttackResult(bool Hit, bool Critical)
    {
        this.Hit = Hit;
        this.Critical = Critical;
    }

    public bool Hit { get; private set; }
    public bool Critical { get; private set; }
    /// <summary>
    /// A critical rolls the dice twice, but the bonus is added once: rolls of 4 and 2 with Bonus -3
    /// give 3.
    /// </summary>
    public int Damage(Dice Dice, int Bonus = 0)
    {
        var Damage = RandomSupport.Roll(Dice);
        if (Critical)
            Damage += RandomSupport.Roll(Dice);

        var Result = Damage + Bonus;
        if (Result <= 0)
            Result = 1; // always a minimum damage.

        return Result;
    }
    public override string ToString() => Hit ? (Critical ? "critical hit" : "hit") : (Critical ? "critical miss" : "miss");
}
