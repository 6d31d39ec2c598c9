/*
 * Builds the catalogue of quick actions by reflection, in the same way as the icon catalogue. Each
 * public instance field of type Quick receives a new Quick whose index is its position in List and
 * whose name comes from the field name. The @switch field is escaped because switch is a keyword,
 * and reflection reports its name without the @. Callers edit entries through a QuickEditor bound
 * to the owning Manifest.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed class Quicks
  {
    public readonly Quick attack;
    public readonly Quick blink;
    public readonly Quick choose;
    public readonly Quick console;
    public readonly Quick hide;
    public readonly Quick item;
    public readonly Quick jump;
    public readonly Quick kick;
    public readonly Quick menu;
    public readonly Quick mimic;
    public readonly Quick polymorph;
    public readonly Quick pray;
    public readonly Quick react;
    public readonly Quick realtime;
    public readonly Quick recast;
    public readonly Quick reequip;
    public readonly Quick reuse;
    public readonly Quick revert;
    public readonly Quick spell;
    public readonly Quick stop;
    public readonly Quick @switch;
    public readonly Quick telekinesis;
    public readonly Quick teleport;
    public readonly Quick tunnel;
    public readonly Quick turnbased;
    public readonly Quick wait;

    public IReadOnlyList<Quick> List => QuickList;
    /// <summary>
    /// Returns a fresh editor for the given quick, bound to this catalogue's manifest, on every
    /// call.
    /// </summary>
    public QuickEditor Edit(Quick Quick) => new QuickEditor(Manifest, Quick);

    private readonly Manifest Manifest;
    private readonly Inv.DistinctList<Quick> QuickList = new Inv.DistinctList<Quick>();

    internal Quicks(Manifest Manifest)
    {
      this.Manifest = Manifest;

      // The filter compares FieldType exactly with Pathos.Quick, so only fields of that type
      // register. Indices follow the order in which reflection yields the fields.
      foreach (var QuickField in Inv.Support.ReflectionHelper.GetReflectionInfo(typeof(Quicks)).GetReflectionFields().Where(F => F.IsPublic && !F.IsStatic && F.FieldType == typeof(Pathos.Quick)))
      {
        // Count is read before Add, so the first quick gets index 0 and each later one gets the
        // next integer.
        var Quick = new Quick(this.List.Count);

        // ToLowerInvariant guarantees the stored name is lower-case whatever the title-case
        // conversion returns.
        Quick.Name = QuickField.Name.PascalCaseToTitleCase().ToLowerInvariant();

        this.QuickList.Add(Quick);

        // Reflection writes into the readonly field, which is how each named field gets its Quick.
        QuickField.SetValue(this, Quick);
      }
    }

    private Quicks()
    {
    }
  }

  public sealed class Quick
  {
    public int Index { get; }
    public string Name { get; internal set; }
    public Glyph Glyph { get; internal set; }

    public override string ToString() => Name;

    internal Quick(int Index)
    {
      this.Index = Index;
    }

    private Quick()
    {
    }
  }
}
