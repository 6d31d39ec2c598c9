namespace Pathos
{
    /// <summary>
    /// The opening from a section into a neighbouring section; the region straddles their border.
    /// </summary>
    internal sealed class OpusJoin
    {
        public OpusJoin(OpusSection Section, Region Region)
        {
            this.Section = Section;
            this.Region = Region;
        }

        public OpusSection Section { get; }
        public Region Region { get; }
    }
}
