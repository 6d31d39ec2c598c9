/*
 * Groups the non-empty squares of a region into zones by flood fill. Squares are visited row by
 * row, and each one that is not yet zoned starts a new zone. From there the fill spreads west,
 * north, east and south. It stops at empty squares, at squares already in a zone, at squares
 * outside the zone's limits once it is five wide or tall, and where IsBounded says so.
 */
namespace Pathos
{
    internal sealed class ZoneRepair
    {
        internal ZoneRepair()
        {
        }

        public void Execute(Map Map, Region Region)
        {
            void Scan(Square ScanSquare, Zone CurrentZone)
            {
                // Null squares, squares already in a zone and empty squares are skipped. Checking
                // Zone first also stops the fill from revisiting squares it has just added.
                if (ScanSquare == null || ScanSquare.Zone != null || ScanSquare.IsEmpty())
                    return;

                var Zone = CurrentZone;
                if (Zone == null)
                {
                    // The zone is created on the square's own map, and the recursion then passes
                    // it to every neighbour reached.
                    Zone = ScanSquare.Map.AddZone();
                }
                else
                {
                    // These width and height values are read again on each visit. Example: a zone
                    // 5 wide spanning X 10 to 14 rejects a square at X 15, while a zone 4 wide
                    // does not limit X here.
                    if (Zone.BoundaryWidth >= 5)
                    {
                        if (ScanSquare.X < Zone.BoundaryLeft || ScanSquare.X > Zone.BoundaryRight)
                            return;
                    }
                    if (Zone.BoundaryHeight >= 5)
                    {
                        if (ScanSquare.Y < Zone.BoundaryTop || ScanSquare.Y > Zone.BoundaryBottom)
                            return;
                    }

                    if (Zone.IsBounded(ScanSquare))
                        return;
                }

                // The square joins the zone before its neighbours are scanned, so the Zone check
                // above ends the fill rather than looping back.
                Zone.AddSquare(ScanSquare);

                // Neighbours are not checked against Region, so a zone started inside the region
                // can take in squares outside it.
                Scan(ScanSquare.Adjacent(Direction.West), Zone);
                Scan(ScanSquare.Adjacent(Direction.North), Zone);
                Scan(ScanSquare.Adjacent(Direction.East), Zone);
                Scan(ScanSquare.Adjacent(Direction.South), Zone);
            }

            // Region bounds are inclusive on all four sides.
            for (var Y = Region.Top; Y <= Region.Bottom; Y++)
            {
                for (var X = Region.Left; X <= Region.Right; X++)
                    Scan(Map[X, Y], null);
            }
        }
    }
}
