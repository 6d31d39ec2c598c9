/*
 * Defines an affliction record with display data (name, description, glyph, sound, taint colour,
 * severity), a Symptom, and lists of resistances, immunities and required anatomies. The lists are
 * exposed read-only over internal arrays, and the indexed constructor starts each array empty, so
 * none is null on a freshly indexed record.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Affliction : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Glyph Glyph { get; internal set; }
    public Sonic Sonic { get; internal set; }
    public bool Severe { get; internal set; }
    public Inv.Colour Taint { get; internal set; }

    public Symptom Symptom { get; internal set; }
    public IReadOnlyList<Element> Resistances => ResistanceArray;
    public IReadOnlyList<Property> Immunities => ImmunityArray;
    public IReadOnlyList<Anatomy> RequiresAnatomies => RequiresAnatomyArray;

    public override string ToString() => Name;

    internal Element[] ResistanceArray { get; set; }
    internal Property[] ImmunityArray { get; set; }
    internal Anatomy[] RequiresAnatomyArray { get; set; }

    private Affliction()
    {
    }
    /// <summary>
    /// The parameterless constructor leaves the three arrays null; only this indexed one gives them
    /// empty arrays.
    /// </summary>
    private Affliction(int Index) : base(Index)
    {
      ResistanceArray = Array.Empty<Element>();
      ImmunityArray = Array.Empty<Property>();
      RequiresAnatomyArray = Array.Empty<Anatomy>();
    }
  }

  /// <summary>
  /// Pairs a chance with an Apply. The Apply is created once per Symptom and exposed get-only, so
  /// configuration fills it in place instead of replacing it.
  /// </summary>
  public sealed class Symptom
  {
    public Chance Chance { get; internal set; }
    public Apply Apply { get => __Apply; }

    internal Symptom()
    {
      __Apply = new Apply();
    }

    private readonly Apply __Apply;
  }
}
