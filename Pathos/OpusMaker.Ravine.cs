namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class RavineBuilder : Builder
        {
        }
    }
}
