/*
 * Sets each door in a region to horizontal or vertical by checking which opposite pair of its
 * orthogonal neighbours are doors or walls. West and east are tested first, so a door framed on
 * all four sides becomes horizontal. A door with no complete opposite pair keeps its existing
 * orientation.
 */
namespace Pathos
{
    internal sealed class DoorRepair
    {
        internal DoorRepair()
        {
        }

        public void Execute(Map Map, Region Region)
        {
            // Any door or wall counts as frame here, whatever its barrier. Positions off the map
            // never do.
            bool IsDoorFrame(int X, int Y)
            {
                if (!Map.IsValid(X, Y))
                    return false;

                var Square = Map[X, Y];
                if (Square.Door != null || Square.Wall != null)
                    return true;

                return false;
            }

            foreach (var DoorSquare in Map.GetSquares(Region))
            {
                if (DoorSquare.Door != null)
                {
                    var WestFrame = IsDoorFrame(DoorSquare.X - 1, DoorSquare.Y);
                    var NorthFrame = IsDoorFrame(DoorSquare.X, DoorSquare.Y - 1);
                    var EastFrame = IsDoorFrame(DoorSquare.X + 1, DoorSquare.Y);
                    var SouthFrame = IsDoorFrame(DoorSquare.X, DoorSquare.Y + 1);

                    if (WestFrame && EastFrame)
                        DoorSquare.Door.SetOrientation(DoorOrientation.Horizontal);
                    else if (NorthFrame && SouthFrame)
                        DoorSquare.Door.SetOrientation(DoorOrientation.Vertical);
                }
            }
        }
    }
}
