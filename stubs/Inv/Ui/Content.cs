// Stands in for the Inv content panels: Label, Block, Graphic, Button and Edit, and for Inv.Image (a blank placeholder).
namespace Inv
{
    public sealed class Label : Control
    {
        internal Label(Surface Surface)
            : base(Surface)
        {
        }

        public string Text { get; set; }
        public Font Font { get; } = new Font();
        public Justify Justify { get; } = new Justify();
        public bool LineWrapping { get; set; } = true;

        internal override string Caption => Text;
    }

    // Text made of runs and line breaks.
    public sealed class Block : Control
    {
        internal Block(Surface Surface)
            : base(Surface)
        {
        }

        public Font Font { get; } = new Font();
        public bool LineWrapping { get; set; }
        public List<BlockSpan> Spans { get; } = new List<BlockSpan>();

        public BlockSpan AddRun(string Text)
        {
            var Result = new BlockSpan(Text);
            Spans.Add(Result);
            return Result;
        }
        public void AddBreak() => Spans.Add(new BlockSpan(Environment.NewLine));
        public void RemoveSpans() => Spans.Clear();

        internal override string Caption => string.Concat(Spans.Select(S => S.Text));
    }

    public sealed class BlockSpan
    {
        internal BlockSpan(string Text)
        {
            this.Text = Text;
        }

        public string Text { get; }
        public Font Font { get; } = new Font();
    }

    public sealed class Graphic : Control
    {
        internal Graphic(Surface Surface)
            : base(Surface)
        {
        }

        public Image Image { get; set; }

        internal override string Caption => Image?.Name;
    }

    // A tap or context tap is what a person causes; the host raises them with SingleTap and ContextTap.
    public sealed class Button : Control
    {
        internal Button(Surface Surface)
            : base(Surface)
        {
        }

        public Panel Content { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsFocusable { get; set; }
        public string Hint { get; set; }
        public Tooltip Tooltip { get; } = new Tooltip();
        public event Action SingleTapEvent;
        public event Action ContextTapEvent;

        public void SingleTap()
        {
            if (IsEnabled)
                SingleTapEvent?.Invoke();
        }
        public void ContextTap()
        {
            if (IsEnabled)
                ContextTapEvent?.Invoke();
        }

        internal override IEnumerable<Panel> Children => [Content];
    }

    // Text typed by a person goes through Text, which raises ChangeEvent.
    public sealed class Edit : Control
    {
        internal Edit(Surface Surface)
            : base(Surface)
        {
            this.Focus = new Focus(this);
        }

        public Font Font { get; } = new Font();
        public Focus Focus { get; }
        public event Action ChangeEvent;
        public string Text
        {
            get => TextField;
            set
            {
                if (TextField != value)
                {
                    TextField = value;
                    ChangeEvent?.Invoke();
                }
            }
        }

        internal override string Caption => Text;

        private string TextField = "";
    }

    public sealed class Focus
    {
        internal Focus(Control Control)
        {
            this.Control = Control;
        }

        public event Action GotEvent;
        public event Action LostEvent;

        public void Set() => Control.Surface.Window.Application.Keyboard.SetFocus(Control);

        internal void Got() => GotEvent?.Invoke();
        internal void Lost() => LostEvent?.Invoke();

        private readonly Control Control;
    }

    // Missing art stays blank; the name (if any) only shows in the outline.
    public sealed class Image
    {
        public Image(string Name = null)
        {
            this.Name = Name;
        }

        public string Name { get; }

        public override string ToString() => Name ?? "";
    }
}
