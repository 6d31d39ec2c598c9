/*
 * Draws the map on a render panel around one viewed square and turns presses into squares. View
 * works out three things: the square size, the region of whole squares that fits the window
 * centred on the square, and the pixel offset that centres that grid. Draw and FindSquare both
 * read this state, so they match the most recent View. Draw paints each square of the region that
 * lies on the map, layer by layer, then writes the map name and square as text. A press on a map
 * square raises SelectEvent.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// The map drawn square by square around the viewed square; a press reports the square under it.
    /// </summary>
    internal sealed class BoardPanel : Inv.Panel<Inv.Render>
    {
        public BoardPanel(Shell Shell, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Surface = Surface;
            this.Base = Surface.NewRender();
            Base.Background.In(Inv.Colour.Black);
            Base.DrawEvent += Draw;
            // Presses that fall off the grid or the map give no square and raise no event.
            Base.PressEvent += (Point) =>
            {
                var Square = FindSquare(Point);
                if (Square != null)
                    SelectEvent?.Invoke(Square);
            };
        }

        public int SquareSize { get; private set; } = 32;
        public int QuarterSquareSize => SquareSize / 4;
        /// <summary>
        /// Where the top left square of ViewRegion is drawn.
        /// </summary>
        public int DrawX { get; private set; }
        public int DrawY { get; private set; }
        public Square ViewSquare { get; private set; }
        public Map ViewMap => ViewSquare?.Map;
        public Region ViewRegion { get; private set; }
        public event Action<Square> SelectEvent;

        /// <summary>
        /// Centres the view on the square, at the profile's zoom, and draws.
        /// </summary>
        public void View(Square Square)
        {
            var Window = Surface.Window;
            // A profile zoom of zero means automatic. In that case DefaultZoom is given the
            // window's smaller side.
            this.SquareSize = Shell.Profile.Zoom == 0 ? Shell.DefaultZoom(Math.Min(Window.Width, Window.Height)) : Shell.Profile.Zoom;
            this.ViewSquare = Square;

            // With a null square only ViewSquare changes. The old region and offsets stay, but
            // Draw and FindSquare stop early because ViewMap is null.
            if (Square != null)
            {
                var Columns = Window.Width / SquareSize;
                var Rows = Window.Height / SquareSize;
                // For example, an 800 by 600 window at size 32 gives 25 columns and 18 rows.
                // Centred on (40,10), the region runs from 28 to 52 across and from 1 to 18 down.
                // Near a map edge the region can reach past the map.
                this.ViewRegion = new Region(Square.X - Columns / 2, Square.Y - Rows / 2, Square.X - Columns / 2 + Columns - 1, Square.Y - Rows / 2 + Rows - 1);
                // Leftover pixels are split evenly around the grid: 600 - 18 * 32 = 24, so DrawY
                // is 12.
                this.DrawX = (Window.Width - Columns * SquareSize) / 2;
                this.DrawY = (Window.Height - Rows * SquareSize) / 2;
            }

            Base.Draw();
        }
        public Glyph PerceiveCharacterGlyph(Character Character) => Character.GetGlyph();
        /// <summary>
        /// A null glyph draws nothing, which lets the layer calls below pass null for features a
        /// square lacks.
        /// </summary>
        public void DrawGlyph(Inv.RenderContract DC, Glyph Glyph, Inv.Rect Rect, float Opacity)
        {
            if (Glyph != null)
                DC.DrawImage(Theme.GetImage(Glyph), Rect, Opacity);
        }

        private void Draw(Inv.RenderContract DC)
        {
            var Map = ViewMap;
            if (Map == null)
                return;

            // Spill glyphs depend on the clock; without an engine the zero clock is used.
            var Clock = Shell.Engine?.Adventure.Clock ?? Pathos.Clock.Zero;
            for (var Y = ViewRegion.Top; Y <= ViewRegion.Bottom; Y++)
            {
                for (var X = ViewRegion.Left; X <= ViewRegion.Right; X++)
                {
                    // Cells of the region beyond the map edge are left as black background.
                    if (!Map.Region.Contains(X, Y))
                        continue;

                    var Square = Map[X, Y];
                    var Rect = new Inv.Rect(DrawX + (X - ViewRegion.Left) * SquareSize, DrawY + (Y - ViewRegion.Top) * SquareSize, SquareSize, SquareSize);

                    // A wall is drawn as a plain grey box rather than a glyph. The floor is drawn
                    // only where there is no wall.
                    if (Square.Wall != null)
                        DC.DrawRectangle(Inv.Colour.DimGray, null, 0, Rect);
                    else if (Square.Floor != null)
                        DrawGlyph(DC, Square.Floor.Ground.Glyph, Rect, 1.0F);

                    // Each later layer paints over the earlier ones, so the character, drawn last,
                    // shows above everything on its square.
                    DrawGlyph(DC, Square.Bridge?.Glyph, Rect, 1.0F);
                    DrawGlyph(DC, Square.Door?.Glyph, Rect, 1.0F);
                    DrawGlyph(DC, Square.Fixture?.Glyph, Rect, 1.0F);
                    DrawGlyph(DC, Square.Passage?.Portal.Glyph, Rect, 1.0F);
                    // Traps are drawn only once revealed.
                    DrawGlyph(DC, Square.Trap != null && Square.Trap.Revealed ? Square.Trap.Device.Glyph : null, Rect, 1.0F);
                    DrawGlyph(DC, Square.Spill?.GetGlyph(Clock), Rect, 1.0F);
                    DrawGlyph(DC, Square.TopAsset()?.Glyph, Rect, 1.0F);
                    DrawGlyph(DC, Square.Boulder?.GetGlyph(), Rect, 1.0F);

                    if (Square.Character != null)
                        DrawGlyph(DC, PerceiveCharacterGlyph(Square.Character), Rect, 1.0F);
                }
            }

            DC.DrawText(Translation.GetName(Map) + " " + ViewSquare, "", 14, Inv.Colour.White, new Inv.Point(DrawX, DrawY), Inv.HorizontalPosition.Left, Inv.VerticalPosition.Top);
        }
        private Square FindSquare(Inv.Point Point)
        {
            var Map = ViewMap;
            // Points left of or above the grid are rejected before dividing. Integer division
            // rounds toward zero, so a point 10 pixels left of DrawX would otherwise land in the
            // first column.
            if (Map == null || Point.X < DrawX || Point.Y < DrawY)
                return null;

            // For example, with DrawY 12 and size 32, a press at y 100 gives (100 - 12) / 32 = 2,
            // the third row of the region.
            var X = ViewRegion.Left + (Point.X - DrawX) / SquareSize;
            var Y = ViewRegion.Top + (Point.Y - DrawY) / SquareSize;

            return Map.Region.Contains(X, Y) ? Map[X, Y] : null;
        }

        private readonly Shell Shell;
        private readonly Inv.Surface Surface;
    }
}
