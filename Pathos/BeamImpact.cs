/*
 * Holds one fixed square together with a set of directions that begins empty.
 */
using Inv;

namespace Pathos
{
    internal sealed class BeamImpact
    {      
        public BeamImpact(Square Square)
        {
            this.Square = Square;
            this.DirectionSet = EnumSet<Direction>.Empty;
        }

        public readonly Square Square;
        /// <summary>
        /// Not readonly, unlike Square, so callers can replace the whole set later.
        /// </summary>
        public EnumSet<Direction> DirectionSet;
    }
}
