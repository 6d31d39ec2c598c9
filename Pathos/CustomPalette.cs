/*
 * Lays out a vertical dock with the caption label as the first header, any bands as further
 * headers, and a vertical scroll holding the tile wrap as client. Tiles are flat 64-unit buttons
 * with an image above a small white caption, and each tile's name serves as its hint. Callers add
 * bands with AddBand and rebuild tiles inside Compose through AllFilter.AddTile.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A captioned palette of tiles to pick from: bands of extra controls above, and the tiles, which
    /// Compose rebuilds through AllFilter.
    /// </summary>
    internal sealed class CustomPalette : Inv.Panel<Inv.Dock>
    {
        public CustomPalette(Shell Shell, Inv.Surface Surface)
        {
            this.Surface = Surface;

            this.Base = Surface.NewVerticalDock();
            Base.Background.In(Theme.PanelColour);

            this.CaptionLabel = Surface.NewLabel();
            Base.AddHeader(CaptionLabel);
            CaptionLabel.Padding.Set(10);
            CaptionLabel.Font.Large().In(Inv.Colour.White);

            // The wrap sits in a vertical scroll, so a long tile list can be scrolled.
            var Scroll = Surface.NewVerticalScroll();
            Base.AddClient(Scroll);
            this.AllFilter = new PaletteFilter(Surface);
            Scroll.Content = AllFilter;
        }

        public string Caption
        {
            set => CaptionLabel.Text = value;
        }
        public Inv.Size Size => Base.Size;
        /// <summary>
        /// The tiles shown unfiltered.
        /// </summary>
        public PaletteFilter AllFilter { get; }

        /// <summary>
        /// Each band is one more header, added after the caption and any earlier bands; Compose
        /// leaves bands alone.
        /// </summary>
        public PaletteBand AddBand()
        {
            var Result = new PaletteBand(Surface);
            Base.AddHeader(Result);
            return Result;
        }
        /// <summary>
        /// Clears the tiles, then lets Action add them afresh.
        /// </summary>
        public void Compose(Action Action)
        {
            // Clearing first makes Compose a full rebuild; tiles added through AllFilter outside
            // Compose are appended to whatever is already there.
            AllFilter.RemoveTiles();
            Action();
        }

        private readonly Inv.Surface Surface;
        private readonly Inv.Label CaptionLabel;

        /// <summary>
        /// A horizontal wrap that lays tiles out in the order AddTile is called.
        /// </summary>
        internal sealed class PaletteFilter : Inv.Panel<Inv.Wrap>
        {
            internal PaletteFilter(Inv.Surface Surface)
            {
                this.Surface = Surface;
                this.Base = Surface.NewHorizontalWrap();
            }

            public PaletteTile AddTile(string Name)
            {
                var Result = new PaletteTile(Surface, Name);
                Base.AddPanel(Result);
                return Result;
            }

            internal void RemoveTiles() => Base.RemovePanels();

            private readonly Inv.Surface Surface;
        }

        internal sealed class PaletteTile : Inv.Panel<Inv.Button>
        {
            /// <summary>
            /// Name is stored and also used as the button's hint; the label text and image start
            /// unset and are filled through the write-only Text and Image.
            /// </summary>
            internal PaletteTile(Inv.Surface Surface, string Name)
            {
                this.Name = Name;
                this.Base = Surface.NewFlatButton();
                Base.IsFocusable = true;
                Base.Size.Set(64);
                Base.Margin.Set(1);
                Base.Hint = Name;

                var Dock = Surface.NewVerticalDock();
                Base.Content = Dock;
                this.Graphic = Surface.NewGraphic();
                Dock.AddClient(Graphic);
                this.Label = Surface.NewLabel();
                Dock.AddFooter(Label);
                Label.Justify.Center();
                Label.Font.Custom(10).In(Inv.Colour.White);
            }

            public string Name { get; }
            /// <summary>
            /// Write-only, like Text; the tile keeps no copy of what was set.
            /// </summary>
            public Inv.Image Image
            {
                set => Graphic.Image = value;
            }
            public string Text
            {
                set => Label.Text = value;
            }
            public event Action SingleTapEvent
            {
                add => Base.SingleTapEvent += value;
                remove => Base.SingleTapEvent -= value;
            }
            public event Action ContextTapEvent
            {
                add => Base.ContextTapEvent += value;
                remove => Base.ContextTapEvent -= value;
            }

            private readonly Inv.Graphic Graphic;
            private readonly Inv.Label Label;
        }
    }
}
