/*
 * Holds one quick-select entry with a fixed orientation and an optional action, spell or asset
 * assigned later.
 */
namespace Pathos
{
  internal sealed class QuickSelect
  {
    private QuickSelect()
    {
    }
    internal QuickSelect(QuickOrientation Orientation)
    {
      this.Orientation = Orientation;
    }

    public QuickOrientation Orientation { get; }
    public QuickAction? Action { get; internal set; }
    public Spell Spell { get; internal set; }
    public Asset Asset { get; internal set; }

    /// <summary>
    /// Trim drops the trailing spaces left by unset later fields.
    /// </summary>
    public override string ToString() => $"{Orientation} {Action} {Spell} {Asset}".Trim();
  }
}
