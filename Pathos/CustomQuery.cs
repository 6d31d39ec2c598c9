/*
 * Stacks a shade button and a frame in one overlay, with the frame added after the shade. Show and
 * Hide change visibility and raise ShowEvent or HideEvent only when the state actually changes,
 * and Cancel is the same as Hide. The IsVisible setter goes through these methods, so setting it
 * also raises the events.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A modal layer over a surface: a shade that cancels the query when tapped, with the content on top.
    /// It starts hidden; the surface hosts it in its overlay.
    /// </summary>
    internal sealed class CustomQuery : Inv.Panel<Inv.Overlay>
    {
        public CustomQuery(Inv.Surface Surface)
        {
            this.Base = Surface.NewOverlay();
            Base.Visibility.Collapse();

            this.Shade = new ShadeButton(Surface);
            Base.AddPanel(Shade);
            // Both a single tap and a context tap on the shade dismiss the query.
            Shade.SingleTapEvent += Cancel;
            Shade.ContextTapEvent += Cancel;

            this.Frame = Surface.NewFrame();
            Base.AddPanel(Frame);
        }

        public Inv.Panel Content
        {
            get => Frame.Content;
            set => Frame.Content = value;
        }
        public Inv.Colour ShadeColour
        {
            get => Base.Background.Colour;
            set => Base.Background.Colour = value;
        }
        /// <summary>
        /// Shading lives in the overlay's background colour: false sets it to null, and any
        /// non-null colour reads as shaded.
        /// </summary>
        public bool IsShaded
        {
            get => ShadeColour != null;
            set => ShadeColour = value ? Theme.ShadeBrush : null;
        }
        public Inv.Visibility Visibility => Base.Visibility;
        public Inv.Size Size => Base.Size;
        public bool IsVisible
        {
            get => Base.Visibility.Get();
            set
            {
                if (value)
                    Show();
                else
                    Hide();
            }
        }
        public event Action ShowEvent;
        public event Action HideEvent;

        public void Show()
        {
            // The guard keeps repeated Show calls from raising ShowEvent more than once.
            if (!IsVisible)
            {
                Base.Visibility.Show();
                ShowEvent?.Invoke();
            }
        }
        public void Hide()
        {
            if (IsVisible)
            {
                Base.Visibility.Collapse();
                HideEvent?.Invoke();
            }
        }
        public void Cancel() => Hide();

        private readonly ShadeButton Shade;
        private readonly Inv.Frame Frame;
    }
}
