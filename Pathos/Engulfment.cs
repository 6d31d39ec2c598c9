/*
 * Holds an engulfment record's name and sound, with one glyph per EngulfmentArea kept in an
 * enum-indexed array that the indexed constructor creates.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Engulfment : ManifestRecord
  {
    public string Name { get; internal set; }
    public Sonic Sonic { get; internal set; }

    /// <summary>
    /// Looks up the glyph for one area slot; GetGlyphs enumerates the same array.
    /// </summary>
    public Glyph GetGlyph(EngulfmentArea Area) => GlyphArray[Area];
    public IEnumerable<Glyph> GetGlyphs() => GlyphArray;

    internal Inv.EnumArray<EngulfmentArea, Glyph> GlyphArray { get; }

    public override string ToString() => Name;

    private Engulfment()
    {
    }
    private Engulfment(int Index) : base(Index)
    {
      GlyphArray = new Inv.EnumArray<EngulfmentArea, Glyph>();
    }
  }
}
