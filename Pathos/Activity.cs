/*
 * Tracks whether something is busy until a given clock time, and clears the stored deadline lazily
 * once the clock has moved past it.
 */
namespace Pathos
{
  public sealed class Activity
  {
    internal Activity()
    {
    }

    public bool IsBusy(Clock Clock)
    {
      if (Until == null)
        return false;

      // Busy lasts through the Until tick itself, because only a strictly later clock ends it.
      // That call also clears Until, so later checks return early.
      if (Clock > Until.Value)
      {
        Until = null;
        return false;
      }

      return true;
    }
    /// <summary>
    /// The added Delay.One counts the Until tick itself, so a clock equal to Until still leaves one
    /// Delay.One to wait.
    /// </summary>
    public Delay GetBusy(Clock Clock) => IsBusy(Clock) ? Until.Value - Clock + Delay.One : Delay.Zero;

    internal void SetBusy(Clock Until)
    {
      this.Until = Until;
    }
    internal void Reset()
    {
      Until = null;
    }

    internal Clock? Until { get; private set; }

    public override string ToString()
    {
      return Until == null ? "ready" : "busy: " + Until.ToString();
    }
  }
}
