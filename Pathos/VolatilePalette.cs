/*
 * Fills a CustomPalette with one tile per volatile, sorted by translated name, and forwards tile
 * taps as SelectEvent and context taps as ContextEvent. Caption is write-only. Bands and size pass
 * straight through to the palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class VolatilePalette : Inv.Panel<CustomPalette>
    {
        public VolatilePalette(Shell Shell, Inv.Surface Surface)
        {
            this.Base = new CustomPalette(Shell, Surface);
        }

        public string Caption
        {
            set => Base.Caption = value;
        }

        public Inv.Size Size => Base.Size;

        public event Action<Volatile> SelectEvent;
        public event Action<Volatile> ContextEvent;

        public PaletteBand AddBand()
        {
            return Base.AddBand();
        }

        public void Compose(IEnumerable<Volatile> Volatiles)
        {
            // The tiles are built inside the callback handed to Compose and added to AllFilter,
            // keyed by each volatile's Name.
            Base.Compose(() =>
            {
                foreach (var Volatile in Volatiles.OrderBy(I => Translation.GetName(I)))
                {
                    var PaletteTile = Base.AllFilter.AddTile(Volatile.Name);
                    PaletteTile.Image = Theme.GetImage(Volatile.ActiveGlyph);
                    PaletteTile.Text = Translation.GetName(Volatile);
                    PaletteTile.SingleTapEvent += () => SelectEvent?.Invoke(Volatile);
                    PaletteTile.ContextTapEvent += () => ContextEvent?.Invoke(Volatile);
                }
            });
        }
    }
}
