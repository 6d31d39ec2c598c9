using System;
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// What the launch, arena and studio surfaces share: the window surface, a client area under the
    /// layers of its queries, the settings panel (Escape toggles it), the tileset chooser and a message box.
    /// </summary>
    internal abstract class ShellSurface
    {
        protected ShellSurface(Shell Shell)
        {
            this.Shell = Shell;
            this.Surface = Shell.Window.NewSurface();

            var Overlay = Surface.NewOverlay();
            Surface.Content = Overlay;
            Overlay.Background.In(Theme.BackgroundColour);

            this.Layers = Surface.NewOverlay();
            Overlay.AddPanel(Layers);

            this.AtlasTypeFrame = Surface.NewFrame();
            Overlay.AddPanel(AtlasTypeFrame);
            this.MessageQuery = new MessageQuery(this);
            Overlay.AddPanel(MessageQuery);
            this.SubjectQuery = new HelpQuery(Shell, Surface);
            Overlay.AddPanel(SubjectQuery);
            this.SettingsQuery = new SettingsQuery(Shell, Surface);
            Overlay.AddPanel(SettingsQuery);

            Surface.ArrangeEvent += () =>
            {
                AtlasTypeQuery?.Arrange();
                MessageQuery.Arrange();
            };
            Surface.KeystrokeEvent += (Stroke) =>
            {
                if (Stroke.Key == Inv.Key.Escape)
                    SettingsQuery.Toggle();
                else
                    Keystroke(Stroke);
            };
        }

        public Shell Shell { get; }
        public Inv.Surface Surface { get; }

        public void Show()
        {
            Shell.Window.Transition(Surface);
        }
        /// <summary>
        /// The chooser is built for each showing, so it starts from the current setting, and dropped when it hides.
        /// </summary>
        public void ChangeTileset()
        {
            this.AtlasTypeQuery = new AtlasTypeQuery(Shell, Surface);
            AtlasTypeQuery.HideEvent += () =>
            {
                AtlasTypeFrame.Content = null;
                this.AtlasTypeQuery = null;
            };
            AtlasTypeFrame.Content = AtlasTypeQuery;
            AtlasTypeQuery.Show();
        }
        /// <summary>
        /// Moves to the next display language and lays the surface out again.
        /// </summary>
        public void ChangeLanguage()
        {
            var List = Language.All.List;
            var Index = List.ToList().FindIndex(L => L.Code == Shell.Game.Settings.Language);

            Translation.Map.Language = List[(Index + 1) % List.Count];
            Shell.Game.Settings.Language = Translation.Map.Language.Code;
            Shell.SaveSettings();
            Surface.Rearrange();
        }
        /// <summary>
        /// The message box is cleared, filled by the caller and shown.
        /// </summary>
        public void AskMessage(Action<MessageQuery> Action)
        {
            MessageQuery.Clear();
            Action(MessageQuery);
            MessageQuery.Show();
        }
        public void ShowMessage(string Title, string Text)
        {
            AskMessage(Q =>
            {
                Q.Text = Title + Environment.NewLine + Text;
                Q.AddRightButton(Literal.CLOSE, Inv.Colour.DimGray).SingleTapEvent += Q.Hide;
            });
        }
        /// <summary>
        /// The guide shows above the message box, which stays open beneath it.
        /// </summary>
        public void ViewSubject(Guide Guide)
        {
            SubjectQuery.Show(Guide);
        }

        public static implicit operator Inv.Surface(ShellSurface ShellSurface) => ShellSurface?.Surface;

        protected virtual void Keystroke(Inv.Keystroke Keystroke)
        {
        }
        protected internal CaptionButton NewCaptionButton(string Text, Inv.Colour Colour, Action Action)
        {
            var Result = new CaptionButton(Shell, Surface);
            Result.Text = Text;
            Result.Colour = Colour;
            Result.IsFocusable = true;
            Result.SingleTapEvent += Action;
            return Result;
        }

        protected readonly Inv.Overlay Layers;
        protected readonly SettingsQuery SettingsQuery;
        private readonly Inv.Frame AtlasTypeFrame;
        private AtlasTypeQuery AtlasTypeQuery;
        private readonly MessageQuery MessageQuery;
        private readonly HelpQuery SubjectQuery;
    }
}
