using System.Linq;

namespace Pathos
{
    /// <summary>
    /// One cell of the overland grid: its region, the clearings carved in it, the joins to its
    /// neighbours, its distance in sections from the origin and the difficulty range that follows.
    /// </summary>
    internal sealed class OpusSection
    {
        public OpusSection(Region Region)
        {
            this.Region = Region;
            this.Clearings = new Inv.DistinctList<OpusClearing>();
            this.Joins = new Inv.DistinctList<OpusJoin>();
        }

        public Region Region { get; }
        public Inv.DistinctList<OpusClearing> Clearings { get; }
        public Inv.DistinctList<OpusJoin> Joins { get; }
        public int Distance { get; set; }
        /// <summary>
        /// On the shortest way from the origin section to the finale section.
        /// </summary>
        public bool Critical { get; set; }
        public int MaximumDifficulty => Distance + 1;
        public int MinimumDifficulty => MaximumDifficulty / 6;
        public string OverlandAreaName { get; set; }
        public string UndergroundAreaName { get; set; }
        public OpusClearing LargestClearing => Clearings.LastByOrder(C => C.Circle.Radius);
        public OpusClearing SmallestClearing => Clearings.FirstByOrder(C => C.Circle.Radius);

        public override string ToString() => $"{Region} d{Distance} {OverlandAreaName}";
    }
}
