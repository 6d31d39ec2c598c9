namespace Pathos
{    
    /// <summary>
    /// Values from Shield to Boots are armour, and Corpse marks dead bodies.
    /// </summary>
    public enum ItemType
    {
        MeleeWeapon, // melee weapon.
        ReachWeapon, // melee weapon with reach.
        ThrownWeapon,
        RangedWeapon,
        RangedMissile,
        Shield, // armour
        Helmet, // armour
        Shirt, // armour
        Suit, // armour
        Cloak, // armour
        Gloves, // armour
        Boots, // armour
        Amulet,
        Ring,
        Eyewear,
        Earwear,
        Barding,
        Potion,
        Letter,
        Scroll,
        Wand,
        Food,
        Book,
        Corpse, // dead body.
        Gem,
        Rock, // rock.
        Coin, // money
        Device, // device
        Light, // light
        Instrument, // instrument
        Tool,
        Bag,
        Chest,
        SpecificKey,
        SkeletonKey,
        Lockpick,
        Egg,
        Tin,
    }
}
