/*
 * Describes a zoo record: difficulty and rarity, ground, feature, device, a talent property, loot,
 * and a list of spawns. Each spawn is a chance, an optional dice count and an array of entities.
 * GetGlyph picks one representative glyph from the first of these sources that has one.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Zoo : ManifestRecord
  {
    public string Name { get; internal set; }
    public Sonic Sonic { get; internal set; }

    public int Difficulty { get; internal set; }
    public int Rarity { get; internal set; }

    public Ground Ground { get; internal set; }
    public Feature Feature { get; internal set; }

    public Device Device { get; internal set; }
    public Property AcquireTalent { get; internal set; }

    public Loot Loot { get; }

    public IReadOnlyList<Spawn> Spawns => SpawnList;

    public override string ToString() => Name;

    public Glyph GetGlyph()
    {
      // Tries sources in a fixed order: the first entity of the first spawn, then the feature's
      // regular glyph, then the device glyph, then the first item of the first loot kit. For
      // example, a zoo with no spawns but a feature returns that feature's glyph. Only the first
      // spawn and the first kit are checked, so an empty first spawn falls through even if later
      // spawns have entities. Returns null when no source applies.
      if (SpawnList.Count > 0 && SpawnList[0].Entities.Count > 0)
        return SpawnList[0].Entities[0].Glyph;
      else if (Feature != null)
        return Feature.RegularGlyph;
      else if (Device != null)
        return Device.Glyph;
      else if (Loot.Kits.Count > 0 && Loot.Kits[0].Items.Count > 0)
        return Loot.Kits[0].Items[0].Glyph;
      else
        return null;
    }

    internal Inv.DistinctList<Spawn> SpawnList { get; }

    private Zoo()
    {
    }
    private Zoo(int Index) : base(Index)
    {
      Loot = new Loot();
      SpawnList = new Inv.DistinctList<Spawn>();
    }
  }

  public sealed class Spawn
  {
    public Chance Chance { get; }
    public Dice? Count { get; }
    public IReadOnlyList<Entity> Entities => EntityArray;

    private readonly Entity[] EntityArray;

    internal Spawn(Chance Chance, Dice? Count, Entity[] EntityArray)
    {
      this.Chance = Chance;
      this.Count = Count;
      this.EntityArray = EntityArray;
    }

    /// <summary>
    /// Prints the chance, then the count, then the entity names separated by commas; a Count
    /// without a value formats as empty text.
    /// </summary>
    public override string ToString() => $"{Chance} {Count} = {EntityArray.Select(E => E.Name).AsSeparatedText(", ")}";

    private Spawn()
    {
    }
  }
}
