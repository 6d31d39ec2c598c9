/*
 * Wraps a flat dim-grey button around one large, white, centred label. The label's text, the
 * button's background colour, focus flag, layout properties and taps are passed straight through
 * as properties and an event. No state is kept apart from the inner label.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A flat button showing one line of centred text on a colour.
    /// </summary>
    internal sealed class CaptionButton : Inv.Panel<Inv.Button>
    {
        public CaptionButton(Shell Shell, Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();
            Base.Background.In(Inv.Colour.DimGray);
            Base.Margin.Set(0, 0, 0, 5);

            this.Label = Surface.NewLabel();
            Base.Content = Label;
            Label.Padding.Set(10);
            Label.Justify.Center();
            Label.Font.Large().In(Inv.Colour.White);
        }

        /// <summary>
        /// The text lives only in the label, so reading it returns whatever was last set.
        /// </summary>
        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }
        /// <summary>
        /// Setting Colour replaces the DimGray background given at construction.
        /// </summary>
        public Inv.Colour Colour
        {
            get => Base.Background.Colour;
            set => Base.Background.Colour = value;
        }
        public bool IsFocusable
        {
            get => Base.IsFocusable;
            set => Base.IsFocusable = value;
        }
        public Inv.Size Size => Base.Size;
        public Inv.Margin Margin => Base.Margin;
        public Inv.Padding Padding => Base.Padding;
        public Inv.Alignment Alignment => Base.Alignment;
        public Inv.Visibility Visibility => Base.Visibility;
        /// <summary>
        /// Adding and removing handlers goes straight to the inner button, so a handler fires for
        /// taps anywhere on the button, label included.
        /// </summary>
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }

        private readonly Inv.Label Label;
    }
}
