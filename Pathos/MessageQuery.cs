/*
 * Builds a centred, shaded dialog on the shell's surface: a white label, an edit line collapsed
 * until input is given, and a row of caption buttons. Clear hides it, empties text and input and
 * installs a fresh button row, so it must run before AddLeftButton or AddRightButton, which add to
 * that row and find it unset until then. Arrange caps the panel width to fit the window.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A shaded message box: text, optional edit line, and buttons on the left and right below it.
    /// </summary>
    internal sealed class MessageQuery : Inv.Panel<CustomQuery>
    {
        public MessageQuery(ShellSurface ShellSurface)
        {
            this.ShellSurface = ShellSurface;
            this.Surface = ShellSurface.Surface;

            this.Base = new CustomQuery(Surface);
            Base.IsShaded = true;

            this.Panel = new CustomPanel(ShellSurface.Shell, Surface);
            Base.Content = Panel;
            Panel.Alignment.Center();
            Panel.Background.In(Theme.SettingsColour);

            var Dock = Surface.NewVerticalDock();
            Panel.Content = Dock;
            Dock.Padding.Set(20);

            this.Label = Surface.NewLabel();
            Dock.AddClient(Label);
            Label.Font.Custom(20).In(Inv.Colour.White);

            this.Edit = Surface.NewTextEdit();
            Dock.AddFooter(Edit);
            Edit.Visibility.Collapse();

            this.ButtonFrame = Surface.NewFrame();
            Dock.AddFooter(ButtonFrame);
            ButtonFrame.Margin.Set(0, 20, 0, 0);
        }

        public string Text
        {
            set => Label.Text = value;
        }
        /// <summary>
        /// The edit line shows once Input is set (to its starting text).
        /// </summary>
        public string Input
        {
            get => Edit.Text;
            set
            {
                // A null value empties the text box and collapses it again, so null means no input
                // is asked for.
                Edit.Text = value ?? "";
                Edit.Visibility.Set(value != null);
            }
        }

        public CaptionButton AddLeftButton(string Text, Inv.Colour Colour)
        {
            var Result = NewButton(Text, Colour);
            // Left buttons go into the header of the current button row, right buttons into its
            // footer.
            ButtonDock.AddHeader(Result);
            return Result;
        }
        public CaptionButton AddRightButton(string Text, Inv.Colour Colour)
        {
            var Result = NewButton(Text, Colour);
            ButtonDock.AddFooter(Result);
            return Result;
        }
        public void Show() => Base.Show();
        public void Hide() => Base.Hide();

        internal void Clear()
        {
            Base.Hide();
            Label.Text = null;
            Input = null;
            // A new dock replaces the old one rather than removing buttons one by one, which
            // discards every earlier button at once.
            ButtonFrame.Content = ButtonDock = Surface.NewHorizontalDock();
        }
        internal void Arrange()
        {
            // Width is capped at 600, or at the window width less 20 when that is smaller; a
            // 500-wide window gives a limit of 480.
            Panel.Size.SetMaximumWidth(Math.Min(600, Surface.Window.Width - 20));
        }

        private CaptionButton NewButton(string Text, Inv.Colour Colour)
        {
            // The caller subscribes to the tap.
            var Result = ShellSurface.NewCaptionButton(Text, Colour, null);
            // Five on each side leaves ten between neighbouring buttons.
            Result.Margin.Set(5, 0, 5, 0);
            return Result;
        }

        private readonly ShellSurface ShellSurface;
        private readonly Inv.Surface Surface;
        private readonly CustomPanel Panel;
        private readonly Inv.Label Label;
        private readonly Inv.Edit Edit;
        private readonly Inv.Frame ButtonFrame;
        /// <summary>
        /// Not readonly, because Clear replaces it with a new dock each time.
        /// </summary>
        private Inv.Dock ButtonDock;
    }
}
