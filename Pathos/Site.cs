/*
 * Site is a named list of levels within a World, kept sorted by a 1-based Index. Its maps are
 * found by filtering the world's maps through their level back-reference. AddLevel inserts a level
 * in sorted position and binds its map to it. RemoveLevel renumbers the remaining levels, and
 * PromoteLevel and DemoteLevel swap a level with its neighbour and re-sort. ReplaceLevel splices a
 * bone level in place of another and relinks the stair passages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv;

namespace Pathos
{
  public sealed class Site
  {
    private Site() { }
    internal Site(World World, string Name)
    {
      this.World = World;
      this.Name = Name;
      this.LevelList = new DistinctList<Level>();
    }

    public World World { get; private set; }
    public string Name { get; private set; }
    public bool Warped { get; private set; }

    public IReadOnlyList<Level> Levels => LevelList;
    public Level FirstLevel => LevelList.FirstOrDefault();
    public Level LastLevel => LevelList.LastOrDefault();

    public Level AddLevel(int Index, Map Map)
    {
      if (Assert.IsEnabled)
      {
        Assert.Check(Index > 0, "Level index must be greater than zero.");
        Assert.CheckNotNull(Map, nameof(Map));
      }

      // Sink to the lowest depth (sorted by index).
      var LevelIndex = this.LevelList.Count - 1;

      // Steps back past levels with a higher index, so the new level lands after any with an equal
      // or lower one: with indices 1, 2, 4, adding 3 inserts between 2 and 4.
      while (LevelIndex >= 0 && LevelList[LevelIndex].Index > Index)
        LevelIndex--;

      var Level = new Level(this, Index, Map);

      // This back-reference is what lets GetMaps and Level.GetMaps find the map.
      Map.SetLevel(Level);

      LevelList.Insert(LevelIndex + 1, Level);

      return Level;
    }
    public void RemoveLevel(Level Level)
    {
      if (LevelList.Remove(Level))
      {
        // Reindex all levels.
        for (var I = 0; I < LevelList.Count; I++)
          LevelList[I].SetIndex(I + 1);
      }
    }
    public Level GetLevel(int Index)
    {
      return LevelList.Find(L => L.Index == Index);
    }
    public bool HasLevel(Level Level)
    {
      return LevelList.Contains(Level);
    }
    public void PromoteLevel(Level Level)
    {
      if (Assert.IsEnabled)
        Assert.Check(Level.Site == this, "Level must belong to this site.");

      // Swaps with the level at the next higher index; the last level stays where it is.
      if (Level.Site == this && Level != this.LastLevel)
        ExchangeLevel(Level, GetLevel(Level.Index + 1));
    }
    public void DemoteLevel(Level Level)
    {
      if (Assert.IsEnabled)
        Assert.Check(Level.Site == this, "Level must belong to this site.");

      // Swaps with the level at the next lower index; the first level stays where it is.
      if (Level.Site == this && Level != this.FirstLevel)
        ExchangeLevel(Level, GetLevel(Level.Index - 1));
    }
    public IEnumerable<Map> GetMaps()
    {
      return World.Maps.Where(M => M.Level != null && M.Level.Site == this);
    }
    public void SetWarped(bool Warped)
    {
      this.Warped = Warped;
    }
    public override string ToString()
    {
      return Name;
    }

    internal void ReplaceLevel(Level SourceLevel, Level DestinationLevel, Level BoneLevel)
    {
      // The direction from source to destination decides which stairs are relinked. Going to a
      // higher index, the source's down stair and the bone's up stair point at each other, and the
      // bone's down stair pairs with the up stair of the level after the destination. Going lower
      // mirrors this, and equal indices relink nothing. Either way the bone then takes the
      // destination's place in the list.
      if (SourceLevel.Index < DestinationLevel.Index)
      {
        // Warp source transition to bone.
        if (SourceLevel.DownSquare != null && SourceLevel.DownSquare.Passage != null)
          SourceLevel.DownSquare.Passage.SetDestination(BoneLevel.UpSquare);

        if (BoneLevel.UpSquare != null && BoneLevel.UpSquare.Passage != null)
          BoneLevel.UpSquare.Passage.SetDestination(SourceLevel.DownSquare);

        var DestinationDownLevel = this.GetLevel(DestinationLevel.Index + 1);
        if (DestinationDownLevel != null)
        {
          // Warp bone to destination transitions.
          if (BoneLevel.DownSquare != null && BoneLevel.DownSquare.Passage != null)
            BoneLevel.DownSquare.Passage.SetDestination(DestinationDownLevel.UpSquare);

          if (DestinationDownLevel.UpSquare != null && DestinationDownLevel.UpSquare.Passage != null)
            DestinationDownLevel.UpSquare.Passage.SetDestination(BoneLevel.DownSquare);
        }
      }
      else if (SourceLevel.Index > DestinationLevel.Index)
      {
        // Warp source transition to bone.
        if (SourceLevel.UpSquare != null && SourceLevel.UpSquare.Passage != null)
          SourceLevel.UpSquare.Passage.SetDestination(BoneLevel.DownSquare);

        if (BoneLevel.DownSquare != null && BoneLevel.DownSquare.Passage != null)
          BoneLevel.DownSquare.Passage.SetDestination(SourceLevel.UpSquare);

        var DestinationUpLevel = this.GetLevel(DestinationLevel.Index - 1);
        if (DestinationUpLevel != null)
        {
          // Warp bone to destination transitions.
          if (BoneLevel.UpSquare != null && BoneLevel.UpSquare.Passage != null)
            BoneLevel.UpSquare.Passage.SetDestination(DestinationUpLevel.DownSquare);

          if (DestinationUpLevel.DownSquare != null && DestinationUpLevel.DownSquare.Passage != null)
            DestinationUpLevel.DownSquare.Passage.SetDestination(BoneLevel.UpSquare);
        }
      }

      this.LevelList.Replace(DestinationLevel, BoneLevel);
    }

    private void ExchangeLevel(Level Left, Level Right)
    {
      // The two indices are swapped, then the sort restores list order by index.
      var Swap = Left.Index;
      Left.SetIndex(Right.Index);
      Right.SetIndex(Swap);
      LevelList.Sort((A, B) => A.Index.CompareTo(B.Index));
    }

    private readonly DistinctList<Level> LevelList;
  }
}
