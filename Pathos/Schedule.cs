/*
 * Pairs a delay with a routine built from a trick; Trigger creates these and fires them in list
 * order.
 */
namespace Pathos
{
  public sealed class Schedule
  {
    private Schedule()
    {
    }
    internal Schedule(Delay Delay, Trick Trick)
    {
      this.Delay = Delay;
      this.Routine = new Routine(Trick);
    }

    public Delay Delay { get; }
    public Routine Routine { get; }

    public override string ToString()
    {
      return $"{Delay} {Routine}";
    }
  }
}
