/*
 * Builds the catalogue of interface icons by reflection. The constructor walks each public
 * instance field of type Icon and creates an Icon whose index is its position in the list and
 * whose name comes from the field name. It then records the icon in the list and stores it back
 * into the field. Callers reach icons through the named fields or through List, and change them
 * through an IconEditor bound to the owning Manifest. No glyphs are set here, so each icon starts
 * without one.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed class Icons
  {
    public readonly Icon Actions;
    public readonly Icon Artifact;
    public readonly Icon Assets;
    public readonly Icon Attack;
    public readonly Icon Barrier;
    public readonly Icon Boulder;
    public readonly Icon Cast;
    public readonly Icon Character;
    public readonly Icon Continue;
    public readonly Icon Defence;
    public readonly Icon Depth;
    public readonly Icon Device;
    public readonly Icon Duration;
    public readonly Icon Encumbrance;
    public readonly Icon Entity;
    public readonly Icon Extinction;
    public readonly Icon Fame;
    public readonly Icon Fixture;
    public readonly Icon Floor;
    public readonly Icon Gate;
    public readonly Icon Volatile;
    public readonly Icon Inventory;
    public readonly Icon Journal;
    public readonly Icon Life;
    public readonly Icon Light;
    public readonly Icon Mana;
    public readonly Icon Map;
    public readonly Icon More;
    public readonly Icon Party;
    public readonly Icon Peace;
    public readonly Icon Platform;
    public readonly Icon Portal;
    public readonly Icon Quiver;
    public readonly Icon Rest;
    public readonly Icon Reroll;
    public readonly Icon Resurrection;
    public readonly Icon Search;
    public readonly Icon Speed;
    public readonly Icon Spell;
    public readonly Icon Stash;
    public readonly Icon Steed;
    public readonly Icon Stuck;
    public readonly Icon Tally;
    public readonly Icon Trigger;
    public readonly Icon Cut;
    public readonly Icon Paste;
    public readonly Icon Undo;
    public readonly Icon Redo;
    public readonly Icon Play;
    public readonly Icon Vanity;
    public readonly Icon Palette;
    public readonly Icon Help;
    public readonly Icon Return;
    public readonly Icon Follow;
    public readonly Icon Custom;
    public readonly Icon Portrait;
    public readonly Icon Unknown;

    public IReadOnlyList<Icon> List => IconList;

    /// <summary>
    /// Each call returns a new editor over the given icon and this catalogue's manifest.
    /// </summary>
    public IconEditor Edit(Icon Icon) => new IconEditor(Manifest, Icon);

    private readonly Manifest Manifest;
    private readonly Inv.DistinctList<Icon> IconList = new Inv.DistinctList<Icon>();

    internal Icons(Manifest Manifest)
    {
      this.Manifest = Manifest;

      // Only public, non-static fields typed exactly as Icon are picked up, so declaring another
      // such field is enough to register it. Indices follow the order in which reflection yields
      // the fields.
      foreach (var IconField in ReflectionHelper.GetReflectionInfo(typeof(Icons)).GetReflectionFields().Where(F => F.IsPublic && !F.IsStatic && F.FieldType == typeof(Icon)))
      {
        // The index is the list count before adding, so icons are numbered 0, 1, 2 and so on, and
        // each index equals the icon's position in List.
        var Icon = new Icon(this.List.Count);

        // ToLowerInvariant makes every stored name lower-case regardless of how the field name or
        // the title-case conversion capitalises it.
        Icon.Name = IconField.Name.PascalCaseToTitleCase().ToLowerInvariant();

        // Added before the next iteration so that List.Count yields the next index.
        this.IconList.Add(Icon);

        // Reflection writes the new icon into the readonly field, which is how each named field
        // receives its value.
        IconField.SetValue(this, Icon);
      }
    }

    private Icons()
    {
    }
  }

  public sealed class Icon
  {
    public int Index { get; }
    public string Name { get; internal set; }
    public Glyph Glyph { get; internal set; }

    public override string ToString() => Name;

    /// <summary>
    /// Index is fixed here for the icon's lifetime, while Name and Glyph stay internally settable.
    /// </summary>
    internal Icon(int Index)
    {
      this.Index = Index;
    }

    private Icon()
    {
    }
  }
}
