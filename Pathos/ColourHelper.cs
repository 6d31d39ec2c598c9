namespace Pathos
{
    public static class ColourHelper
    {
        public static Inv.Colour Opacity(Inv.Colour Colour, float Opacity) => Colour.Opacity(Opacity);
        /// <summary>
        /// Moves each channel toward black by the fraction Amount.
        /// </summary>
        public static Inv.Colour Darken(Inv.Colour Colour, float Amount)
        {
            byte Channel(byte Value) => (byte)Math.Round(Value * (1F - Math.Clamp(Amount, 0F, 1F)));

            return Inv.Colour.FromArgb(Colour.A, Channel(Colour.R), Channel(Colour.G), Channel(Colour.B));
        }
    }
}
