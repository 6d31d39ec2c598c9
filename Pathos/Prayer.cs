/*
 * Pairs a Standing with its own Apply, which is created fresh for each prayer and never replaced.
 */
namespace Pathos
{
    public sealed class Prayer
    {
        private Prayer()
        {
        }
        internal Prayer(Standing Standing)
        {
            this.Standing = Standing;
            this.Apply = new Apply();
        }

        public Standing Standing { get; }
        public Apply Apply { get; }
    }
}
