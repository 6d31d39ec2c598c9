using System;

namespace Pathos
{
    /// <summary>
    /// A small square button: a picture on a colour with a short text under it and a tooltip.
    /// </summary>
    internal sealed class StatusIcon : Inv.Panel<Inv.Button>
    {
        public StatusIcon(Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();

            var Dock = Surface.NewVerticalDock();
            Base.Content = Dock;
            this.Graphic = Surface.NewGraphic();
            Dock.AddClient(Graphic);
            this.Label = Surface.NewLabel();
            Dock.AddFooter(Label);
            Label.Justify.Center();
            Label.LineWrapping = false;
            Label.Font.Custom(10).In(Inv.Colour.White);
        }

        public Inv.Colour Colour
        {
            get => Base.Background.Colour;
            set => Base.Background.Colour = value;
        }
        public Inv.Image Image
        {
            get => Graphic.Image;
            set => Graphic.Image = value;
        }
        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }
        public Inv.Tooltip Tooltip => Base.Tooltip;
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
        /// Sizes the icon to IconSize square with IconGap of padding round the picture.
        /// </summary>
        public void Compose(int IconSize, int IconGap)
        {
            Base.Size.Set(IconSize);
            Graphic.Margin.Set(IconGap);
        }

        private readonly Inv.Graphic Graphic;
        private readonly Inv.Label Label;
    }
}
