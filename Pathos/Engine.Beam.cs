/*
 * Value-type pair of a square and a direction, one step of a beam.
 */
using Inv.Support;

namespace Pathos
{
    internal struct BeamSegment
    {
        public Square Square;
        public Direction Direction;
    }
}
