/*
 * Names the two kinds of quick shortcut: Item and Spell.
 */
namespace Pathos
{
    public enum QuickAction
    {
        Item,
        Spell
    }
}
