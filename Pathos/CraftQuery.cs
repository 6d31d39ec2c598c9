/*
 * Shows a shaded, modal list of items under a title and hands the chosen item to a caller-supplied
 * callback. Ask cancels the player's targeting, stores the callback, fills the palette and shows
 * the query. A selection hides the query before running the callback, and a context event opens
 * item help instead. Arrange caps the panel width to fit the window.
 */
using System;
using Inv.Support;

namespace Pathos
{
    internal sealed class CraftQuery
    {
        public CraftQuery(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Stage = Stage;
            this.Surface = Surface;

            this.Base = new CustomQuery(this.Surface);
            this.Base.ShadeColour = Theme.ShadeBrush;

            this.ItemPanel = new CustomPanel(this.Surface);
            this.Base.Content = ItemPanel;
            this.ItemPanel.Margin.Set(0, 88, 0, 0);
            this.ItemPanel.Alignment.StretchCenter();
        }

        public Inv.Visibility Visibility { get { return Base.Visibility; } }

        public void Ask(string Title, Inv.DistinctList<Item> ItemList, Action<Item> SelectAction)
        {
            this.Stage.Player.Target.Cancel();

            this.SelectAction = SelectAction;

            // The palette and its handlers are created only on the first Ask, so later calls reuse
            // them without attaching duplicate handlers.
            if (this.ItemPalette == null)
            {
                this.ItemPalette = new ItemPalette(this.Surface);
                this.ItemPanel.Content = this.ItemPalette;

                this.ItemPalette.SelectEvent += (Item) => Select(Item);
                this.ItemPalette.ContextEvent += (Item) => Stage.HelpQuery.ShowItem(Item);
            }

            this.ItemPalette.Compose(ItemList);

            this.ItemPanel.Caption = Title.ToUpper();
            this.Base.Show();

        }
        public void Cancel()
        {
            this.Base.Hide();
        }
        public void Select(Item Item)
        {
            // Selecting while hidden does nothing, so the callback runs at most once per Show.
            if (Visibility.Get())
            {
                this.Base.Hide();

                if (this.SelectAction != null)
                    this.SelectAction(Item);
            }
        }

        internal void Arrange()
        {
            // A 320-wide window gives 320, while a 1024-wide window gives 400.
            this.ItemPanel.Size.SetWidth(Math.Min(400, Shell.Window.Width));
        }

        private CustomQuery Base;
        private Shell Shell;
        private StagePanel Stage;
        private Inv.Surface Surface;
        private Action<Item> SelectAction;
        private ItemPalette ItemPalette;
        private CustomPanel ItemPanel;

        public static implicit operator Inv.Panel(CraftQuery Self)
        {
            // A null query converts to a null panel.
            return Self != null ? Self.Base : null;
        }

    }
}
