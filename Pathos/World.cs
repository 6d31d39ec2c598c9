/*
 * Holds the world of an adventure: its sites, maps, junctures and dialogues, the starting square,
 * and run-wide records of extinct encounter entities and unique items already produced. Sites and
 * maps are matched by exact name, while junctures and dialogues are matched by tag ignoring case.
 * Uniqueness of names and tags is checked only through Inv.Assert when assertions are enabled.
 * Juncture is a tagged flag whose Happened state drives dialogue conditionals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed partial class World
  {
    internal World()
    {
      this.SiteList = new Inv.DistinctList<Site>();
      this.MapList = new Inv.DistinctList<Map>();
      this.JunctureList = new Inv.DistinctList<Juncture>();
      this.DialogueList = new Inv.DistinctList<Dialogue>();
      this.ExtinctEntitySet = new System.Collections.Generic.HashSet<Entity>();
      this.UniqueItemSet = new System.Collections.Generic.HashSet<Item>();
    }

    private readonly Inv.DistinctList<Site> SiteList;
    private readonly Inv.DistinctList<Map> MapList;
    private readonly Inv.DistinctList<Juncture> JunctureList;
    private readonly Inv.DistinctList<Dialogue> DialogueList;
    /// <summary>
    /// Encounter entities that have become extinct; a set, so each one is recorded once.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<Entity> ExtinctEntitySet;
    /// <summary>
    /// Unique items already produced in this world, each recorded once.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<Item> UniqueItemSet;

    public Square Start { get; private set; }
    public IReadOnlyList<Site> Sites => SiteList;
    public IReadOnlyList<Map> Maps => MapList;
    public IReadOnlyList<Juncture> Junctures => JunctureList;
    public IReadOnlyList<Dialogue> Dialogues => DialogueList;

    /// <summary>
    /// Site names must be distinct, compared exactly; this is enforced only when Inv.Assert is
    /// enabled.
    /// </summary>
    public Site AddSite(string Name)
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.Check(!HasSite(Name), "Site has already been added to this world: " + Name);

      var NewDungeon = new Site(this, Name);
      SiteList.Add(NewDungeon);
      return NewDungeon;
    }
    public bool HasSite(string Name)
    {
      return SiteList.Any(S => S.Name == Name);
    }
    public Site GetSite(string Name)
    {
      return SiteList.Find(S => S.Name == Name);
    }

    public Map AddMap(string Name, int Width, int Height)
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.Check(!HasMap(Name), "Map has already been added to this world: " + Name);

      var Result = new Map(Name, Width, Height);
      MapList.Add(Result);
      return Result;
    }
    /// <summary>
    /// Adds a map built elsewhere, under the same name rule as the other overload.
    /// </summary>
    public void AddMap(Map Map)
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.Check(!HasMap(Map.Name), "Map has already been added to this world: " + Map.Name);

      MapList.Add(Map);
    }
    /// <summary>
    /// Removes the map without checking that it was present.
    /// </summary>
    public void RemoveMap(Map Map)
    {
      MapList.Remove(Map);
    }
    public bool HasMaps()
    {
      return MapList.Count > 0;
    }
    public bool HasMap(Map Map)
    {
      return MapList.Contains(Map);
    }
    public Map GetMap(string Name)
    {
      return MapList.Find(M => M.Name == Name);
    }
    public bool HasMap(string Name)
    {
      return MapList.Any(M => M.Name == Name);
    }

    public Juncture GetJuncture(string Tag)
    {
      // Tags match ignoring case, so "Gate" finds a juncture added as "GATE".
      return JunctureList.Find(E => string.Equals(E.Tag, Tag, StringComparison.InvariantCultureIgnoreCase));
    }
    public Juncture AddJuncture(string Tag)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Tag, nameof(Tag));
        Inv.Assert.Check(!JunctureList.Any(E => string.Equals(E.Tag, Tag, StringComparison.InvariantCultureIgnoreCase)), "Juncture must have a unique tag.");
      }

      var Result = new Juncture(Tag);
      JunctureList.Add(Result);
      return Result;
    }
    public void RemoveJuncture(Juncture Juncture)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Juncture, nameof(Juncture));
        Inv.Assert.Check(JunctureList.Contains(Juncture), "Juncture must exist in the world to be removed.");
      }

      JunctureList.Remove(Juncture);
    }

    public Dialogue AddDialogue(string Tag)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Tag, nameof(Tag));
        Inv.Assert.Check(!DialogueList.Any(T => String.Equals(T.Tag, Tag, StringComparison.InvariantCultureIgnoreCase)), "Dialogue must have a unique tag.");
      }

      var Result = new Dialogue(this, Tag);
      DialogueList.Add(Result);
      return Result;
    }

    /// <summary>
    /// Only encounter entities are recorded; all others are ignored.
    /// </summary>
    internal void MakeExtinct(Entity Entity)
    {
      if (Entity.IsEncounter && !ExtinctEntitySet.Contains(Entity))
        ExtinctEntitySet.Add(Entity);
    }
    internal IEnumerable<Entity> GetExtinctEntities()
    {
      return ExtinctEntitySet;
    }
    internal int GetExtinctionCount()
    {
      return ExtinctEntitySet.Count;
    }
    internal bool IsExtinctEntity(Entity Entity)
    {
      return ExtinctEntitySet.Contains(Entity);
    }
    /// <summary>
    /// Returns true the first time an item is claimed and false after that, so a caller can tell
    /// whether the item was already produced.
    /// </summary>
    internal bool MakeUniqueItem(Item Item)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Item, nameof(Item));
        Inv.Assert.Check(Item.Grade.Unique, "Item must be a unique item.");
      }

      var Result = !UniqueItemSet.Contains(Item);
      if (Result)
        UniqueItemSet.Add(Item);

      return Result;
    }
    internal IEnumerable<Item> GetUniqueItems()
    {
      return UniqueItemSet;
    }
    internal bool HasUniqueItem(Item Item)
    {
      return UniqueItemSet.Contains(Item);
    }
    internal void SetStart(Square Start)
    {
      this.Start = Start;
    }
    internal int GetMaximumLevelCount()
    {
      // LINQ Max throws on an empty sequence, so a world with no sites returns 0 first.
      if (this.SiteList.Count == 0)
        return 0;

      return this.SiteList.Max(D => D.Levels.Count);
    }
    internal int GetMaximumMapSize()
    { 
      // The largest side of any map, with a floor of 2; e.g. maps of 40x20 and 30x50 give 50, and
      // no maps gives 2.
      var Result = MapList.Count == 0 ? 0 : MapList.Max(M => Math.Max(M.Region.Width, M.Region.Height));
      if (Result < 2)
        Result = 2;

      return Result;
    }
  }

  public sealed class Juncture
  {
    private Juncture()
    {
    }
    internal Juncture(string Tag)
    {
        this.Tag = Tag;
    }

    public string Tag { get; }
    /// <summary>
    /// Set from inside this assembly; dialogue conditionals read it to decide which text to show.
    /// </summary>
    public bool Happened { get; internal set; }

    /// <summary>
    /// Prefixed with '!' while the juncture has not yet happened, matching the dialogue condition
    /// format.
    /// </summary>
    public override string ToString() => (this.Happened ? "" : "!") + this.Tag;
  }
}
