/*
 * A map's width comes from its region; maps and zones expose their squares as enumerables.
 */
namespace Pathos
{
    public sealed partial class Map
    {
        public int Width => Region.Width;

        public IEnumerable<Square> AllTileSquares() => GetSquares();
    }

    public sealed partial class Zone
    {
        public IEnumerable<Square> AllSquares() => Squares;
    }
}
