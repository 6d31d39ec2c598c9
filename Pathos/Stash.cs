/*
 * A distinct list of assets that merges incoming stackable assets instead of adding them. Add,
 * when the stash belongs to an inventory, first tries the assets in equipped autostack slots, then
 * a matching asset already in the list, and only then appends. Weight and text are worked out from
 * the current contents.
 */
using Inv;
using Inv.Support;

namespace Pathos
{
  public sealed class Stash
  {
    internal Stash()
    {
    }
    internal Stash(Inventory Inventory)
    {
      this.Inventory = Inventory;
      this.AssetList = new DistinctList<Asset>();
    }

    public int Count => this.AssetList.Count;

    public IReadOnlyList<Asset> GetAssets()
    {
      // this always has to return an IReadOnlyList so that modifications are not allowed.
      return AssetList;
    }
    public void Remove(Asset Asset)
    {
      if (Asset == null)
        return;

      // A missing asset is ignored silently unless assertions are enabled.
      if (!AssetList.Remove(Asset) && Assert.IsEnabled)
        Assert.Fail("The asset is not found in this stash.");
    }
    public void Add(Asset Asset)
    {
      if (Asset == null)
        return;

      if (this.Inventory != null)
      {
        // only auto-stack with equipments that have autostacking enabled.
        foreach (var StackEquipment in this.Inventory.GetEquipments().Where(E => E.Slot.Autostack))
        {
          // The incoming asset is merged into the equipped asset and never enters this list.
          var StackAsset = StackEquipment.Asset;
          if (StackAsset.CanStack(Asset))
          {
            StackAsset.Merge(Asset);
            return;
          }
        }
      }

      // A duplicate is reported, not merged, so the same asset cannot count twice.
      if (AssetList.Contains(Asset))
      {
        if (Assert.IsEnabled)
          Assert.Fail("The asset is already found in this stash.");
      }
      else
      {
        // Assets with a container, charges, a character, or of corpse type are always kept as
        // separate entries and never merged.
        if (Asset.Container == null && Asset.Charges == null && Asset.Character == null && Asset.Item.Type != ItemType.Corpse)
        {
          var StackAsset = AssetList.Find(A => A.CanStack(Asset));
          if (StackAsset != null)
            StackAsset.Merge(Asset);
          else
            AssetList.Add(Asset);
        }
        else
        {
          AssetList.Add(Asset);
        }
      }
    }
    public bool Contains(Asset Asset)
    {
      return AssetList.Contains(Asset);
    }
    public IEnumerable<Asset> RemoveAll()
    {
      // The copy is taken before Clear, so the returned array still holds every removed asset.
      var Result = GetAssets().ToArray();

      AssetList.Clear();
      
      return Result;
    }
    public Weight TotalWeight()
    {
      var Result = Weight.Zero;

      foreach (var Asset in GetAssets())
        Result += Asset.TotalWeight();

      return Result;
    }
    public override string ToString()
    {
      return AssetList.Select(A => A.ToString()).AsSeparatedText(", ");
    }

    internal void Dump()
    {
      this.AssetList.Clear();
    }

    private readonly Inventory Inventory;
    private readonly DistinctList<Asset> AssetList;
  }
}
