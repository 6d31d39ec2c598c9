// Stands in for Inv.Render and Inv.RenderContract: drawing is recorded, not rendered; the host raises presses with Press, Move and Release.
namespace Inv
{
    public sealed class Render : Control
    {
        internal Render(Surface Surface)
            : base(Surface)
        {
        }

        public event Action<RenderContract> DrawEvent;
        public event Action<Point> PressEvent;
        public event Action<Point> MoveEvent;
        public event Action<Point> ReleaseEvent;
        // What the last draw recorded.
        public RenderContract Contract { get; private set; } = new RenderContract();

        public void Draw()
        {
            var Result = new RenderContract();
            DrawEvent?.Invoke(Result);
            this.Contract = Result;
        }
        public void Press(Point Point) => PressEvent?.Invoke(Point);
        public void Move(Point Point) => MoveEvent?.Invoke(Point);
        public void Release(Point Point) => ReleaseEvent?.Invoke(Point);

        internal override string Caption => string.Join(" | ", Contract.Texts);
    }

    public sealed class RenderContract
    {
        public List<string> Texts { get; } = new List<string>();
        public int RectangleCount { get; private set; }
        public int ImageCount { get; private set; }

        public void DrawText(string Text, string FontName, int FontSize, Colour Colour, Point Point, HorizontalPosition Horizontal, VerticalPosition Vertical) => Texts.Add(Text);
        public void DrawRectangle(Colour FillColour, Colour StrokeColour, int StrokeThickness, Rect Rect) => RectangleCount++;
        public void DrawImage(Image Image, Rect Rect, float Opacity = 1.0F, Colour Tint = null) => ImageCount++;
    }
}
