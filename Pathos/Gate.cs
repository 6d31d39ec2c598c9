/*
 * Describes a gate record: material, glyphs for open, closed, locked and trapped states in
 * horizontal and vertical orientation plus a broken glyph, and sounds for opening, closing and
 * breaking. It also holds a default secret barrier and the elements it is weak to.
 */
using Inv.Support;
using System;
using System.Collections.Generic;

namespace Pathos
{
  public sealed class Gate : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Material Material { get; internal set; }
    public Glyph OpenHorizontalGlyph { get; internal set; }
    public Glyph OpenVerticalGlyph { get; internal set; }
    public Glyph ClosedHorizontalGlyph { get; internal set; }
    public Glyph ClosedVerticalGlyph { get; internal set; }
    public Glyph BrokenGlyph { get; internal set; }
    public Glyph LockedHorizontalGlyph { get; internal set; }
    public Glyph LockedVerticalGlyph { get; internal set; }
    public Glyph TrappedHorizontalGlyph { get; internal set; }
    public Glyph TrappedVerticalGlyph { get; internal set; }
    public Sonic OpenSonic { get; internal set; }
    public Sonic CloseSonic { get; internal set; }
    public Sonic BreakSonic { get; internal set; }
    public Barrier DefaultSecretBarrier { get; internal set; }
    public IReadOnlyList<Element> Weaknesses => WeaknessArray;

    public override string ToString() => Name;

    internal Element[] WeaknessArray { get; set; }

    private Gate()
    {
    }
    private Gate(int Index) : base(Index)
    {
      // Weaknesses starts as an empty array, so it can be iterated without a null check on records
      // built through this constructor.
      WeaknessArray = Array.Empty<Element>();
    }
  }
}
