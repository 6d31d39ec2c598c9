/*
 * Wraps exactly one examined thing, chosen by which constructor ran, so any kind of map object can
 * be passed around as a single type. Key returns whichever property is set.
 */
namespace Pathos
{
  internal sealed class Examine
  {
    internal Examine(Asset Asset)
    {
      this.Asset = Asset;
    }
    internal Examine(Character Character)
    {
      this.Character = Character;
    }
    internal Examine(Boulder Boulder)
    {
      this.Boulder = Boulder;
    }
    internal Examine(Door Door)
    {
      this.Door = Door;
    }
    internal Examine(Trap Trap)
    {
      this.Trap = Trap;
    }
    internal Examine(Fixture Fixture)
    {
      this.Fixture = Fixture;
    }
    internal Examine(Bridge Bridge)
    {
      this.Bridge = Bridge;
    }
    internal Examine(Passage Passage)
    {
      this.Passage = Passage;
    }
    internal Examine(Spill Spill)
    {
      this.Spill = Spill;
    }
    internal Examine(Wall Wall)
    {
      this.Wall = Wall;
    }
    internal Examine(Floor Floor)
    {
      this.Floor = Floor;
    }

    public Asset Asset { get; }
    public Character Character { get; }
    public Boulder Boulder { get; }
    public Door Door { get; }
    public Trap Trap { get; }
    public Fixture Fixture { get; }
    public Bridge Bridge { get; }
    public Passage Passage { get; }
    public Spill Spill { get; }
    public Wall Wall { get; }
    public Floor Floor { get; }
    /// <summary>
    /// Each operand is cast to object so the ?? chain compiles across unrelated types. The first
    /// non-null value in this fixed order wins, and the result is null if the constructor was given
    /// null.
    /// </summary>
    public object Key => (object)Asset ?? (object)Character ?? (object)Boulder ?? (object)Door ?? (object)Trap ?? (object)Fixture ?? (object)Bridge ?? (object)Passage ?? (object)Spill ?? (object)Wall ?? (object)Floor;

    /// <summary>
    /// Returns null rather than empty text when nothing is wrapped.
    /// </summary>
    public override string ToString() => Key?.ToString();
  }
}
