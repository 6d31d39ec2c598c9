/*
 * Level is one numbered depth of a Site, holding a main map and optional up and down transition
 * squares. Its other maps are the site's maps whose Level points back here. HasBranches scans
 * every square of those maps for a passage into a different site. Index is renumbered through
 * SetIndex when the site reorders or removes levels.
 */
using System.Collections.Generic;
using Inv;

namespace Pathos
{
  public sealed partial class Level
  {
    private Level() { }
    internal Level(Site Site, int Index, Map Map)
    {
      this.Site = Site;
      this.Index = Index;
      this.Map = Map;
    }

    public Site Site { get; }
    public int Index { get; private set; }
    public Map Map { get; }
    public Square UpSquare { get; private set; }
    public Square DownSquare { get; private set; }

    public bool HasBranches()
    {
      foreach (var Map in this.GetMaps())
      {
        foreach (var Square in Map.GetSquares())
        {
          // A passage whose destination chain is incomplete does not count as a branch.
          var SquareDestinationSite = Square.Passage?.Destination?.Map?.Level?.Site;

          if (SquareDestinationSite != null && SquareDestinationSite != Site)
            return true;
        }
      }

      return false;
    }
    public IEnumerable<Asset> GetAssets()
    {
      foreach (var Map in GetMaps())
      {
        foreach (var Asset in Map.WalkAssets())
          yield return Asset;
      }
    }
    public IEnumerable<Map> GetMaps()
    {
      // The main map comes first, and the loop skips it so it is not yielded twice.
      yield return Map;

      foreach (var SubMap in this.Site.GetMaps())
      {
        if (SubMap.Level == this && SubMap != Map)
          yield return SubMap;
      }
    }
    public void SetTransitions(Square UpSquare, Square DownSquare)
    {
      // The checks run only when assertions are enabled; the squares are assigned either way, and
      // either may be null.
      if (Assert.IsEnabled)
      {
        Assert.Check(UpSquare == null || UpSquare.Map.Level == this, "Up must be for this level.");
        Assert.Check(DownSquare == null || DownSquare.Map.Level == this, "Down must be for this level.");
      }

      this.UpSquare = UpSquare;
      this.DownSquare = DownSquare;
    }

    internal void SetIndex(int Index)
    {
      this.Index = Index;
    }
    public override string ToString()
    {
      return $"Level {Index}";
    }
  }
}
