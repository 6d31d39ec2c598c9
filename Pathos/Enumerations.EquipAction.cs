/*
 * Names five ways of equipping an item, from wield to purse.
 */
namespace Pathos
{
    public enum EquipAction
    {
        Wield,
        Wear,
        Ready,
        Employ,
        Purse
    }
}
