/*
 * Holds a platform record's name, description, material and two glyphs, one per orientation; the
 * indexed constructor only passes the index to ManifestRecord.
 */
using Inv.Support;
using System;

namespace Pathos
{
  public sealed class Platform : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Material Material { get; internal set; }
    public Glyph HorizontalGlyph { get; internal set; }
    public Glyph VerticalGlyph { get; internal set; }

    public override string ToString() => Name;

    private Platform()
    {
    }
    private Platform(int Index) : base(Index)
    {
    }
  }
}
