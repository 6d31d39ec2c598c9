/*
 * Registers the equipment slots, marks which are held and which need a body part, and publishes
 * the slots the engine looks up directly on the register. It then maps item types to the slot each
 * goes in and lays the slots out as four rows of four. Codex.Anatomies must exist first.
 */
namespace Pathos
{
    internal sealed class CodexSlots
    {
        internal CodexSlots(Codex Codex)
        {
            var Register = Codex.Manifest.Slots;
            var A = Codex.Anatomies;
            // Held comes before the params array, so a slot that needs anatomy but is not held has
            // to pass false explicitly. A slot with no anatomy argument gets an empty requirement
            // array.
            Slot Add(string Name, bool Held = false, params Anatomy[] RequiresAnatomyArray)
            {
                var Result = Register.Editor.Add(Codex.Title(Name), Codex.GetGlyph(Name));
                Result.Held = Held;
                Result.RequiresAnatomyArray = RequiresAnatomyArray;
                return Result;
            }

            // Main hand, offhand and both hands are the only held slots, and each needs hands.
            Register.main_hand = main_hand = Add(nameof(main_hand), true, A.hands);
            Register.offhand = offhand = Add(nameof(offhand), true, A.hands);
            Register.both_hands = both_hands = Add(nameof(both_hands), true, A.hands);
            Register.quiver = quiver = Add(nameof(quiver));
            // Only the quiver and the purse autostack.
            quiver.Autostack = true;
            helmet = Add(nameof(helmet));
            eyewear = Add(nameof(eyewear), false, A.eyes);
            earwear = Add(nameof(earwear), false, A.ears);
            amulet = Add(nameof(amulet));
            cloak = Add(nameof(cloak));
            suit = Add(nameof(suit));
            shirt = Add(nameof(shirt));
            // Gloves and both ring slots need hands but are not held.
            Register.gloves = gloves = Add(nameof(gloves), false, A.hands);
            Register.left_ring = left_ring = Add(nameof(left_ring), false, A.hands);
            Register.right_ring = right_ring = Add(nameof(right_ring), false, A.hands);
            boots = Add(nameof(boots), false, A.limbs);
            barding = Add(nameof(barding));
            Register.purse = purse = Add(nameof(purse));
            purse.Autostack = true;
            Register.keys = keys = Add(nameof(keys));

            // Item types not assigned below, such as melee weapons and rings, get no slot from
            // this table.
            var TypeSlotArray = new Inv.EnumArray<ItemType, Slot>();
            TypeSlotArray[ItemType.ThrownWeapon] = quiver;
            TypeSlotArray[ItemType.RangedMissile] = quiver;
            // Shields and lights share the offhand.
            TypeSlotArray[ItemType.Shield] = offhand;
            TypeSlotArray[ItemType.Helmet] = helmet;
            TypeSlotArray[ItemType.Shirt] = shirt;
            TypeSlotArray[ItemType.Suit] = suit;
            TypeSlotArray[ItemType.Cloak] = cloak;
            TypeSlotArray[ItemType.Gloves] = gloves;
            TypeSlotArray[ItemType.Boots] = boots;
            TypeSlotArray[ItemType.Amulet] = amulet;
            TypeSlotArray[ItemType.Eyewear] = eyewear;
            TypeSlotArray[ItemType.Earwear] = earwear;
            TypeSlotArray[ItemType.Barding] = barding;
            TypeSlotArray[ItemType.Light] = offhand;
            TypeSlotArray[ItemType.Coin] = purse;
            // Specific keys, skeleton keys and lockpicks all go to the keys slot.
            TypeSlotArray[ItemType.SpecificKey] = keys;
            TypeSlotArray[ItemType.SkeletonKey] = keys;
            TypeSlotArray[ItemType.Lockpick] = keys;
            Register.ItemTypeSlotArray = TypeSlotArray;

            // The grid holds sixteen of the eighteen slots; both_hands and keys are left out of
            // it.
            Register.VanitySlotRowArray = new[]
            {
                new SlotRow(helmet, eyewear, earwear, amulet),
                new SlotRow(cloak, suit, shirt, barding),
                new SlotRow(main_hand, offhand, gloves, boots),
                new SlotRow(left_ring, right_ring, quiver, purse),
            };
        }

        public readonly Slot main_hand, offhand, both_hands, quiver, helmet, eyewear, earwear, amulet, cloak, suit, shirt, gloves, left_ring, right_ring, boots, barding, purse, keys;
    }
}
