/*
 * Names a quest and the world it takes place in, both settable.
 */
namespace Pathos
{
  public sealed class Quest
  {
    internal Quest()
    {
    }

    public string Name { get; set; }
    public World World { get; set; }

    public override string ToString() => Name;
  }
}
