/*
 * Holds a warning record's name, colour and glyph; nothing beyond the base index is set, so all
 * three stay at defaults until assigned.
 */
using Inv.Support;
using System;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Warning : ManifestRecord
  {
    public string Name { get; internal set; }
    public Inv.Colour Colour { get; internal set; }
    public Glyph Glyph { get; internal set; }

    public override string ToString() => Name;

    private Warning()
    {
    }
    private Warning(int Index) : base(Index)
    {
    }
  }
}
