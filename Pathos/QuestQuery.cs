/*
 * Shows a modal quest picker that rebuilds its buttons each time it opens. QuestQuery wraps a
 * CustomQuery dialog holding a shaded panel, a scroll and a stack. Arrange filters the shell's
 * generations by master mode, groups them by type in key order, and adds one QuestButton per
 * generation, giving each type its own horizontal row on larger screens. Tapping a button whose
 * generation reports IsGenerate stores its handle as the quest setting, saves settings and hides
 * the dialog. Each QuestButton layers a bordered card, a type tag and, for master-mode
 * generations, a marker in one overlay.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class QuestQuery : Inv.Panel<CustomQuery>
    {
        public QuestQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Surface = Surface;

            this.Base = new CustomQuery(Surface);
            this.Base.ShadeColour = Theme.ShadeBrush;

            Panel = new CustomPanel(Shell, Surface);
            Base.Content = Panel;
            Panel.Background.Colour = Theme.SettingsShade;
            Panel.Alignment.CenterStretch();

            Scroll = Surface.NewVerticalScroll();
            Panel.Content = Scroll;

            SingleStack = Surface.NewVerticalStack();
            Scroll.Content = SingleStack;
            SingleStack.Padding.Set(15);
            SingleStack.Alignment.Center();

            // Arrange runs before any ShowEvent subscriber, so the buttons match the window size
            // and master-mode state at the moment the dialog opens.
            Base.ShowEvent += () =>
            {
                this.Arrange();

                ShowEvent?.Invoke();
            };
            this.Base.HideEvent += () =>
            {
                HideEvent?.Invoke();
            };
        }

        public bool IsVisible
        {
            get { return Base.IsVisible; }
            set { Base.IsVisible = value; }
        }
        public event Action ShowEvent;
        public event Action HideEvent;

        public void Show()
        {
            Base.Show();
        }
        public void Hide()
        {
            Base.Hide();
        }

        internal void Arrange()
        {
            // The minimum size is 360 by 360, capped by the window size; a 320-wide window gives a
            // minimum width of 320.
            Panel.Size.SetMinimum(Math.Min(360, Shell.Window.Width), Math.Min(360, Shell.Window.Height));
            // Arrange runs on every show, so the old buttons and their tap handlers must be
            // cleared first or they would pile up.
            SingleStack.RemovePanels();
            var SmallScreen = WindowHelper.IsSmallScreen(Surface.Window);
            // Portrait can only be true on small screens, so larger screens always space buttons
            // to the right rather than below.
            var Portrait = SmallScreen && Surface.Window.Width < Surface.Window.Height;
            // On small screens every button goes straight into SingleStack, whose orientation
            // follows the portrait test; on larger screens this is replaced by a new row per type.
            var ContentStack = SingleStack;
            if (SmallScreen)
            {
                Scroll.SetOrientation(Portrait ? Inv.Orientation.Vertical : Inv.Orientation.Horizontal);
                SingleStack.SetOrientation(Portrait ? Inv.Orientation.Vertical : Inv.Orientation.Horizontal);
            }
            else
            {
                Scroll.SetHorizontal();
                SingleStack.SetVertical();
            }
            // Generations that require master mode are dropped unless the shell is in master mode.
            var Generations = Shell.GetGenerations().Where(G => !G.RequiresMasterMode || Shell.IsMasterMode).ToArray();
            GenerationType? PreviousType = null;
            foreach (var Group in from G in Generations group G by G.Type into TG orderby TG.Key select TG)
            {
                // Grouping gives each type exactly one group, so this holds for every group and
                // each type starts its own row when the screen is not small.
                if (PreviousType != Group.Key)
                {
                    PreviousType = Group.Key;
                    if (!SmallScreen)
                    {
                        ContentStack = Surface.NewHorizontalStack();
                        SingleStack.AddPanel(ContentStack);
                    }
                }
                foreach (var Generation in Group)
                {
                    var GenerationButton = new QuestButton(Shell, Surface, Generation);
                    ContentStack.AddPanel(GenerationButton);
                    // The spacing runs along the stack: 10 below each button in portrait, 10 to
                    // its right otherwise.
                    GenerationButton.Margin.Set(0, 0, Portrait ? 0 : 10, Portrait ? 10 : 0);
                    GenerationButton.SingleTapEvent += () =>
                    {
                        // Tapping a generation whose IsGenerate is false does nothing and leaves
                        // the dialog open.
                        if (Generation.IsGenerate())
                        {
                            Shell.Game.Settings.QuestHandle = Generation.Handle;
                            Shell.SaveSettings();
                            Base.Hide();
                        }
                    };
                    // Name and description are filled here because the constructor sets only
                    // styling and the type tag.
                    GenerationButton.Refresh();
                }
            }
        }

        private readonly Shell Shell;
        private readonly Inv.Surface Surface;
        private readonly CustomPanel Panel;
        private readonly Inv.Scroll Scroll;
        private readonly Inv.Stack SingleStack;
    }

    internal sealed partial class QuestButton : Inv.Panel<Inv.Overlay>
    {
        /// <summary>
        /// The card keeps a 15-unit top and bottom margin inside the overlay, which leaves room for
        /// the type tag aligned top centre and the master-mode tag aligned bottom right.
        /// </summary>
        internal QuestButton(Shell Shell, Inv.Surface Surface, Generation Generation)
        {
            this.Generation = Generation;
            var BackgroundColour = Shell.GetBackgroundColour();
            var GenerationColour = Generation.Colour;
            // Name and type text use the generation colour lightened by half, while the borders
            // use the plain colour.
            var GenerationHighlightColour = GenerationColour.Lighten(0.5F);

            this.Base = Surface.NewOverlay();

            this.Button = new CustomButton(Shell, Surface);
            this.Base.AddPanel(this.Button);
            this.Button.Size.Set(240, 200);
            this.Button.Corner.Set(15);
            this.Button.Margin.Set(0, 15, 0, 15);
            this.Button.Padding.Set(15, 10, 15, 10);
            this.Button.Border.Set(5).In(GenerationColour);
            this.Button.Background.In(BackgroundColour);
            var ButtonDock = Surface.NewVerticalDock();
            this.Button.Content = ButtonDock;

            this.NameLabel = Surface.NewLabel();
            ButtonDock.AddHeader(this.NameLabel);
            this.NameLabel.Justify.Center();
            this.NameLabel.LineWrapping = false;
            this.NameLabel.Font.Custom(20).In(GenerationHighlightColour);

            this.DescriptionLabel = Surface.NewLabel();
            ButtonDock.AddClient(this.DescriptionLabel);
            this.DescriptionLabel.Alignment.TopStretch();
            this.DescriptionLabel.Font.Custom(16).Thin().In(Inv.Colour.LightGray);

            var GenerationTypeLabel = Surface.NewLabel();
            this.Base.AddPanel(GenerationTypeLabel);
            GenerationTypeLabel.Background.In(BackgroundColour);
            GenerationTypeLabel.Alignment.TopCenter();
            GenerationTypeLabel.Corner.Set(5);
            GenerationTypeLabel.Padding.Set(5, 0, 5, 0);
            GenerationTypeLabel.Border.Set(5).In(GenerationColour);
            GenerationTypeLabel.Font.Large().Medium().In(GenerationHighlightColour);
            // The tag shows the translated type name in upper case and is set once, unlike the
            // name and description.
            GenerationTypeLabel.Text = Translation.GetName(Generation.Type).ToUpper();

            if (Generation.RequiresMasterMode)
            {
                var MasterModeLabel = Surface.NewLabel();
                this.Base.AddPanel(MasterModeLabel);
                MasterModeLabel.Background.In(Inv.Colour.DarkRed);
                MasterModeLabel.Alignment.BottomRight();
                MasterModeLabel.Corner.Set(5, 0, 5, 0);
                MasterModeLabel.Margin.Set(0, 0, 0, 15);
                MasterModeLabel.Padding.Set(5);
                MasterModeLabel.Font.Normal().Medium().In(Inv.Colour.White);
                MasterModeLabel.Text = Literal.MASTER_MODE;
            }
        }

        public Inv.Margin Margin
        {
            get { return this.Base.Margin; }
        }
        /// <summary>
        /// Handlers attach directly to the inner CustomButton, so only taps on the card raise this
        /// event.
        /// </summary>
        public event Action SingleTapEvent
        {
            add { this.Button.SingleTapEvent += value; }
            remove { this.Button.SingleTapEvent -= value; }
        }

        public void Refresh()
        {
            this.NameLabel.Text = Generation.Name;
            this.DescriptionLabel.Text = Generation.Description;
        }

        /// <summary>
        /// Kept so that Refresh can reread the name and description.
        /// </summary>
        private readonly Generation Generation;
        private readonly CustomButton Button;
        private readonly Inv.Label NameLabel;
        private readonly Inv.Label DescriptionLabel;
    }
}
