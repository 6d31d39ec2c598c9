/*
 * Describes a lockable, trappable container with its own stash, and reports one status word by
 * priority: broken, then trapped, then locked.
 */
namespace Pathos
{
  public sealed class Container
  {
    internal Container()
    {
      this.Stash = new Stash(null);
    }

    public bool Broken { get; internal set; }
    public bool Locked { get; set; }
    public bool Trapped => Trap != null;
    public Trap Trap { get; set; }
    public Stash Stash { get; }

    /// <summary>
    /// The copy gets a new empty stash, so contents are not carried over, while the Trap reference
    /// is shared.
    /// </summary>
    internal Container Duplicate() => new Container() { Broken = Broken, Locked = Locked, Trap = Trap };

    public override string ToString()
    {
      return Broken ? "broken" : (Trapped ? "trapped" : (Locked ? "locked" : "unlocked"));
    }
  }
}
