/*
 * Keeps a character's carried stash and a slot-indexed equipment array, and answers queries across
 * both. The array is sparse: it grows only when GetEquipment(Slot) asks for a slot beyond its
 * length. Entries may be null or may hold an Equipment with no asset, so scans check both. Lookups
 * that return an asset search equipped assets before carried ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed partial class Inventory
  {
    internal Inventory()
    {
    }
    internal Inventory(Character Character)
    {
      this.Carried = new Stash(this);
      this.EquipmentArray = Array.Empty<Equipment>();
    }

    public Stash Carried { get; }

    public bool HasOwnedAssets()
    {
      return Carried.Count > 0 || EquipmentArray.Any(E => E?.Asset != null);
    }
    public IEnumerable<Asset> GetOwnedAssets()
    {
      // Union drops an asset that is both equipped and carried, and keeps equipped assets first in
      // the sequence.
      return GetEquippedAssets().Union(GetCarriedAssets());
    }
    public IEnumerable<Asset> GetEquippedAssets()
    {
      foreach (var Equipment in EquipmentArray)
      {
        var Asset = Equipment?.Asset;
        if (Asset != null)
          yield return Asset;
      }
    }
    public IReadOnlyList<Asset> GetCarriedAssets()
    {
      return Carried.GetAssets();
    }
    /// <summary>
    /// Goes one level deep only. Each owned asset is followed by its container's contents and, for
    /// a porter whose character is an animated stash, by that character's carry stash. Items inside
    /// those are not expanded further.
    /// </summary>
    public IEnumerable<Asset> GetPossessedAssets()
    {
      foreach (var Asset in GetOwnedAssets())
      {
        yield return Asset;

        var AssetBagStash = Asset.Container;
        if (AssetBagStash != null)
        {
          foreach (var BagAsset in AssetBagStash.Stash.GetAssets())
            yield return BagAsset;
        }

        if (Asset.IsPorter() && Asset.Character.IsAnimatedStash())
        {
          foreach (var PorterAsset in Asset.Character.GetCarryStash().GetAssets())
            yield return PorterAsset;
        }
      }
    }
    /// <summary>
    /// Lazy iterator: nothing is removed until the caller enumerates, and stopping early leaves the
    /// remaining assets in place.
    /// </summary>
    public IEnumerable<Asset> RemoveAllAssets()
    {
      foreach (var Equipment in GetEquipments())
        yield return Equipment.RemoveAsset();

      foreach (var Asset in Carried.RemoveAll())
        yield return Asset;
    }
    public bool CanStackAsset(Asset Asset) => GetStackAsset(Asset) != null;
    /// <summary>
    /// Returns the owned asset itself, or the first owned asset it can stack with, so a caller can
    /// merge into an existing stack. Null input gives null.
    /// </summary>
    public Asset GetStackAsset(Asset Asset)
    {
      if (Asset != null)
      {
        foreach (var Equipment in EquipmentArray)
        {
          if (Equipment != null && Equipment.Asset != null)
          {
            if (Equipment.Asset == Asset || Equipment.Asset.CanStack(Asset))
              return Equipment.Asset;     
          }
        }

        foreach (var CarryAsset in Carried.GetAssets())
        {
          if (CarryAsset == Asset || CarryAsset.CanStack(Asset))
            return CarryAsset;
        }
      }

      return null;
    }
    public bool HasAsset(Asset Asset)
    {
      foreach (var Equipment in EquipmentArray)
      {
        if (Equipment != null && Equipment.Asset == Asset)
          return true;
      }

      foreach (var CarryAsset in Carried.GetAssets())
      {
        if (CarryAsset == Asset)
          return true;
      }

      return false;
    }

    public bool IsCarried(Asset Asset) => Carried.Contains(Asset);

    public bool IsEquipped(Asset Asset) => GetEquipment(Asset) != null;
    public Equipment GetEquipment(Asset Asset)
    {
      return Asset == null ? null : EquipmentArray.Find(E => E?.Asset == Asset);
    }
    public IEnumerable<Equipment> GetEquipments()
    {
      return EquipmentArray.Where(E => E?.Asset != null);
    }
    /// <summary>
    /// Creates the slot's Equipment on first request. For example, a slot with Index 5 on a
    /// three-entry array resizes the array to six, leaving indexes 3 and 4 null.
    /// </summary>
    public Equipment GetEquipment(Slot Slot)
    {
      if (Slot.Index >= EquipmentArray.Length)
        Array.Resize(ref EquipmentArray, Slot.Index + 1);

      var Result = EquipmentArray[Slot.Index];
      if (Result == null)
      {
        Result = new Equipment(Slot);
        EquipmentArray[Slot.Index] = Result;
      }

      return Result;
    }
    /// <summary>
    /// Read-only counterpart: out-of-range or empty slots give null without growing the array.
    /// </summary>
    public Asset GetEquippedAsset(Slot Slot)
    {
      return Slot.Index >= EquipmentArray.Length ? null : EquipmentArray[Slot.Index]?.Asset;
    }
    public bool HasEquipment(Slot Slot)
    {
      return Slot.Index < EquipmentArray.Length && EquipmentArray[Slot.Index]?.Asset != null;
    }

    internal void Dump()
    {
      foreach (var Equipment in EquipmentArray.Where(E => E?.Asset != null))
        Equipment.RemoveAsset();

      Carried.Dump();
    }

    private Equipment[] EquipmentArray;
  }
}
