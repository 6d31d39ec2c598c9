/*
 * Shows a full-window picker that lays races out as a square grid of glyphs and hands the chosen
 * race to a callback. Ask stores the list and callback, clears the highlight, then draws and shows
 * the query. Press and move events map the pointer to a cell through FindRace and redraw only when
 * the highlighted race changes; release selects whatever is highlighted. Draw derives the grid
 * from RenderWidth and RenderHeight, which Arrange sets, and FindRace reads the layout fields left
 * by the last Draw.
 */
using System;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    internal sealed class RaceQuery
    {
        public RaceQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Shell = Shell;

            Base = new CustomQuery(Surface);

            RenderPanel = new RenderPanel(Surface);
            Base.Content = RenderPanel;

            RenderPanel.Alignment.BottomCenter();
            // Pressing only highlights; if the pointer leaves the grid before release, the
            // highlight becomes null and the release selects nothing.
            RenderPanel.PressEvent += (Point) =>
            {
                var Hilite = FindRace(Point);

                if (Hilite != HighlightRace)
                {
                    HighlightRace = Hilite;
                    Draw();
                }
            };
            RenderPanel.MoveEvent += (Point) =>
            {
                var Hilite = FindRace(Point);

                if (Hilite != HighlightRace)
                {
                    HighlightRace = Hilite;
                    Draw();
                }
            };
            // Release is the only pointer event that commits a choice.
            RenderPanel.ReleaseEvent += (Point) =>
            {
                if (HighlightRace != null)
                    Select(HighlightRace);
            };
        }

        public Inv.Visibility Visibility => Base.Visibility;

        public void Ask(string Title, Inv.DistinctList<Race> RaceList, Action<Race> SelectAction)
        {
            Shell.Engine.Player.Target.Clear();

            this.RaceList = RaceList;
            this.SelectAction = SelectAction;
            HighlightRace = null;
            RenderPanel.Caption = Title.ToUpper();

            Draw();

            Base.Show();
        }
        public void Cancel()
        {
            Base.Hide();
        }
        public void Select(Race Race)
        {
            // The visibility guard lets the callback fire only while the query is shown, so a
            // later release after hiding does nothing.
            if (Visibility.IsVisible)
            {
                Base.Hide();
                SelectAction?.Invoke(Race);
            }
        }
        /// <summary>
        /// A null query converts to a null panel.
        /// </summary>
        public static implicit operator Inv.Panel(RaceQuery Query)
        {
            return Query?.Base;
        }

        internal void Arrange()
        {
            Base.Size.Set(Shell.Window.Width, Shell.Window.Height);
            var Edge = Math.Min(Shell.Window.Width, Shell.Window.Height);
            // Width is the smaller of 1080 and the shorter window edge, unless the window width
            // minus both edges is larger: a 1920x1080 window with EdgeWidth 100 gives 1720 wide by
            // 1080 high.
            RenderWidth = Math.Max(Math.Min(1080, Edge), Shell.Window.Width - Shell.EdgeWidth * 2);
            RenderHeight = Math.Min(1080, Edge);
            RenderPanel.Size.Set(RenderWidth, RenderHeight);
        }
        private void Draw()
        {
            var CornerSize = Math.Min(RenderWidth, RenderHeight);

            // The sorted copy is rebuilt on every draw, so cell order follows display names, and
            // FindRace indexes this list, not RaceList.
            SelectRaceList = RaceList.OrderBy(R => Translation.GetName(R)).ToDistinctList();

            // Columns are the ceiling of the square root of the count: 10 races give 4, filling
            // three rows of a 4x4 grid; an empty list gives 0.
            GridSize = (int)Math.Ceiling(Math.Sqrt(SelectRaceList.Count));

            // Dividing by GridSize + 1 leaves about one cell of margin; a 1080 corner with 4
            // columns gives 216, capped to 128.
            CellSize = Math.Min(128, CornerSize / (GridSize + 1));

            // Centres the grid in the render area less 48 pixels: (1720 - 48 - 512) / 2 = 580.
            CellX = (RenderWidth - 48 - CellSize * GridSize) / 2;
            CellY = (RenderHeight - 48 - CellSize * GridSize) / 2;

            if (SelectRaceList.Count == 0)
                RenderPanel.Description = "";
            else
                RenderPanel.Description = HighlightRace != null ? Translation.GetName(HighlightRace) : null;

            RenderPanel.Draw(DC =>
            {
                if (SelectRaceList.Count == 0)
                {
                    DC.DrawText(Literal.There_are_no_known_polymorphs, "Narkisim", 30, Inv.Colour.White, new Inv.Point(RenderWidth / 2, RenderHeight / 2), Inv.HorizontalPosition.Center, Inv.VerticalPosition.Center);
                }
                else
                {
                    var I = 0;

                    foreach (var Race in SelectRaceList)
                    {
                        // Cells fill row by row, matching the index FindRace computes.
                        var X = I % GridSize;
                        var Y = I / GridSize;

                        var Rect = new Inv.Rect(CellX + X * CellSize, CellY + Y * CellSize, CellSize, CellSize);

                        if (HighlightRace == Race)
                            DC.DrawRectangle(Theme.HighlightBrush, Theme.HighlightPen, 2, Rect);

                        // The translucent overlay for unique races is drawn over any highlight and
                        // under the glyph.
                        if (Race.IsUnique)
                            DC.DrawRectangle(Inv.Colour.AliceBlue.Opacity(0.75F), null, 0, Rect);

                        Shell.ActionSurface.BoardPanel.DrawGlyph(DC, Race.Glyph, Rect, 1.0F);

                        I++;
                    }
                }
            });
        }
        private Race FindRace(Inv.Point Position)
        {
            var BoardPanel = Shell.ActionSurface.BoardPanel;

            // A zero cell size would divide by zero, and points left of or above the grid must be
            // rejected first because integer division truncates toward zero, so -10 / 128 would
            // land in cell 0.
            if (CellSize <= 0 || Position.X < CellX || Position.Y < CellY)
                return null;

            var X = (Position.X - CellX) / CellSize;
            var Y = (Position.Y - CellY) / CellSize;

            // Without this, a point right of the last column would wrap into the next row's index.
            if (X >= GridSize)
                return null;

            var I = Y * GridSize + X;

            // Rejects empty cells in the last row and points below the grid.
            if (I >= 0 && I < SelectRaceList.Count)
                return SelectRaceList[I];
            else
                return null;
        }

        private readonly CustomQuery Base;
        private readonly Shell Shell;
        private System.Action<Race> SelectAction;
        private RenderPanel RenderPanel;
        private int RenderWidth;
        private int RenderHeight;
        private Race HighlightRace;
        private int CellSize;
        private int GridSize;
        private int CellX;
        private int CellY;
        /// <summary>
        /// Sorted copy of RaceList shared by Draw and FindRace.
        /// </summary>
        private Inv.DistinctList<Race> SelectRaceList;
        private Inv.DistinctList<Race> RaceList;
    }
}
