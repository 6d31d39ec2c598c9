/*
 * Builds a captioned, scrolling panel on a surface: a vertical dock with caption and description
 * labels as headers and a scroll holding a frame as its client. The frame shows one thing at a
 * time: a vertical stack built by Compose, or a horizontal wrap of TileButtons that AddButton
 * fills. RemoveItems puts a fresh empty wrap in the frame, and AddButton makes one on first use.
 * Compose replaces what the frame shows but keeps the Wrap field, so after Compose call
 * RemoveItems before adding buttons, or they go into a wrap that is no longer shown.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A captioned panel holding either a composed list of panels or a wrap of check tiles.
    /// </summary>
    internal sealed class TilePanel : Inv.Panel<Inv.Dock>
    {
        public TilePanel(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Surface = Surface;

            this.Base = Surface.NewVerticalDock();
            Base.Background.In(Theme.PanelColour);

            this.CaptionLabel = Surface.NewLabel();
            Base.AddHeader(CaptionLabel);
            CaptionLabel.Padding.Set(10);
            CaptionLabel.Font.Large().In(Inv.Colour.White);
            this.DescriptionLabel = Surface.NewLabel();
            Base.AddHeader(DescriptionLabel);
            DescriptionLabel.Padding.Set(10, 0, 10, 10);
            DescriptionLabel.Font.Normal().In(Inv.Colour.LightGray);

            var Scroll = Surface.NewVerticalScroll();
            Base.AddClient(Scroll);
            this.Frame = Surface.NewFrame();
            Scroll.Content = Frame;
        }

        /// <summary>
        /// Caption and Description are write-only and set the label text directly.
        /// </summary>
        public string Caption
        {
            set => CaptionLabel.Text = value;
        }
        public string Description
        {
            set => DescriptionLabel.Text = value;
        }
        public bool IsFocusable { get; set; }
        /// <summary>
        /// These expose the dock's own layout settings, so callers style the whole panel through
        /// them.
        /// </summary>
        public Inv.Margin Margin => Base.Margin;
        public Inv.Alignment Alignment => Base.Alignment;
        public Inv.Size Size => Base.Size;
        public Inv.Border Border => Base.Border;

        /// <summary>
        /// Shows the panels one under another, replacing what was shown.
        /// </summary>
        public void Compose(Inv.DistinctList<Inv.Panel> PanelList)
        {
            // A new stack is built on each call, so earlier content is dropped rather than
            // appended to.
            var Stack = Surface.NewVerticalStack();
            foreach (var Panel in PanelList)
                Stack.AddPanel(Panel);
            Frame.Content = Stack;
        }
        public void RemoveItems()
        {
            // The old tiles are discarded by swapping in a new empty wrap, not by clearing the old
            // one.
            this.Wrap = Surface.NewHorizontalWrap();
            Frame.Content = Wrap;
        }
        public TileButton AddButton()
        {
            // Creates the wrap on the first button if RemoveItems has not run yet.
            if (Wrap == null)
                RemoveItems();

            var Result = new TileButton(Surface);
            Wrap.AddPanel(Result);
            return Result;
        }

        private readonly Inv.Surface Surface;
        private readonly Inv.Label CaptionLabel;
        private readonly Inv.Label DescriptionLabel;
        private readonly Inv.Frame Frame;
        /// <summary>
        /// Null until RemoveItems or AddButton runs; Compose does not reset it.
        /// </summary>
        private Inv.Wrap Wrap;

        /// <summary>
        /// A tile: picture and text on a colour, with a check mark while it is checked.
        /// </summary>
        internal sealed class TileButton : Inv.Panel<Inv.Button>
        {
            /// <summary>
            /// Each tile is a focusable flat button with a fixed width of 160. It shows a 32-point
            /// picture on one side, a 24-point check on the other, and the text between them.
            /// </summary>
            internal TileButton(Inv.Surface Surface)
            {
                this.Base = Surface.NewFlatButton();
                Base.IsFocusable = true;
                Base.Margin.Set(2);
                Base.Size.SetWidth(160);

                var Dock = Surface.NewHorizontalDock();
                Base.Content = Dock;
                this.Graphic = Surface.NewGraphic();
                Dock.AddHeader(Graphic);
                Graphic.Size.Set(32);
                this.CheckGraphic = Surface.NewGraphic();
                Dock.AddFooter(CheckGraphic);
                CheckGraphic.Size.Set(24);
                CheckGraphic.Image = Resources.Images.Check96x96;
                // Collapsed at the start, so a new tile reads as unchecked.
                CheckGraphic.Visibility.Collapse();
                this.Label = Surface.NewLabel();
                Dock.AddClient(Label);
                Label.Padding.Set(5);
                Label.Font.Normal().In(Inv.Colour.White);
            }

            public Inv.Colour Colour
            {
                get => Base.Background.Colour;
                set => Base.Background.Colour = value;
            }
            /// <summary>
            /// The checked state lives only in the check graphic's visibility, so reading it always
            /// matches what is on screen.
            /// </summary>
            public bool IsChecked
            {
                get => CheckGraphic.Visibility.Get();
                set => CheckGraphic.Visibility.Set(value);
            }
            /// <summary>
            /// These forward to the button's own events, so handlers attach to the underlying
            /// button.
            /// </summary>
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

            /// <summary>
            /// The picture, the name after an optional quantity, and an optional description as the hint.
            /// </summary>
            public void Set(Inv.Image Image, string Quantity, string Text, string Description)
            {
                Graphic.Image = Image;
                // With a quantity of "3" and text "arrows" the label reads "3 arrows". A null
                // quantity gives the text alone, while an empty quantity still adds a leading
                // space.
                Label.Text = Quantity == null ? Text : Quantity + " " + Text;
                Base.Hint = Description;
            }

            private readonly Inv.Graphic Graphic;
            private readonly Inv.Graphic CheckGraphic;
            private readonly Inv.Label Label;
        }
    }
}
