/*
 * Holds at most one asset in a slot. The equip and remove steps check that the slot is empty
 * before equipping and filled before removing, but only when Inv.Assert is enabled.
 */
namespace Pathos
{
  public sealed class Equipment
  {
    internal Equipment()
    {
    }
    internal Equipment(Slot Slot)
    {
      this.Slot = Slot;
    }

    public Slot Slot { get; }
    public Asset Asset { get; private set; }

    /// <summary>
    /// When asserts are disabled, equipping an occupied slot simply replaces the previous asset.
    /// </summary>
    internal void EquipAsset(Asset EquipAsset)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNull(Asset, nameof(Asset));
        Inv.Assert.CheckNotNull(EquipAsset, nameof(EquipAsset));
      }

      Asset = EquipAsset;
    }
    internal Asset RemoveAsset()
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.CheckNotNull(Asset, nameof(Asset));

      var Result = Asset;
      Asset = null;
      return Result;
    }
    /// <summary>
    /// Unlike the parameterless overload, this one returns nothing. Under asserts it also requires
    /// the given asset to be the one equipped.
    /// </summary>
    internal void RemoveAsset(Asset RemoveAsset)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Asset, nameof(Asset));
        Inv.Assert.CheckNotNull(RemoveAsset, nameof(RemoveAsset));
        Inv.Assert.Check(RemoveAsset == Asset, "Removing asset must match the equipment asset.");
      }

      Asset = null;
    }

    public override string ToString() => $"{Slot}: {Asset}";
  }
}
