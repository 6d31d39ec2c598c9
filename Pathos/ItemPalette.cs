/*
 * Shows a list of items as a vertical scroll, each item a flat button with a 32-pixel glyph and
 * its translated name. The two events pass the tapped item to whoever subscribes; with no
 * subscriber a tap does nothing.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A scrolling list of items, one button each; a tap selects the item and a context tap asks about it.
    /// </summary>
    internal sealed class ItemPalette : Inv.Panel<Inv.Scroll>
    {
        public ItemPalette(Inv.Surface Surface)
        {
            this.Surface = Surface;
            this.Base = Surface.NewVerticalScroll();
        }

        public event Action<Item> SelectEvent;
        public event Action<Item> ContextEvent;

        /// <summary>
        /// A new stack replaces the scroll's content on each call, so calling Compose again
        /// rebuilds the whole list from ItemList in its order.
        /// </summary>
        public void Compose(Inv.DistinctList<Item> ItemList)
        {
            var Stack = Surface.NewVerticalStack();
            Base.Content = Stack;

            foreach (var Item in ItemList)
            {
                var Button = Surface.NewFlatButton();
                Stack.AddPanel(Button);
                Button.IsFocusable = true;
                // A one-pixel bottom margin separates neighbouring buttons.
                Button.Margin.Set(0, 0, 0, 1);
                Button.Background.In(Theme.BackgroundColour);
                // Each lambda captures that loop's own Item, so every button reports the item it
                // shows.
                Button.SingleTapEvent += () => SelectEvent?.Invoke(Item);
                Button.ContextTapEvent += () => ContextEvent?.Invoke(Item);

                var Dock = Surface.NewHorizontalDock();
                Button.Content = Dock;
                var Graphic = Surface.NewGraphic();
                Dock.AddHeader(Graphic);
                Graphic.Size.Set(32);
                Graphic.Margin.Set(5);
                Graphic.Image = Theme.GetImage(Item.Glyph);
                var Label = Surface.NewLabel();
                Dock.AddClient(Label);
                Label.Font.Large().In(Inv.Colour.White);
                Label.Text = Translation.GetName(Item);
            }
        }

        private readonly Inv.Surface Surface;
    }
}
