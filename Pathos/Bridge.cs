/*
 * Pairs a platform with an orientation and caches the matching glyph. The glyph is recomputed
 * whenever either value changes through a setter, so Glyph stays in step with both.
 */
namespace Pathos
{
  public sealed class Bridge
  {
    internal Bridge()
    {
    }
    internal Bridge(Platform Platform, BridgeOrientation Orientation)
    {
      this.Platform = Platform;
      this.Orientation = Orientation;
      SetGlyph();
    }

    public Platform Platform { get; private set; }
    public BridgeOrientation Orientation { get; private set; }
    public Glyph Glyph { get; private set; }

    internal void SetPlatform(Platform Platform)
    {
      this.Platform = Platform;
      SetGlyph();
    }
    internal void SetOrientation(BridgeOrientation Orientation)
    {
      this.Orientation = Orientation;
      SetGlyph();
    }

    public override string ToString() => $"{Platform} ({Orientation})";

    /// <summary>
    /// Horizontal bridges take the platform's horizontal glyph, and any other orientation takes the
    /// vertical one. Platform must be set before this runs.
    /// </summary>
    private void SetGlyph()
    {
      Glyph = Orientation == BridgeOrientation.Horizontal ? Platform.HorizontalGlyph : Platform.VerticalGlyph;
    }
  }
}
