namespace Pathos
{
    /// <summary>
    /// A hidden character; a mimic also passes itself off as an item, feature, block or barrier.
    /// </summary>
    public sealed class Concealed
    {
        internal Concealed()
        {
        }
        internal Concealed(Item MimicItem, Feature MimicFeature, Block MimicBlock, Barrier MimicBarrier)
        {
            this.MimicItem = MimicItem;
            this.MimicFeature = MimicFeature;
            this.MimicBlock = MimicBlock;
            this.MimicBarrier = MimicBarrier;
        }

        public Item MimicItem { get; }
        public Feature MimicFeature { get; }
        public Block MimicBlock { get; }
        public Barrier MimicBarrier { get; }

        public bool IsMimic() => MimicItem != null || MimicFeature != null || MimicBlock != null || MimicBarrier != null;

        public override string ToString() => $"{(object)MimicItem ?? (object)MimicFeature ?? (object)MimicBlock ?? (object)MimicBarrier ?? "hidden"}";
    }
}
