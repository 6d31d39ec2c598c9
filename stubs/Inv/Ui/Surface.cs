// Stands in for Inv.Surface: makes the panels, carries the arrange, compose and keystroke events, and writes what is visible as a text outline.
using System.Text;

namespace Inv
{
    public sealed class Surface
    {
        internal Surface(Window Window)
        {
            this.Window = Window;
        }

        public Window Window { get; }
        public Panel Content { get; set; }
        public event Action ArrangeEvent;
        public event Action ComposeEvent;
        public event Action<Keystroke> KeystrokeEvent;
        // The buttons, renders and edits of the last outline; [n] in the outline is Targets[n - 1].
        public IReadOnlyList<Control> Targets => TargetList.Select(T => T.Control).ToArray();

        public Label NewLabel() => new Label(this);
        public Block NewBlock() => new Block(this);
        public Graphic NewGraphic() => new Graphic(this);
        public Button NewFlatButton() => new Button(this);
        public Edit NewTextEdit() => new Edit(this);
        public Render NewRender() => new Render(this);
        public Dock NewHorizontalDock() => new Dock(this, Orientation.Horizontal);
        public Dock NewVerticalDock() => new Dock(this, Orientation.Vertical);
        public Stack NewHorizontalStack() => new Stack(this, Orientation.Horizontal);
        public Stack NewVerticalStack() => new Stack(this, Orientation.Vertical);
        public Scroll NewHorizontalScroll() => new Scroll(this, Orientation.Horizontal);
        public Scroll NewVerticalScroll() => new Scroll(this, Orientation.Vertical);
        public Wrap NewHorizontalWrap() => new Wrap(this, Orientation.Horizontal);
        public Overlay NewOverlay() => new Overlay(this);
        public Frame NewFrame() => new Frame(this);
        public Board NewBoard() => new Board(this);
        public Table NewTable() => new Table(this);
        public Animation NewAnimation() => new Animation(Window);

        public void Rearrange() => ArrangeEvent?.Invoke();
        public void Compose() => ComposeEvent?.Invoke();
        public void Keystroke(Keystroke Keystroke) => KeystrokeEvent?.Invoke(Keystroke);

        // One line per visible panel that shows text or that a person can act on, indented by depth.
        public string Outline()
        {
            TargetList.Clear();
            var Builder = new StringBuilder();
            Write(Builder, Content, 0);
            return Builder.ToString();
        }
        // The enabled visible button whose caption reads Caption (ignoring case), or null.
        public Button FindButton(string Caption)
        {
            Outline();
            return TargetList.Find(T => T.Control is Button B && B.IsEnabled && string.Equals(T.Caption, Caption, StringComparison.OrdinalIgnoreCase)).Control as Button;
        }

        private void Write(StringBuilder Builder, Panel Panel, int Depth)
        {
            var Control = Panel?.AsControl;
            if (Control == null || !Control.Visibility.IsVisible)
                return;

            var Line = Flatten(Control.Caption);
            if (Control is Button or Render or Edit)
            {
                var Caption = Control is Button Button ? string.Join(" ", Button.Children.Select(Text).Where(T => T != "")) : Line;
                if (Caption == "" && Control is Button HintButton)
                    Caption = HintButton.Hint ?? "";
                TargetList.Add((Control, Caption));
                Line = "[" + TargetList.Count + "] " + (Control is Render ? "render: " : Control is Edit ? "edit: " : "") + Caption + (Control is Button { IsEnabled: false } ? " (disabled)" : "");
            }
            if (Line != "")
            {
                Builder.Append(' ', Depth * 2).AppendLine(Line);
                Depth++;
            }
            if (Control is Render Drawing)
            {
                foreach (var Row in Drawing.Contract.Grid())
                    Builder.Append(' ', Depth * 2).AppendLine(Row);
            }
            if (Control is not Button)
            {
                foreach (var Child in Control.Children)
                    Write(Builder, Child, Depth);
            }
        }
        // The captions of the visible panels within Panel, on one line.
        private static string Text(Panel Panel)
        {
            var Control = Panel?.AsControl;
            if (Control == null || !Control.Visibility.IsVisible)
                return "";

            return string.Join(" ", new[] { Flatten(Control.Caption) }.Concat(Control.Children.Select(Text)).Where(T => T != ""));
        }
        private static string Flatten(string Text) => (Text ?? "").Replace(Environment.NewLine, " ").Replace('\n', ' ').Trim();

        private readonly List<(Control Control, string Caption)> TargetList = new List<(Control Control, string Caption)>();
    }
}
