/*
 * ZooBuilder's constructor only passes the maker on to the Builder base.
 */
using Inv;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class ZooBuilder : Builder
        {
            public ZooBuilder(OpusMaker Maker) : base(Maker)
            {
            }
        }
    }
}
