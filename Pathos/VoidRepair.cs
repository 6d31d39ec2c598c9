namespace Pathos
{
    /// <summary>
    /// Closes open edges: a void square in Region that touches a floor becomes a solid wall of the
    /// barrier beside it, so no floor opens onto the void.
    /// </summary>
    internal sealed class VoidRepair
    {
        internal VoidRepair()
        {
        }

        public void Execute(Map Map, Region Region)
        {
            foreach (var Square in Map.GetSquares(Region).Where(S => S.IsVoid()).ToArray())
            {
                var Neighbours = Square.GetAdjacentSquares(1).ToArray();

                if (Neighbours.Any(S => S.Floor != null && S.Wall == null))
                {
                    var Barrier = Neighbours.Select(S => S.Wall?.Barrier).FirstOrDefault(B => B != null);
                    if (Barrier != null)
                        Square.SetWall(new Wall(Barrier, WallSegment.Auto, WallStructure.Solid));
                }
            }
        }
    }
}
