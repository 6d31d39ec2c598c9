// Stands in for Inv.Colour of the Inv framework: an immutable ARGB colour with the named colours the game uses.
namespace Inv
{
    public sealed class Colour : IEquatable<Colour>
    {
        private Colour(uint Argb)
        {
            this.Argb = Argb;
        }

        public static readonly Colour Transparent = new Colour(0x00FFFFFF);
        public static readonly Colour AliceBlue = new Colour(0xFFF0F8FF);
        public static readonly Colour Black = new Colour(0xFF000000);
        public static readonly Colour BlackSmoke = new Colour(0xFF0A0A0A);
        public static readonly Colour Chocolate = new Colour(0xFFD2691E);
        public static readonly Colour DarkBlue = new Colour(0xFF00008B);
        public static readonly Colour DarkGreen = new Colour(0xFF006400);
        public static readonly Colour DarkRed = new Colour(0xFF8B0000);
        public static readonly Colour DarkSlateBlue = new Colour(0xFF483D8B);
        public static readonly Colour DarkTurquoise = new Colour(0xFF00CED1);
        public static readonly Colour DimGray = new Colour(0xFF696969);
        public static readonly Colour DodgerBlue = new Colour(0xFF1E90FF);
        public static readonly Colour ForestGreen = new Colour(0xFF228B22);
        public static readonly Colour Gold = new Colour(0xFFFFD700);
        public static readonly Colour Green = new Colour(0xFF008000);
        public static readonly Colour HotPink = new Colour(0xFFFF69B4);
        public static readonly Colour LightGray = new Colour(0xFFD3D3D3);
        public static readonly Colour Orange = new Colour(0xFFFFA500);
        public static readonly Colour Purple = new Colour(0xFF800080);
        public static readonly Colour Red = new Colour(0xFFFF0000);
        public static readonly Colour Silver = new Colour(0xFFC0C0C0);
        public static readonly Colour SteelBlue = new Colour(0xFF4682B4);
        public static readonly Colour White = new Colour(0xFFFFFFFF);
        public static readonly Colour Yellow = new Colour(0xFFFFFF00);

        public static Colour FromArgb(uint Argb) => new Colour(Argb);
        public static Colour FromArgb(byte A, byte R, byte G, byte B) => new Colour(((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B);

        public uint Argb { get; }
        public byte A => (byte)(Argb >> 24);
        public byte R => (byte)(Argb >> 16);
        public byte G => (byte)(Argb >> 8);
        public byte B => (byte)Argb;

        // Scales the alpha channel by Opacity (0 = invisible, 1 = unchanged).
        public Colour Opacity(float Opacity) => FromArgb((byte)Math.Round(A * Math.Clamp(Opacity, 0F, 1F)), R, G, B);
        // Moves each channel toward white by Amount (0 = unchanged, 1 = white).
        public Colour Lighten(float Amount)
        {
            byte Mix(byte Channel) => (byte)Math.Round(Channel + (255 - Channel) * Math.Clamp(Amount, 0F, 1F));

            return FromArgb(A, Mix(R), Mix(G), Mix(B));
        }

        public bool Equals(Colour Other) => Other is not null && Other.Argb == Argb;
        public override bool Equals(object Obj) => Equals(Obj as Colour);
        public override int GetHashCode() => Argb.GetHashCode();
        public override string ToString() => "#" + Argb.ToString("X8");

        public static bool operator ==(Colour Left, Colour Right) => Left is null ? Right is null : Left.Equals(Right);
        public static bool operator !=(Colour Left, Colour Right) => !(Left == Right);
    }
}
