/*
 * Links a portal to its destination square. The destination can be changed publicly, while the
 * portal is set only within the assembly.
 */
namespace Pathos
{
  public sealed class Passage
  {
    internal Passage()
    {
    }
    internal Passage(Portal Portal, Square Square)
    {
      this.Portal = Portal;
      Destination = Square;
    }

    public Portal Portal { get; private set; }
    public Square Destination { get; private set; }

    public void SetDestination(Square Destination)
    {
      this.Destination = Destination;
    }
    internal void SetPortal(Portal Portal)
    {
      this.Portal = Portal;
    }

    /// <summary>
    /// Shows "null" in place of the address when no destination is set.
    /// </summary>
    public override string ToString() => $"{Portal} ({Destination?.GetAddress() ?? "null"})";
  }
}
