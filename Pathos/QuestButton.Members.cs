/*
 * Exposes the background of the inner Button so it can be set through the quest button directly.
 */
namespace Pathos
{
    internal sealed partial class QuestButton
    {
        public Inv.Background Background => this.Button.Background;
    }
}
