/*
 * Builds a shaded overlay that shows scrolling white text, with Contact and Close buttons centred
 * in a footer. Callers set Text and the optional feedback properties, then call Show. The Contact
 * button appears only when FeedbackType is non-null, and a tap on it passes the three feedback
 * values to the shell. While the overlay is shown, Arrange is subscribed to the surface's arrange
 * event so the dock width follows the stage view width. It is unsubscribed again on hide.
 */
namespace Pathos
{
    /// <summary>
    /// Represents a presentation query.
    /// </summary>
    internal sealed class PresentQuery : Inv.Panel<CustomQuery>
    {
        private readonly StagePanel Stage;
        private readonly Inv.Dock Dock;
        private readonly Inv.Label Label;
        private readonly Inv.Stack Stack;
        private readonly Inv.Scroll Scroll;
        private readonly CaptionButton ContactButton;

        public PresentQuery(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Stage = Stage;

            this.Base = new CustomQuery(Surface);
            Base.IsShaded = true;

            // Subscribing on show and unsubscribing on hide means Arrange runs only while the
            // overlay is displayed.
            Base.ShowEvent += () => Surface.ArrangeEvent += Arrange;
            Base.HideEvent += () => Surface.ArrangeEvent -= Arrange;

            var CustomPanel = new CustomPanel(Shell, Surface);
            this.Base.Content = CustomPanel;
            CustomPanel.Alignment.Center();
            CustomPanel.Background.In(Theme.SettingsColour);

            Dock = Surface.NewVerticalDock();
            CustomPanel.Content = Dock;

            Scroll = Surface.NewVerticalScroll();
            Dock.AddClient(Scroll);
            Scroll.Padding.Set(20);

            Label = Surface.NewLabel();
            Scroll.Content = Label;
            Label.Font.Custom(24).In(Inv.Colour.White);

            Stack = Surface.NewHorizontalStack();
            Dock.AddFooter(Stack);
            Stack.Alignment.Center();

            CaptionButton NewCaptionButton(string Text, Inv.Colour Colour)
            {
                // Only the first button added sets the footer stack's vertical margin, so the
                // spacing is applied once however many buttons follow.
                if (Stack.Panels.Count == 0)
                    Stack.Margin.Set(0, 20, 0, 20);

                var CaptionButton = new CaptionButton(Shell, Surface);
                Stack.AddPanel(CaptionButton);

                CaptionButton.Colour = Colour;
                CaptionButton.Text = Text;
                CaptionButton.Padding.Set(10);
                CaptionButton.Alignment.Center();

                return CaptionButton;
            }

            this.ContactButton = NewCaptionButton(Literal.CONTACT, Theme.ContactColour);
            ContactButton.Size.Set(120, 60);
            ContactButton.Margin.Set(0, 0, 10, 0);
            ContactButton.Visibility.Collapse();
            // The feedback properties are read at tap time, so whatever values are set when the
            // button is tapped are the ones sent.
            ContactButton.SingleTapEvent += () => Shell.SendFeedback(FeedbackType, FeedbackName, FeedbackEmail);

            var DismissButton = NewCaptionButton(Literal.CLOSE, Inv.Colour.DimGray);
            DismissButton.Margin.Set(10, 0, 0, 0);
            DismissButton.Size.Set(120, 60);
            DismissButton.IsFocusable = true;
            DismissButton.SingleTapEvent += () => Cancel();
        }

        public string Text
        {
            set => Label.Text = value;
        }
        public string FeedbackName { get; set; }
        public string FeedbackEmail { get; set; }
        public string FeedbackType { get; set; }

        public bool IsVisible => Base.IsVisible;

        public event System.Action ShowEvent
        {
            add => Base.ShowEvent += value;
            remove => Base.ShowEvent -= value;
        }
        public event System.Action HideEvent
        {
            add => Base.HideEvent += value;
            remove => Base.HideEvent -= value;
        }

        public void Show()
        {
            // Contact visibility is recomputed on every Show, so setting FeedbackType to null
            // before a later Show hides the button again.
            ContactButton.Visibility.Set(FeedbackType != null);
            Base.Show();
        }
        public void Cancel()
        {
            Base.Hide();
        }

        internal void Arrange()
        {
            // The dock keeps a 10-unit gap and is capped at 500. A view width of 300 gives 290,
            // and 800 gives 500. Widths of 10 or less leave the size unchanged.
            if (Stage.ViewWidth > 10)
                Dock.Size.SetWidth(System.Math.Min(500, Stage.ViewWidth - 10));
        }
    }
}
