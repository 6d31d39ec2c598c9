using System;

namespace Pathos
{
    /// <summary>
    /// One action of an ActionPanel: a captioned button on a colour, hidden while the action is not offered.
    /// </summary>
    internal sealed class ActionButton : Inv.Panel<Inv.Button>
    {
        internal ActionButton(Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();
            Base.IsFocusable = true;
            Base.Margin.Set(2);
            Base.Background.In(Inv.Colour.DimGray);

            this.Label = Surface.NewLabel();
            Base.Content = Label;
            Label.Padding.Set(8);
            Label.Justify.Center();
            Label.Font.Normal().Medium().In(Inv.Colour.White);
        }

        public string Caption
        {
            get => Label.Text;
            set => Label.Text = value;
        }
        public Inv.Colour Colour
        {
            get => Base.Background.Colour;
            set => Base.Background.Colour = value;
        }
        public Inv.Size Size => Base.Size;
        public bool IsVisible
        {
            get => Base.Visibility.Get();
            set => Base.Visibility.Set(value);
        }
        /// <summary>
        /// An action can be taken only while its button is shown and enabled.
        /// </summary>
        public bool IsEnabled => Base.IsEnabled && IsVisible;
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

        public void SingleTap() => Base.SingleTap();

        private readonly Inv.Label Label;
    }
}
