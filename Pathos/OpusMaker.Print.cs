/*
 * Stamps one of several text patterns of lava, obsidian and grass onto the overland map, centred
 * on a clearing's circle. Build draws a pattern and loads it into a character grid. It stamps only
 * if the grid's half width and half height both fit within the clearing's radius. It then walks
 * the grid row by row, turning each symbol into floor, a boulder or a pit trap on the matching map
 * square.
 */
using Inv.Support;
using Pathos;
using System;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed class PrintBuilder : Builder
        {
            /// <summary>
            /// Each Build draws one pattern from here.
            /// </summary>
            private readonly Variance<PrintVariant> PrintVariance;

            public PrintBuilder(OpusMaker Maker) : base(Maker)
            {
                this.PrintVariance = new Variance<PrintVariant>(new PrintVariant[]
                {
                    new PrintVariant(
@"
 XX XX 
XOOXXXX
XOXXXOX
 XXXOX 
  XXX 
   X
"),
new PrintVariant(
@"
 XXXXX 
X  X  X
X OXO X
XXXXXXX
XXX XXX
 XXXXX 
 X X X
"),
new PrintVariant(
@"
    XXX
  XX.X.XX 
 X...X...X  
 X...X...X   
X....X....X 
X...XXX...X 
X..X.X.X..X
 XX..X..XX
 X...X...X
  XX.X.XX
    XXX
")
                });
            }

            public void Build(OpusClearing PrintClearing)
            {
                var OverlandMap = Maker.OverlandMap;

                var PrintVariant = this.PrintVariance.NextVariant();

                var PrintGrid = Generator.LoadSpecialGrid(PrintVariant.Text);

                var PrintCentral = PrintClearing.Circle.Origin;

                // These use integer division. A grid 7 wide and 5 high gives half sizes 3 and 2,
                // so the stamp covers columns from origin minus 3 to origin plus 3, and rows from
                // origin minus 2 to origin plus 2.
                var PrintHalfWidth = PrintGrid.Width / 2;
                var PrintHalfHeight = PrintGrid.Height / 2;
                // A pattern larger than the clearing is skipped entirely rather than clipped, so
                // nothing is placed in that case.
                if (PrintHalfWidth <= PrintClearing.Circle.Radius && PrintHalfHeight <= PrintClearing.Circle.Radius)
                {
                    // GridX and GridY start at the top-left corner so that the grid's middle lands
                    // on the clearing origin. They then advance in step with X and Y.
                    var GridY = PrintCentral.Y - PrintHalfHeight;
                    for (var Y = 0; Y < PrintGrid.Height; Y++)
                    {
                        var GridX = PrintCentral.X - PrintHalfWidth;
                        for (var X = 0; X < PrintGrid.Width; X++)
                        {
                            var PrintSquare = OverlandMap[GridX, GridY];

                            switch (PrintGrid[X, Y])
                            {
                                // A space leaves the map square as it was, which lets a pattern's
                                // outline be irregular.
                                case ' ':
                                    break;

                                case 'O': // Lava.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.lava);
                                    break;

                                case 'X': // Obsidian.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.obsidian_floor);
                                    break;

                                case '.': // Grass.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.grass);
                                    break;

                                case '-': // Wooden floor horizontal.
                                case '|': // Wooden floor vertical.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.wooden_floor);
                                    break;

                                // Boulder symbols lay grass first, so each boulder sits on a
                                // floor.
                                case '0': // Clay boulder.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.grass);
                                    Generator.PlaceBoulder(PrintSquare, Codex.Blocks.clay_boulder, true, false, null, null);
                                    break;

                                case 'B': // Crystal boulder.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.grass);
                                    Generator.PlaceBoulder(PrintSquare, Codex.Blocks.crystal_boulder, true, false, null, null);
                                    break;

                                case 'C': // Stone boulder.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.grass);
                                    Generator.PlaceBoulder(PrintSquare, Codex.Blocks.stone_boulder, true, false, null, null);
                                    break;


                                case 'W': // Wooden bridge.
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.wooden_floor);
                                    break;

                                // Wooden floor carrying a pit trap.
                                case 'H':
                                    Generator.PlaceFloor(PrintSquare, Codex.Grounds.wooden_floor);
                                    Generator.PlaceTrap(PrintSquare, Codex.Devices.pit, false, null);
                                    break;

                                // Any symbol not listed stops generation with an exception naming
                                // the symbol.
                                default:
                                    throw new Exception($"Print symbol not handled: {PrintGrid[X, Y]}");
                            }

                            GridX++;
                        }
                        GridY++;
                    }
                }
            }

            /// <summary>
            /// Holds one pattern's raw text, which Build passes to LoadSpecialGrid.
            /// </summary>
            private sealed class PrintVariant
            {
                public readonly string Text;

                internal PrintVariant(string Text)
                {
                    this.Text = Text;
                }

                public override string ToString() => Text;
            }
        }
    }
}
