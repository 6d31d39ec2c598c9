namespace Pathos
{
    /// <summary>
    /// A walled room of a ruin or a town; the region includes its walls.
    /// </summary>
    internal sealed class OpusBuilding
    {
        public OpusBuilding(Region Region)
        {
            this.Region = Region;
        }

        public Region Region { get; }
    }
}
