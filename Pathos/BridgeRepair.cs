/*
 * Sets the orientation of every bridge in a region of the map from the squares around it. Each
 * bridge square first looks at its four orthogonal neighbours for other bridge squares. If none
 * are found, it looks for neighbours whose floor ground matches its own. A bridge with no deciding
 * pattern keeps whatever orientation it already had.
 */
namespace Pathos
{
    internal sealed class BridgeRepair
    {
        internal BridgeRepair()
        {
        }

        public void Execute(Map Map, Region Region)
        {
            foreach (var BridgeSquare in Map.GetSquares(Region))
            {
                if (BridgeSquare.Bridge != null)
                {
                    // Null when the square has no floor; IsFloor then matches neighbours that also
                    // have no floor, because null equals null.
                    var FloorGround = BridgeSquare.Floor?.Ground;

                    bool IsBridge(int X, int Y)
                    {
                        return Map.IsValid(X, Y) && Map[X, Y].Bridge != null;
                    }

                    bool IsFloor(int X, int Y)
                    {
                        // Squares outside the map never count as matching floor, so a bridge on
                        // the map edge can only match on its inner sides.
                        return Map.IsValid(X, Y) ? Map[X, Y].Floor?.Ground == FloorGround : false;
                    }

                    var BridgeWest = IsBridge(BridgeSquare.X - 1, BridgeSquare.Y);
                    var BridgeNorth = IsBridge(BridgeSquare.X, BridgeSquare.Y - 1);
                    var BridgeEast = IsBridge(BridgeSquare.X + 1, BridgeSquare.Y);
                    var BridgeSouth = IsBridge(BridgeSquare.X, BridgeSquare.Y + 1);

                    // use the connected bridge segments to determine the orientation.
                    if (BridgeWest || BridgeEast)
                    {
                        BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Horizontal);
                    }
                    else if (BridgeNorth || BridgeSouth)
                    {
                        BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Vertical);
                    }
                    else
                    {
                        var FloorWest = IsFloor(BridgeSquare.X - 1, BridgeSquare.Y);
                        var FloorNorth = IsFloor(BridgeSquare.X, BridgeSquare.Y - 1);
                        var FloorEast = IsFloor(BridgeSquare.X + 1, BridgeSquare.Y);
                        var FloorSouth = IsFloor(BridgeSquare.X, BridgeSquare.Y + 1);

                        // if there are no connected bridge segments, then use the floor boundaries to determine the orientation.
                        if (FloorWest && FloorEast && !FloorNorth && !FloorSouth)
                        {
                            BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Vertical);
                        }
                        else if (!FloorWest && !FloorEast && FloorNorth && FloorSouth)
                        {
                            BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Horizontal);
                        }
                        else if ((FloorWest || FloorEast) && !FloorNorth && !FloorSouth)
                        {
                            BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Vertical);
                        }
                        else if ((FloorNorth || FloorSouth) && !FloorWest && !FloorEast)
                        {
                            BridgeSquare.Bridge.SetOrientation(BridgeOrientation.Horizontal);
                        }
                    }
                }
            }
        }
    }
}
