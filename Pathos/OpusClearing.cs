namespace Pathos
{
    /// <summary>
    /// A round open space carved in a section of the overland map.
    /// </summary>
    internal sealed class OpusClearing
    {
        public OpusClearing(OpusSection Section, Inv.Circle Circle)
        {
            this.Section = Section;
            this.Circle = Circle;
        }

        public OpusSection Section { get; }
        public Inv.Circle Circle { get; }
    }
}
