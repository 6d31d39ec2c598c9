/*
 * Pairs an end type with its cause as two fixed strings, shown as "Type: Cause".
 */
namespace Pathos
{
  public sealed class EndReason
  {
    internal EndReason(string Type, string Cause)
    {
      this.Type = Type;
      this.Cause = Cause;
    }

    public string Type { get; }
    public string Cause { get; }

    public override string ToString() => Type + ": " + Cause;
  }
}
