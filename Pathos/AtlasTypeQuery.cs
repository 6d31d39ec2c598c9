/*
 * Presents a shaded modal query listing every tileset from the shell's atlas list as picture
 * buttons in a two-column table, with a close button underneath. Showing the query re-arranges
 * sizes, captions and graphic backgrounds before raising its own ShowEvent. Tapping an unselected
 * tileset only moves the highlight; tapping the highlighted one again hides the query. Every hide,
 * whether from the close button or a repeated tap, writes the selected tileset's name into the
 * game settings and saves them before raising HideEvent.
 */
using System;
using System.Linq;

namespace Pathos
{
    internal sealed class AtlasTypeQuery  : Inv.Panel<CustomQuery>
    {
        public AtlasTypeQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Shell = Shell;

            this.Base = new CustomQuery(Surface);
            this.Base.IsShaded = true;

            this.Panel = new CustomPanel(Shell, Surface);
            this.Base.Content = this.Panel;
            this.Panel.Background.Colour = Theme.SettingsColour;
            this.Panel.Alignment.Center();
            this.Panel.Margin.Set(10);

            this.Table = new AtlasTypeTable(Shell, Surface);
            this.Panel.Content = this.Table;
            // A tap on the already selected tileset counts as confirmation, so the query closes
            // itself here.
            this.Table.SelectEvent += () =>
            {
                this.Base.Hide();
            };

            var Dock = Surface.NewHorizontalDock();
            this.Panel.AddFooter(Dock);
            Dock.Padding.Set(10);

            this.CloseButton = new CaptionButton(Shell, Surface);
            Dock.AddFooter(this.CloseButton);
            this.CloseButton.IsFocusable = true;
            this.CloseButton.Size.Set(120, 60);
            this.CloseButton.Colour = Inv.Colour.DimGray;
            this.CloseButton.SingleTapEvent += () =>
            {
                this.Base.Hide();
            };

            // Arrange runs on every show, so captions and sizes track the current window and
            // language rather than the values at construction.
            this.Base.ShowEvent += () =>
            {
                this.Arrange();
                this.ShowEvent?.Invoke();
            };
            // The selection is saved even when the user closes without picking anything new, in
            // which case the setting is rewritten with the tileset loaded at construction.
            this.Base.HideEvent += () =>
            {
                this.Shell.Game.Settings.TileAtlas = this.Table.SelectedAtlasType.Name;
                this.Shell.SaveSettings();

                this.HideEvent?.Invoke();
            };
        }

        public bool IsVisible
        {
            get => this.Base.IsVisible;
            set => this.Base.IsVisible = value;
        }

        public event Action ShowEvent;
        public event Action HideEvent;

        public void Show()
        {
            this.Base.Show();
        }
        public void Hide()
        {
            this.Base.Hide();
        }
        internal void Arrange()
        {
            // The minimum width is capped at 220 but shrinks on narrow windows to leave a 20-pixel
            // margin on each side; a 200-wide window gives a minimum of 160, while any window 260
            // or wider gives 220.
            this.Panel.Size.SetMinimum(Math.Min(220, this.Shell.Window.Width - 40), 180);
            this.Panel.Caption = Literal.SELECT_TILESET;
            this.CloseButton.Text = Literal.CLOSE;

            this.Table.Arrange();
        }

        private readonly Shell Shell;
        private readonly CustomPanel Panel;
        private readonly AtlasTypeTable Table;
        private readonly CaptionButton CloseButton;

        /// <summary>
        /// Builds the grid of tileset buttons and tracks which one is selected; the selection
        /// starts from the saved setting and changes only through taps.
        /// </summary>
        private sealed class AtlasTypeTable : Inv.Panel<Inv.Table>
        {
            public AtlasTypeTable(Shell Shell, Inv.Surface Surface)
            {
                this.Shell = Shell;
                this.Surface = Surface;

                this.Base = Surface.NewTable();

                var PrimaryColumn = this.Base.AddStarColumn(1);
                var SecondaryColumn = this.Base.AddStarColumn(1);

                this.ButtonList = new Inv.DistinctList<AtlasTypeButton>(Shell.AtlasTypeList.Count);

                // A saved name that matches no listed tileset falls back to the shell's default,
                // so SelectedAtlasType is not left null by a missing or renamed setting.
                this.SelectedAtlasType = Shell.AtlasTypeList.Find(T => Shell.Game.Settings.TileAtlas == T.Name) ?? Shell.DefaultAtlasType();

                var CurrentOrdinal = 0;
                Inv.TableRow CurrentRow = null;
                foreach (var AtlasType in Shell.AtlasTypeList)
                {
                    // Tilesets fill the table left to right, opening a new row whenever the column
                    // index wraps to zero; five tilesets give three rows, with the last row
                    // holding only a left cell.
                    var ColumnIndex = CurrentOrdinal % this.Base.Columns.Count;
                    if (ColumnIndex == 0)
                        CurrentRow = this.Base.AddStarRow(1);

                    this.AddAtlasTypeCell(AtlasType, ColumnIndex == 0 ? PrimaryColumn : SecondaryColumn, CurrentRow);

                    CurrentOrdinal++;
                }
            }

            public event Action SelectEvent;

            public AtlasType SelectedAtlasType { get; private set; }

            /// <summary>
            /// Repaints each graphic's background with the shell's current background colour,
            /// called from the query's Arrange on every show.
            /// </summary>
            public void Arrange()
            {
                foreach (var Button in this.ButtonList)
                    Button.GraphicBackground.In(this.Shell.GetBackgroundColour());
            }

            private AtlasTypeButton AddAtlasTypeCell(AtlasType AtlasType, Inv.TableColumn Column, Inv.TableRow Row)
            {
                var Result = new AtlasTypeButton(this.Shell, this.Surface, AtlasType);
                Result.IsSelected = AtlasType == this.SelectedAtlasType;
                Result.IsEnabled = this.Shell.AtlasTypeList.Contains(AtlasType);
                Result.SelectEvent += () =>
                {
                    // The first tap on a button only selects it, clearing the highlight from all
                    // others; a second tap on the same button raises SelectEvent.
                    if (Result.IsSelected)
                        this.SelectEvent?.Invoke();
                    else
                    {
                        foreach (var Button in this.ButtonList)
                            Button.IsSelected = Result == Button;

                        this.SelectedAtlasType = AtlasType;
                    }
                };

                Base.GetCell(Column, Row).Content = Result;
                this.ButtonList.Add(Result);

                return Result;
            }

            private readonly Shell Shell;
            private readonly Inv.Surface Surface;
            private readonly Inv.DistinctList<AtlasTypeButton> ButtonList;
        }

        /// <summary>
        /// One tappable tile showing a tileset's upper-cased name above its preview image.
        /// </summary>
        private sealed class AtlasTypeButton : Inv.Panel<Inv.Button>
        {
            public AtlasTypeButton(Shell Shell, Inv.Surface Surface, AtlasType AtlasType)
            {
                this.AtlasType = AtlasType;

                this.Base = Surface.NewFlatButton();
                Base.IsFocusable = true;

                var Dock = Surface.NewVerticalDock();
                Base.Content = Dock;

                this.Label = Surface.NewLabel();
                Dock.AddHeader(Label);
                this.Label.Justify.Center();
                this.Label.Size.SetHeight(32);
                this.Label.Padding.Set(4, 0, 4, 0);
                this.Label.Font.ExtraLarge().In(Inv.Colour.White);
                this.Label.Text = AtlasType.Name.ToUpperInvariant();
                this.Base.Hint = Label.Text;

                this.Graphic = Surface.NewGraphic();
                Dock.AddClient(Graphic);
                this.Graphic.Margin.Set(4, 0, 4, 4);
                this.Graphic.Size.SetMaximum(768, 768);
                this.Graphic.Image = Shell.GetAtlasTypeImage(this.AtlasType);
            }

            public Inv.Background GraphicBackground => this.Graphic.Background;
            public AtlasType AtlasType { get; }
            /// <summary>
            /// Selection is not stored separately but read back from the background colour, so the
            /// getter stays correct only while DodgerBlue is the selected colour in both places.
            /// </summary>
            public bool IsSelected
            {
                get => this.Base.Background.Colour == Inv.Colour.DodgerBlue;
                set
                {
                    this.Base.Background.In(value ? Inv.Colour.DodgerBlue : Theme.SettingsColour);
                    this.Label.Font.Weight = value ? Inv.FontWeight.Medium : Inv.FontWeight.Regular;
                }
            }
            public bool IsEnabled { get => this.Base.IsEnabled; set => this.Base.IsEnabled = value; }

            /// <summary>
            /// Subscribers attach directly to the underlying button's single tap, so removing a
            /// handler here removes it from the button.
            /// </summary>
            public event Action SelectEvent
            {
                add => this.Base.SingleTapEvent += value;
                remove => this.Base.SingleTapEvent -= value;
            }

            private readonly Inv.Label Label;
            private readonly Inv.Graphic Graphic;
        }
    }
}
