/*
 * Records the player's most recent choices so they can be repeated: a spell, a personal action, or
 * the last use, throw or equip action, each kept as its own snapshot class.
 */
namespace Pathos
{
  internal sealed class LastSelect
  {
    internal LastSelect()
    {
    }

    public Spell Spell { get; internal set; }
    public LastPersonalAction? SelfAction { get; internal set; }
    public LastUseAction UseAction { get; internal set; }
    public LastThrowAction ThrowAction { get; internal set; }
    public LastEquipAction EquipAction { get; internal set; }

    /// <summary>
    /// Reports the first set choice in this order, or null when none is set.
    /// </summary>
    public override string ToString() => Spell?.Name ?? SelfAction?.Name() ?? UseAction?.ToString() ?? ThrowAction?.ToString() ?? EquipAction?.ToString();
  }

  /// <summary>
  /// Captures both the assets put on and the ones taken off, in main and other positions, for a
  /// single equip or swap.
  /// </summary>
  internal sealed class LastEquipAction
  {
    internal LastEquipAction(Asset IncomingMainAsset, Asset IncomingOtherAsset, Asset OutgoingMainAsset, Asset OutgoingOtherAsset)
    {
      this.IncomingMainAsset = IncomingMainAsset;
      this.IncomingOtherAsset = IncomingOtherAsset;
      this.OutgoingMainAsset = OutgoingMainAsset;
      this.OutgoingOtherAsset = OutgoingOtherAsset;
    }

    public Asset IncomingMainAsset { get; }
    public Asset IncomingOtherAsset { get; }
    public Asset OutgoingMainAsset { get; }
    public Asset OutgoingOtherAsset { get; }

    public override string ToString() => $"{IncomingMainAsset}/{IncomingOtherAsset} x {OutgoingMainAsset}{OutgoingOtherAsset}";
  }

  internal sealed class LastThrowAction
  {
    internal LastThrowAction(Asset Asset, Square Square)
    {
      this.Asset = Asset;
      this.Square = Square;
    }

    public Asset Asset { get; }
    public Square Square { get; }

    /// <summary>
    /// Trim removes the leading space left when Square formats as empty text, as when it is null.
    /// </summary>
    public override string ToString() => $"{Square} {Asset}".Trim();
  }

  internal sealed class LastUseAction
  {
    internal LastUseAction(Asset Asset, Square Square, Use Use)
    {
      this.Asset = Asset;
      this.Square = Square;
      this.Use = Use;
    }

    public Asset Asset { get; private set; }
    public Square Square { get; private set; }
    public Use Use { get; private set; }

    /// <summary>
    /// Applies the same trimming for a use that may lack a square or a use value.
    /// </summary>
    public override string ToString() => $"{Square} {Asset} {Use}".Trim();
  }
}
