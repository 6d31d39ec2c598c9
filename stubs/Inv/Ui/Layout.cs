// Stands in for the Inv container panels: Dock, Stack, Wrap, Overlay, Scroll, Frame, Board and Table.
using Inv.Support;

namespace Inv
{
    public sealed class Dock : Control
    {
        internal Dock(Surface Surface, Orientation Orientation)
            : base(Surface)
        {
            this.Orientation = Orientation;
        }

        public Orientation Orientation { get; }

        public void AddHeader(Panel Panel) => HeaderList.Add(Panel);
        public void AddClient(Panel Panel) => ClientList.Add(Panel);
        public void AddFooter(Panel Panel) => FooterList.Add(Panel);

        // Footers stack inwards from the far edge, so the first footer added is the last one shown.
        internal override IEnumerable<Panel> Children => HeaderList.Concat(ClientList).Concat(Enumerable.Reverse(FooterList));

        private readonly List<Panel> HeaderList = new List<Panel>();
        private readonly List<Panel> ClientList = new List<Panel>();
        private readonly List<Panel> FooterList = new List<Panel>();
    }

    public sealed class Stack : Control
    {
        internal Stack(Surface Surface, Orientation Orientation)
            : base(Surface)
        {
            this.Orientation = Orientation;
        }

        public Orientation Orientation { get; private set; }
        public List<Panel> Panels { get; } = new List<Panel>();

        public void SetOrientation(Orientation Orientation) => this.Orientation = Orientation;
        public void SetVertical() => Orientation = Orientation.Vertical;
        public void AddPanel(Panel Panel) => Panels.Add(Panel);
        public void InsertPanel(int Index, Panel Panel) => Panels.Insert(Index, Panel);
        public void RemovePanel(Panel Panel) => Panels.Remove(Panel);
        public void RemovePanels() => Panels.Clear();

        internal override IEnumerable<Panel> Children => Panels;
    }

    public sealed class Wrap : Control
    {
        internal Wrap(Surface Surface, Orientation Orientation)
            : base(Surface)
        {
            this.Orientation = Orientation;
        }

        public Orientation Orientation { get; }

        public void AddPanel(Panel Panel) => PanelList.Add(Panel);
        public void RemovePanel(Panel Panel) => PanelList.Remove(Panel);
        public void RemovePanels() => PanelList.Clear();

        internal override IEnumerable<Panel> Children => PanelList;

        private readonly List<Panel> PanelList = new List<Panel>();
    }

    // Panels laid over each other, the last added on top.
    public sealed class Overlay : Control
    {
        internal Overlay(Surface Surface)
            : base(Surface)
        {
        }

        public void AddPanel(Panel Panel) => PanelList.Add(Panel);

        internal override IEnumerable<Panel> Children => PanelList;

        private readonly List<Panel> PanelList = new List<Panel>();
    }

    public sealed class Scroll : Control
    {
        internal Scroll(Surface Surface, Orientation Orientation)
            : base(Surface)
        {
            this.Orientation = Orientation;
        }

        public Orientation Orientation { get; private set; }
        public Panel Content { get; set; }

        public void SetOrientation(Orientation Orientation) => this.Orientation = Orientation;
        public void SetHorizontal() => Orientation = Orientation.Horizontal;

        internal override IEnumerable<Panel> Children => [Content];
    }

    public sealed class Frame : Control
    {
        internal Frame(Surface Surface)
            : base(Surface)
        {
        }

        public Panel Content { get; set; }

        // The stand-in swaps the content at once; the returned transition only names the animation.
        public Transition Transition(Panel Panel)
        {
            this.Content = Panel;
            return new Transition();
        }

        internal override IEnumerable<Panel> Children => [Content];
    }

    public sealed class Transition
    {
        public void CarouselNext()
        {
        }
        public void CarouselPrevious()
        {
        }
    }

    // Panels pinned at given rectangles.
    public sealed class Board : Control
    {
        internal Board(Surface Surface)
            : base(Surface)
        {
        }

        public void AddPin(Panel Panel, Rect Rect) => PinList.Add((Panel, Rect));
        public void RemovePins() => PinList.Clear();

        internal override IEnumerable<Panel> Children => PinList.Select(P => P.Panel);

        private readonly List<(Panel Panel, Rect Rect)> PinList = new List<(Panel Panel, Rect Rect)>();
    }

    public sealed class Table : Control
    {
        internal Table(Surface Surface)
            : base(Surface)
        {
        }

        public List<TableColumn> Columns { get; } = new List<TableColumn>();

        public TableColumn AddStarColumn(int Star)
        {
            var Result = new TableColumn(Star);
            Columns.Add(Result);
            return Result;
        }
        public TableRow AddStarRow(int Star)
        {
            var Result = new TableRow(Star);
            RowList.Add(Result);
            return Result;
        }
        public TableCell GetCell(TableColumn Column, TableRow Row) => CellDictionary.GetOrAdd((Column, Row), Key => new TableCell());

        internal override IEnumerable<Panel> Children => from R in RowList from C in Columns select CellDictionary.GetValueOrDefault((C, R))?.Content;

        private readonly List<TableRow> RowList = new List<TableRow>();
        private readonly Dictionary<(TableColumn, TableRow), TableCell> CellDictionary = new Dictionary<(TableColumn, TableRow), TableCell>();
    }

    public sealed class TableColumn
    {
        internal TableColumn(int Star)
        {
            this.Star = Star;
        }

        public int Star { get; }
    }

    public sealed class TableRow
    {
        internal TableRow(int Star)
        {
            this.Star = Star;
        }

        public int Star { get; }
    }

    public sealed class TableCell
    {
        public Panel Content { get; set; }
    }
}
