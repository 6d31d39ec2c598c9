namespace Pathos
{
    /// <summary>
    /// Redraws each wall in Region to join its neighbours. Walls drawn whole or without joins keep
    /// their segment.
    /// </summary>
    internal sealed class WallRepair
    {
        internal WallRepair()
        {
        }

        public void Execute(Map Map, Region Region)
        {
            foreach (var Square in Map.GetSquares(Region))
            {
                var Wall = Square.Wall;

                if (Wall != null && Wall.Segment != WallSegment.None && Wall.Segment != WallSegment.Whole)
                    Wall.SetSegment(WallSegments.LookupSegment(Map, Wall.Barrier, Square.X, Square.Y));
            }
        }
    }
}
