namespace Pathos
{
    public sealed partial class Inventory
    {
        /// <summary>
        /// Takes the same equipped and carried assets as the other inventory, in place of its own;
        /// the assets themselves are shared, not copied.
        /// </summary>
        internal void CopyFrom(Inventory Inventory)
        {
            Dump();

            foreach (var Equipment in Inventory.GetEquipments())
                GetEquipment(Equipment.Slot).EquipAsset(Equipment.Asset);

            foreach (var Asset in Inventory.GetCarriedAssets())
                Carried.Add(Asset);
        }
    }
}
