/*
 * A volatile effect placed with an expiry clock, showing its active glyph before expiry and its
 * hold glyph after.
 */
namespace Pathos
{
  public sealed class Spill
  {
    private Spill()
    {
    }
    internal Spill(Volatile Volatile, Glyph HoldGlyph, Clock Expiry)
    {
      this.Volatile = Volatile;
      this.ActiveGlyph = Volatile.ActiveGlyph;
      this.HoldGlyph = HoldGlyph;
      this.Expiry = Expiry;
    }

    public Volatile Volatile { get; }
    public Glyph ActiveGlyph { get; }
    public Glyph HoldGlyph { get; }
    public Clock Expiry { get; private set; }

    internal Glyph GetGlyph(Clock Clock) => IsActive(Clock) ? ActiveGlyph : HoldGlyph;
    /// <summary>
    /// False after expiry whenever no hold glyph was given.
    /// </summary>
    internal bool HasGlyph(Clock Clock) => GetGlyph(Clock) != null;
    /// <summary>
    /// The comparison is strict, so at Clock equal to Expiry the spill is already inactive.
    /// </summary>
    internal bool IsActive(Clock Clock) => Clock < Expiry;
    internal bool IsForever() => Expiry == Clock.Forever;
    internal void SetExpiry(Clock Clock) => Expiry = Clock;

    public override string ToString() => $"{Volatile}";
  }
}
