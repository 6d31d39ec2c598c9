/*
 * Wraps a flat button made by the surface and paints it in the panel colour. It passes content,
 * focus, enabled state, layout properties and the single-tap event straight through to that
 * button, so it keeps no state of its own.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A flat button holding any content, in the panel colour.
    /// </summary>
    internal sealed class CustomButton : Inv.Panel<Inv.Button>
    {
        public CustomButton(Shell Shell, Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();
            Base.Background.In(Theme.PanelColour);
        }

        public Inv.Panel Content
        {
            get => Base.Content;
            set => Base.Content = value;
        }
        public bool IsFocusable
        {
            get => Base.IsFocusable;
            set => Base.IsFocusable = value;
        }
        public bool IsEnabled
        {
            get => Base.IsEnabled;
            set => Base.IsEnabled = value;
        }
        public Inv.Background Background => Base.Background;
        public Inv.Border Border => Base.Border;
        public Inv.Corner Corner => Base.Corner;
        public Inv.Margin Margin => Base.Margin;
        public Inv.Padding Padding => Base.Padding;
        public Inv.Alignment Alignment => Base.Alignment;
        public Inv.Size Size => Base.Size;
        /// <summary>
        /// Handlers are added to and removed from the base button directly, so nothing is stored
        /// here.
        /// </summary>
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }
    }
}
