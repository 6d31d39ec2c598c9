/*
 * Register of Slot entries, with named slot references, a slot per ItemType and an array of vanity
 * slot rows. All of them are public, settable at any time with no final-state check, and null
 * until assigned.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestSlots : ManifestRegister<SlotEditor, Slot>
    {
        private ManifestSlots()
        {
        }
        private ManifestSlots(Manifest Manifest) : base(Manifest)
        {
        }

        public Slot both_hands { get; set; }
        public Slot main_hand { get; set; }
        public Slot offhand { get; set; }
        public Slot quiver { get; set; }
        public Slot gloves { get; set; }
        public Slot keys { get; set; }
        public Slot left_ring { get; set; }
        public Slot right_ring { get; set; }
        public Slot purse { get; set; }
        public Inv.EnumArray<ItemType, Slot> ItemTypeSlotArray { get; set; }
        public SlotRow[] VanitySlotRowArray { get; set; }
    }
}
