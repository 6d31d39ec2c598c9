// Stands in for Inv.Render and Inv.RenderContract: drawing is recorded, not rendered; the host raises presses with Press and Release.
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
        public void Release(Point Point) => ReleaseEvent?.Invoke(Point);

        internal override string Caption => string.Join(" | ", Contract.Texts);
    }

    public sealed class RenderContract
    {
        public List<string> Texts { get; } = new List<string>();

        public void DrawText(string Text, string FontName, int FontSize, Colour Colour, Point Point, HorizontalPosition Horizontal, VerticalPosition Vertical) => Texts.Add(Text);
        public void DrawRectangle(Colour FillColour, Colour StrokeColour, int StrokeThickness, Rect Rect) => CellDictionary[Rect] = "#";
        public void DrawImage(Image Image, Rect Rect, float Opacity = 1.0F, Colour Tint = null) => CellDictionary[Rect] = Image?.Name ?? "";
        // What was drawn last at each rectangle as a grid of the first rectangle's size, one line per row:
        // '#' a filled rectangle, otherwise a letter per image name; the last line gives the size and origin and names the letters.
        public IEnumerable<string> Grid()
        {
            if (CellDictionary.Count == 0)
                yield break;

            var Unit = CellDictionary.Keys.First();
            var Left = CellDictionary.Keys.Min(R => R.Left);
            var Top = CellDictionary.Keys.Min(R => R.Top);
            var MarkDictionary = new Dictionary<string, char> { { "#", '#' } };
            foreach (var Name in CellDictionary.Values.Where(N => !MarkDictionary.ContainsKey(N)).Distinct().Order())
                MarkDictionary[Name] = (Name + Name.ToUpperInvariant() + "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789").Concat(Enumerable.Range(0xC0, char.MaxValue - 0xC0).Select(C => (char)C)).First(C => char.IsLetterOrDigit(C) && !MarkDictionary.ContainsValue(C));

            var RowLookup = CellDictionary.ToLookup(C => (C.Key.Top - Top) / Unit.Height);
            for (var Index = 0; Index <= RowLookup.Max(G => G.Key); Index++)
            {
                var Row = RowLookup[Index];
                var Line = new char[Row.Select(C => (C.Key.Left - Left) / Unit.Width + 1).DefaultIfEmpty(0).Max()];
                Array.Fill(Line, ' ');
                foreach (var Cell in Row)
                    Line[(Cell.Key.Left - Left) / Unit.Width] = MarkDictionary[Cell.Value];
                yield return new string(Line).TrimEnd();
            }
            yield return Unit.Width + "x" + Unit.Height + " from " + Left + "," + Top + ": " + string.Join(", ", MarkDictionary.Where(M => M.Key != "#").Select(M => M.Value + " " + M.Key));
        }

        private readonly Dictionary<Rect, string> CellDictionary = new Dictionary<Rect, string>();
    }
}
