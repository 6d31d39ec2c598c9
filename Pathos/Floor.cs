/*
 * Holds the ground of one floor, which can be replaced after construction.
 */
namespace Pathos
{
  public sealed class Floor
  {
    private Floor()
    {
    }
    internal Floor(Ground Ground)
    {
      this.Ground = Ground;
    }

    public Ground Ground { get; private set; }

    internal void SetGround(Ground Ground) => this.Ground = Ground;

    public override string ToString() => $"{Ground}";
  }
}
