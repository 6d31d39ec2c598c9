/*
 * Defines three visual-effect records, each with a name, a sound and an index passed to
 * ManifestRecord. An explosion has one glyph per ExplosionArea. A strike has a single glyph. A
 * beam has four line glyphs and picks one from its travel direction.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Explosion : ManifestRecord
  {
    public string Name { get; internal set; }
    public Sonic Sonic { get; internal set; }

    public Glyph GetGlyph(ExplosionArea Area) => GlyphArray[Area];
    public IEnumerable<Glyph> GetGlyphs() => GlyphArray;

    public override string ToString() => Name;

    internal Inv.EnumArray<ExplosionArea, Glyph> GlyphArray { get; }

    private Explosion()
    {
    }
    private Explosion(int Index) : base(Index)
    {
      // Created here so GetGlyph and GetGlyphs have an array to read; the parameterless
      // constructor leaves it null.
      GlyphArray = new Inv.EnumArray<ExplosionArea, Glyph>();
    }
  }

  public sealed class Strike : ManifestRecord
  {
    public string Name { get; internal set; }
    public Sonic Sonic { get; internal set; }
    public Glyph Glyph { get; internal set; }

    public override string ToString() => Name;

    private Strike()
    {
    }
    private Strike(int Index) : base(Index)
    {
    }
  }

  public sealed class Beam : ManifestRecord
  {
    public string Name { get; internal set; }
    public Sonic Sonic { get; internal set; }
    public Glyph HorizontalGlyph { get; internal set; }
    public Glyph VerticalGlyph { get; internal set; }
    public Glyph ForwardSlantGlyph { get; internal set; }
    public Glyph BackwardSlantGlyph { get; internal set; }
    /// <summary>
    /// Picks the glyph whose line matches the direction: north/south give vertical, east/west give
    /// horizontal, northwest/southeast give the backward slant, and northeast/southwest give the
    /// forward slant. Opposite directions therefore share one glyph.
    /// </summary>
    public Glyph GetGlyph(Direction Direction)
    {
      switch (Direction)
      {
        case Direction.North:
        case Direction.South:
          return VerticalGlyph;

        case Direction.East:
        case Direction.West:
          return HorizontalGlyph;

        case Direction.Northwest:
        case Direction.Southeast:
          return BackwardSlantGlyph;

        case Direction.Northeast:
        case Direction.Southwest:
          return ForwardSlantGlyph;

        // None has no orientation, so it falls back to the horizontal glyph instead of throwing.
        case Direction.None:
          return HorizontalGlyph;

        // Any value outside the nine handled directions raises an exception.
        default:
          throw new Exception("Direction not handled.");
      }
    }

    public override string ToString() => Name;

    private Beam()
    {
    }
    private Beam(int Index) : base(Index)
    {
    }
  }
}
