/*
 * Bone takes a snapshot of a level when it is built: its main map, its up and down squares, and
 * every world map whose level is this one, plus an empty character list for callers to fill.
 */
using System.Linq;
using Inv;

namespace Pathos
{
  public sealed class Bone
  {
    internal Bone() { }
    internal Bone(Level Level)
    {
      LevelMap = Level.Map;
      LevelUpSquare = Level.UpSquare;
      LevelDownSquare = Level.DownSquare;
      CharacterList = new DistinctList<Character>();
      MapArray = Level.Site.World.Maps.Where(M => M.Level == Level).ToArray();
    }

    public DistinctList<Character> CharacterList { get; }
    public Map LevelMap { get; }
    public Square LevelUpSquare { get; }
    public Square LevelDownSquare { get; }
    public Map[] MapArray { get; }
  }
}
