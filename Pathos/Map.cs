/*
 * Models a map as a grid of squares plus zones, areas, a character set and an optional trigger.
 * Zones own squares and track a bounding box; areas group zones. Each square holds a back
 * reference to its zone, and each zone holds one to its area, and the private Include/Exclude
 * methods keep both sides in step. Every resize or rotate replaces the grid through SetSize, which
 * creates fresh squares for every cell; the squares being kept are then written back over them and
 * told their new coordinates with SetPosition. Character lookups use a set, plus a cached array
 * that is dropped whenever the set actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    public sealed partial class Map
    {
        /// <summary>
        /// Builds the empty collections first through the parameterless constructor, then allocates
        /// and fills the grid, so SetSize always runs with the lists already in place.
        /// </summary>
        internal Map(string Name, int Width, int Height)
            : this()
        {
            this.Name = Name;

            SetSize(Width, Height);
        }
        internal Map()
        {
            ZoneList = new DistinctList<Zone>();
            AreaList = new DistinctList<Area>();
            CharacterSet = new HashSet<Character>();
            // The array is built lazily on first request; null marks that no snapshot exists yet.
            CharacterArray = null;
        }

        public string Name { get; private set; }
        public Level Level { get; private set; }
        public Region Region { get; private set; }
        public bool Important { get; private set; }
        public bool Terminal { get; private set; }
        public int Difficulty { get; private set; }
        public bool Sealed { get; private set; }
        public Atmosphere Atmosphere { get; private set; }
        public Trigger Trigger { get; private set; }
        public IReadOnlyList<Zone> Zones => ZoneList;
        public IReadOnlyList<Area> Areas => AreaList;
        /// <summary>
        /// Integer division picks the lower-right of the two middle cells on even sizes, e.g. a 10
        /// x 8 map gives square (5, 4).
        /// </summary>
        public Square Midpoint => this[Region.Width / 2, Region.Height / 2];

        public Square this[int X, int Y] => SquareGrid[X, Y];
        public Square this[Point Point] => SquareGrid[Point.X, Point.Y];

        public bool IsValid(int X, int Y)
        {
            return SquareGrid.IsValid(X, Y);
        }

        public IEnumerable<Square> GetSquares()
        {
            return SquareGrid;
        }
        /// <summary>
        /// Clamps the requested region to the map on all four sides before walking it, so a region
        /// that hangs off the edge yields only the squares that exist. Right and Bottom are
        /// inclusive, and the walk is column by column, with Y varying fastest.
        /// </summary>
        public IEnumerable<Square> GetSquares(Region Region)
        {
            var XFrom = Region.Left;
            if (XFrom < this.Region.Left)
                XFrom = this.Region.Left;

            var YFrom = Region.Top;
            if (YFrom < this.Region.Top)
                YFrom = this.Region.Top;

            var XTo = Region.Right;
            if (XTo > this.Region.Right)
                XTo = this.Region.Right;

            var YTo = Region.Bottom;
            if (YTo > this.Region.Bottom)
                YTo = this.Region.Bottom;

            for (int X = XFrom; X <= XTo; X++)
            {
                for (int Y = YFrom; Y <= YTo; Y++)
                {
                    yield return SquareGrid[X, Y];
                }
            }
        }
        /// <summary>
        /// Yields the ring just outside a circle: squares that are not in its fill but touch at
        /// least one filled square. The search box is the circle's region grown by one on each
        /// side, and GetSquares clamps it to the map.
        /// </summary>
        public IEnumerable<Square> GetCircleOuterSquares(Circle Circle)
        {
            // The inner squares go into a hash set so each neighbour test is a lookup rather than
            // a rescan of the fill.
            var CircleFillSet = GetCircleInnerSquares(Circle).ToHashSetX();

            foreach (var Square in GetSquares(new Region(Circle).Expand(1)))
            {
                if (!CircleFillSet.Contains(Square) && Square.GetAdjacentSquares(1).Any(S => CircleFillSet.Contains(S)))
                    yield return Square;
            }
        }
        /// <summary>
        /// Points of the circle that fall off the map are skipped rather than failing the indexer.
        /// </summary>
        public IEnumerable<Square> GetCircleInnerSquares(Circle Circle)
        {
            foreach (var Point in Circle.GetAreaPoints())
            {
                if (IsValid(Point.X, Point.Y))
                    yield return this[Point.X, Point.Y];
            }
        }
        /// <summary>
        /// Same ring test as for circles, with the search box built from the triangle's minimum and
        /// maximum points pushed out by one.
        /// </summary>
        public IEnumerable<Square> GetTriangleOuterSquares(Triangle Triangle)
        {
            var TriangleFillSet = GetTriangleInnerSquares(Triangle).ToHashSetX();

            foreach (var Square in GetSquares(new Region(Triangle.MinimumBound().Translate(-1, -1), Triangle.MaximumBound().Translate(1, 1))))
            {
                if (!TriangleFillSet.Contains(Square) && Square.GetAdjacentSquares(1).Any(S => TriangleFillSet.Contains(S)))
                    yield return Square;
            }
        }
        public IEnumerable<Square> GetTriangleInnerSquares(Triangle Triangle)
        {
            foreach (var Point in Triangle.GetAreaPoints())
            {
                if (IsValid(Point.X, Point.Y))
                    yield return this[Point.X, Point.Y];
            }
        }
        /// <summary>
        /// Yields each distinct corner once, so degenerate regions give fewer squares: a single
        /// square gives one, and a one-wide or one-high strip gives two. The region is not clamped
        /// to the map.
        /// </summary>
        public IEnumerable<Square> GetCornerSquares(Region Region)
        {
            var IsHorizontal = Region.Left < Region.Right;
            var IsVertical = Region.Top < Region.Bottom;

            yield return this[Region.Left, Region.Top];

            if (IsHorizontal)
                yield return this[Region.Right, Region.Top];
            
            if (IsVertical)
                yield return this[Region.Left, Region.Bottom];

            if (IsHorizontal && IsVertical)
                yield return this[Region.Right, Region.Bottom];
        }
        /// <summary>
        /// Yields every square on the region's edge exactly once: the corners first, then the top
        /// and bottom edges without their corners, then the left and right edges without theirs.
        /// The IsHorizontal and IsVertical checks stop a one-wide or one-high region from yielding
        /// the same row or column twice.
        /// </summary>
        public IEnumerable<Square> GetFrameSquares(Region Region)
        {
            var IsHorizontal = Region.Left < Region.Right;
            var IsVertical = Region.Top < Region.Bottom;

            yield return this[Region.Left, Region.Top];

            if (IsHorizontal)
                yield return this[Region.Right, Region.Top];

            if (IsVertical)
                yield return this[Region.Left, Region.Bottom];

            if (IsHorizontal && IsVertical)
                yield return this[Region.Right, Region.Bottom];

            for (int X = Region.Left + 1; X <= Region.Right - 1; X++)
            {
                yield return this[X, Region.Top];

                if (IsVertical)
                    yield return this[X, Region.Bottom];
            }

            for (int Y = Region.Top + 1; Y <= Region.Bottom - 1; Y++)
            {
                yield return this[Region.Left, Y];

                if (IsHorizontal)
                    yield return this[Region.Right, Y];
            }
        }
        /// <summary>
        /// Yields only the squares strictly between the two ends of a Bresenham line, never
        /// FromSquare or ToSquare themselves. For example, (0,0) to (3,1) gives Numerator 1, then
        /// steps to (1,0) unyielded, yields (1,0) and steps diagonally to (2,1) as Numerator
        /// reaches 3, then yields (2,1) and stops. Equal or adjacent squares yield nothing.
        /// </summary>
        public IEnumerable<Square> GetBresenhamSquares(Square FromSquare, Square ToSquare)
        {
            // Both squares must share this map, because the walk indexes this grid with
            // coordinates taken from them.
            Assert.Check(FromSquare.Map == this, "FromSquare must belong to this map.");
            Assert.Check(ToSquare.Map == this, "ToSquare must belong to this map.");

            // Breseham's algorithm
            int FromX = FromSquare.X;
            int FromY = FromSquare.Y;
            int ToX = ToSquare.X;
            int ToY = ToSquare.Y;

            int Width = ToX - FromX;
            int Height = ToY - FromY;

            // dx1 and dy1 are the diagonal step; dx2 and dy2 are the straight step along the
            // longer axis, which is X unless the branch below swaps the axes.
            int dx1 = 0, dy1 = 0, dx2 = 0, dy2 = 0;

            if (Width < 0)
                dx1 = -1;
            else if (Width > 0)
                dx1 = 1;
            if (Height < 0)
                dy1 = -1;
            else if (Height > 0)
                dy1 = 1;

            if (Width < 0)
                dx2 = -1;
            else if (Width > 0)
                dx2 = 1;

            var longest = Math.Abs(Width);
            var shortest = Math.Abs(Height);

            // When Y is the longer axis, or the two are equal, the straight step becomes vertical.
            // On an exact diagonal, Numerator reaches longest on every step, so every step is
            // diagonal.
            if (longest <= shortest)
            {
                longest = Math.Abs(Height);
                shortest = Math.Abs(Width);

                if (Height < 0)
                    dy2 = -1;
                else if (Height > 0)
                    dy2 = 1;

                dx2 = 0;
            }

            // Starting the error term at half of longest centres the diagonal steps along the run
            // instead of bunching them at one end.
            int Numerator = longest >> 1;
            for (int i = 0; i < longest; i++)
            {
                // The first point visited is FromSquare itself, so it is skipped. Because the loop
                // stops after longest moves, the final position, ToSquare, is never yielded.
                if (i > 0)
                    yield return this[FromX, FromY];

                Numerator += shortest;
                if (Numerator >= longest)
                {
                    Numerator -= longest;
                    FromX += dx1;
                    FromY += dy1;
                }
                else
                {
                    FromX += dx2;
                    FromY += dy2;
                }
            }
        }

        /// <summary>
        /// Lazily walks every square and yields the floor assets, each with the direct contents of
        /// its container; the occupant's carried assets; the assets of a character held by a
        /// boulder; and the contents of a fixture's container. Container contents are expanded one
        /// level deep only, because EnumerateAsset does not recurse.
        /// </summary>
        public IEnumerable<Asset> WalkAssets()
        {
            foreach (var Square in GetSquares())
            {
                foreach (var Asset in EnumerateAssets(Square.GetAssets()))
                    yield return Asset;

                foreach (var Asset in EnumerateCharacterAssets(Square.Character))
                    yield return Asset;

                var SquareBoulder = Square.Boulder;
                if (SquareBoulder != null && SquareBoulder.IsPrisoner())
                {
                    foreach (var Asset in EnumerateCharacterAssets(SquareBoulder.Prisoner))
                        yield return Asset;
                }

                var SquareFixture = Square.Fixture;
                if (SquareFixture != null && SquareFixture.Container != null)
                {
                    foreach (var Asset in EnumerateAssets(SquareFixture.Container.Stash.GetAssets()))
                        yield return Asset;
                }
            }
        }

        /// <summary>
        /// Each zone first detaches its squares so that no square keeps pointing at a zone the map
        /// has dropped.
        /// </summary>
        public void RemoveZones()
        {
            if (ZoneList.Count > 0)
            {
                foreach (var Zone in ZoneList)
                    Zone.RemoveSquares();

                ZoneList.Clear();
            }
        }
        public Zone AddZone()
        {
            var Result = new Zone(this);

            ZoneList.Add(Result);

            return Result;
        }
        /// <summary>
        /// The zone must belong to this map; its squares are released before it leaves the list.
        /// </summary>
        public void RemoveZone(Zone Zone)
        {
            Assert.Check(ZoneList.Contains(Zone), "Zone must belong to this map.");

            Zone.RemoveSquares();

            ZoneList.Remove(Zone);
        }

        /// <summary>
        /// Each area clears its zones' area links before the list is emptied, so the zones stay on
        /// the map but no longer point at a removed area.
        /// </summary>
        public void RemoveAreas()
        {
            if (AreaList.Count > 0)
            {
                foreach (var Area in AreaList)
                    Area.RemoveZones();

                AreaList.Clear();
            }
        }
        public Area AddArea(string Name)
        {
            var Result = new Area(this, Name);

            AreaList.Add(Result);

            return Result;
        }
        public void RemoveArea(Area Area)
        {
            Assert.Check(AreaList.Contains(Area), "Area must belong to this map.");

            Area.RemoveZones();

            AreaList.Remove(Area);
        }

        /// <summary>
        /// Grows the map by IncWidth on the left and right and by IncHeight on the top and bottom,
        /// keeping the existing squares centred. For example, 10 x 8 with Expand(2, 1) becomes 14 x
        /// 10, and old (0,0) moves to (2,1). The new border holds the fresh squares created by
        /// SetSize.
        /// </summary>
        public void Expand(int IncWidth, int IncHeight)
        {
            // The old grid has to be held here because SetSize replaces SquareGrid.
            var OldGrid = SquareGrid;

            SetSize(OldGrid.Width + IncWidth * 2, OldGrid.Height + IncHeight * 2);

            for (int X = 0; X < OldGrid.Width; X++)
            {
                for (int Y = 0; Y < OldGrid.Height; Y++)
                {
                    var CurrentSquare = OldGrid[X, Y];

                    var NewX = X + IncWidth;
                    var NewY = Y + IncHeight;

                    SquareGrid[NewX, NewY] = CurrentSquare;

                    CurrentSquare.SetPosition(NewX, NewY);
                }
            }
        }
        /// <summary>
        /// The inverse of Expand: trims IncWidth columns from each side and IncHeight rows from top
        /// and bottom, e.g. 14 x 10 with Reduce(2, 1) becomes 10 x 8. Squares outside the kept
        /// rectangle are dropped along with the old grid.
        /// </summary>
        public void Reduce(int IncWidth, int IncHeight)
        {
            var OldGrid = SquareGrid; // temporary reference to old map.

            // replace the map size with the cropped size.
            SetSize(OldGrid.Width - (IncWidth * 2), OldGrid.Height - (IncHeight * 2));

            // Only the kept middle of the old grid is walked, and each square is shifted back by
            // the trimmed margin.
            for (int X = IncWidth; X < OldGrid.Width - IncWidth; X++)
            {
                for (int Y = IncHeight; Y < OldGrid.Height - IncHeight; Y++)
                {
                    var CurrentSquare = OldGrid[X, Y];

                    var NewX = X - IncWidth;
                    var NewY = Y - IncHeight;

                    SquareGrid[NewX, NewY] = CurrentSquare;

                    CurrentSquare.SetPosition(NewX, NewY);
                }
            }
        }
        /// <summary>
        /// Finds the tightest rectangle that holds every non-empty square by peeling off empty rows
        /// from the top and bottom and empty columns from the left and right. The bottom and right
        /// scans stop at the top and left results, so no row or column is tested twice.
        /// </summary>
        public Region GetCropRegion()
        {
            var CropTop = 0;
            for (int Y = 0; Y < SquareGrid.Height; Y++)
            {
                var IsOkay = true;
                for (int X = 0; X < SquareGrid.Width; X++)
                {
                    if (!SquareGrid[X, Y].IsEmpty())
                    {
                        IsOkay = false;
                        break;
                    }
                }
                if (!IsOkay)
                    break;

                CropTop++;
            }

            var CropBottom = SquareGrid.Height - 1;
            for (int Y = SquareGrid.Height - 1; Y >= CropTop; Y--)
            {
                var IsOkay = true;
                for (int X = 0; X < SquareGrid.Width; X++)
                {
                    if (!SquareGrid[X, Y].IsEmpty())
                    {
                        IsOkay = false;
                        break;
                    }
                }
                if (!IsOkay)
                    break;

                CropBottom--;
            }

            var CropLeft = 0;
            for (int X = 0; X < SquareGrid.Width; X++)
            {
                var IsOkay = true;
                for (int Y = 0; Y < SquareGrid.Height; Y++)
                {
                    if (!SquareGrid[X, Y].IsEmpty())
                    {
                        IsOkay = false;
                        break;
                    }
                }
                if (!IsOkay)
                    break;

                CropLeft++;
            }

            var CropRight = SquareGrid.Width - 1;
            for (int X = SquareGrid.Width - 1; X >= CropLeft; X--)
            {
                var IsOkay = true;
                for (int Y = 0; Y < SquareGrid.Height; Y++)
                {
                    if (!SquareGrid[X, Y].IsEmpty())
                    {
                        IsOkay = false;
                        break;
                    }
                }
                if (!IsOkay)
                    break;

                CropRight--;
            }

            // Only a wholly empty map drives CropTop past CropBottom: the top scan runs through
            // every row, leaving CropTop at Height, and the bottom loop never starts. In that case
            // a map larger than 2 x 2 returns everything but a one-square border, e.g. 10 x 8
            // gives (1,1)-(8,6). A smaller empty map returns the whole grid.
            if (CropLeft > CropRight && CropTop > CropBottom && SquareGrid.Width > 2 && SquareGrid.Height > 2)
                return new Region(1, 1, SquareGrid.Width - 2, SquareGrid.Height - 2);
            else if (CropLeft > CropRight || CropTop > CropBottom)
                return new Region(0, 0, SquareGrid.Width - 1, SquareGrid.Height - 1);
            else
                return new Region(CropLeft, CropTop, CropRight, CropBottom);
        }
        /// <summary>
        /// Keeps only the squares inside Region and moves them so its top-left becomes (0,0). The
        /// region must lie within the current grid, because it indexes the old grid directly.
        /// </summary>
        public void Crop(Region Region)
        {
            var OldGrid = SquareGrid; // temporary reference to old map.

            // replace the map size with the cropped size.
            SetSize(Region.Width, Region.Height);

            for (int X = Region.Left; X <= Region.Right; X++)
            {
                for (int Y = Region.Top; Y <= Region.Bottom; Y++)
                {
                    var CurrentSquare = OldGrid[X, Y];

                    var NewX = X - Region.Left;
                    var NewY = Y - Region.Top;

                    SquareGrid[NewX, NewY] = CurrentSquare;

                    CurrentSquare.SetPosition(NewX, NewY);
                }
            }
        }
        /// <summary>
        /// Here Region holds margins rather than a rectangle: Left and Top are the offsets for the
        /// existing squares, and Right and Bottom are extra columns and rows added after them. It
        /// undoes a Crop when given the margins that crop removed.
        /// </summary>
        public void Uncrop(Region Region)
        {
            var OldGrid = SquareGrid; // temporary reference to old map.

            // replace the map size with the uncropped size.
            SetSize(OldGrid.Width + Region.Left + Region.Right, OldGrid.Height + Region.Top + Region.Bottom);

            // Every old square is kept and shifted by the left and top margins; the margins are
            // filled with the fresh squares made by SetSize.
            for (int X = 0; X < OldGrid.Width; X++)
            {
                for (int Y = 0; Y < OldGrid.Height; Y++)
                {
                    var CurrentSquare = OldGrid[X, Y];

                    var NewX = X + Region.Left;
                    var NewY = Y + Region.Top;

                    SquareGrid[NewX, NewY] = CurrentSquare;

                    CurrentSquare.SetPosition(NewX, NewY);
                }
            }
        }
        /// <summary>
        /// The roll sits in the loop condition, so it is evaluated again before each iteration, and
        /// the loop ends at the first roll that is not above the count of turns made so far.
        /// </summary>
        public void RotateRandomDegrees()
        {
            for (int I = 0; I < RandomSupport.Roll(DiceExtension.d4(1) - 1); I++)
                Rotate90Degrees();
        }
        /// <summary>
        /// Refused while areas exist. After the grid itself rotates, Region is rebuilt with its
        /// axes swapped, and every square is given its new coordinates, since each square carries
        /// its own X and Y.
        /// </summary>
        public void Rotate90Degrees()
        {
            Assert.Check(AreaList.Count == 0, "Cannot rotate map with areas.");

            SquareGrid.Rotate90Degrees();

            this.Region = new Region(Region.Top, Region.Left, Region.Bottom, Region.Right);

            for (int X = 0; X < SquareGrid.Width; X++)
            {
                for (int Y = 0; Y < SquareGrid.Height; Y++)
                    SquareGrid[X, Y].SetPosition(X, Y);
            }
        }
        public void SetName(string Name)
        {
            // Null clears the name. Any other value must contain something other than white space
            // and be at most 50 characters long.
            Assert.Check(Name == null || (!string.IsNullOrWhiteSpace(Name) && Name.Length <= 50), "Name must be a valid string.");

            this.Name = Name;
        }
        public void SetAtmosphere(Atmosphere Atmosphere)
        {
            this.Atmosphere = Atmosphere;
        }
        /// <summary>
        /// Discards the current grid and creates a new Square for every cell. Region is inclusive,
        /// so a width of 10 gives Left 0 and Right 9. Callers that keep squares must copy them back
        /// themselves, as Expand, Reduce, Crop and Uncrop do.
        /// </summary>
        public void SetSize(int Width, int Height)
        {
            this.Region = new Region(0, 0, Width - 1, Height - 1);

            SquareGrid = new Grid<Square>(Width, Height);
            SquareGrid.Fill((X, Y) => new Square(this, X, Y));
        }
        public void SetImportant(bool Important)
        {
            this.Important = Important;
        }
        public void SetDifficulty(int Difficulty)
        {
            Assert.Check(Difficulty >= 0, "Difficulty must not be a negative number.");

            this.Difficulty = Difficulty;
        }
        public void SetLevel(Level Level)
        {
            this.Level = Level;
        }
        public void SetTerminal(bool Terminal)
        {
            this.Terminal = Terminal;
        }
        public void SetSealed(bool Sealed)
        {
            this.Sealed = Sealed;
        }
        /// <summary>
        /// Produces text such as "10 x 8 (empty) - dif.3"; the difficulty part is left out at zero.
        /// </summary>
        public string GetStatus()
        {
            var Result = $"{Region.Width.ToString()} x {Region.Height.ToString()}";

            if (GetSquares().All(S => S.IsEmpty()))
                Result += " (empty)";

            if (Difficulty > 0)
                Result += $" - dif.{Difficulty}";

            return Result;
        }

        /// <summary>
        /// Returns the existing trigger or creates one, so callers never receive null.
        /// </summary>
        public Trigger RequireTrigger()
        {
            if (Trigger == null)
                return InsertTrigger();
            else
                return Trigger;
        }
        /// <summary>
        /// May only be called while no trigger exists; use RequireTrigger when one may already be
        /// present.
        /// </summary>
        public Trigger InsertTrigger()
        {
            Assert.Check(Trigger == null, "Map already has a trigger.");

            Trigger = new Trigger(this);

            return Trigger;
        }

        internal void SetTrigger(Trigger Trigger)
        {
            this.Trigger = Trigger;
        }
        /// <summary>
        /// The argument is ignored; the map's trigger is cleared whichever trigger is passed.
        /// </summary>
        internal void DeleteTrigger(Trigger Trigger)
        {
            this.Trigger = null;
        }
        /// <summary>
        /// Returns the cached snapshot, building it from the set only when AddCharacter or
        /// RemoveCharacter has invalidated it. Its order is whatever the hash set yields.
        /// </summary>
        internal Character[] GetCharacterArray()
        {
            if (CharacterArray == null)
                CharacterArray = CharacterSet.ToArray();

            return CharacterArray;
        }
        internal void ClearCharacterArray()
        {
            CharacterArray = null;
        }
        internal IEnumerable<Character> GetCharacters()
        {
            return CharacterSet;
        }
        /// <summary>
        /// Never displaces an occupant: if the square already holds a character, this one is still
        /// added to the map's set but is not placed on the square.
        /// </summary>
        internal void PlaceCharacter(Character Character)
        {
            if (Character.Square != null && Character.Square.Character == null)
                Character.Square.Character = Character;

            AddCharacter(Character);
        }
        /// <summary>
        /// Clears the square only when it holds this same character, so another occupant is left in
        /// place.
        /// </summary>
        internal void TakeCharacter(Character Character)
        {
            if (Character.Square != null && Character.Square.Character == Character)
                Character.Square.Character = null;

            RemoveCharacter(Character);
        }
        /// <summary>
        /// The cache is dropped only when the set really changes, so adding a duplicate keeps the
        /// current snapshot.
        /// </summary>
        internal void AddCharacter(Character Character)
        {
            if (CharacterSet.Add(Character))
                ClearCharacterArray();
        }
        internal void RemoveCharacter(Character Character)
        {
            if (CharacterSet.Remove(Character))
                ClearCharacterArray();
        }
        internal bool HasCharacter(Character Character)
        {
            return CharacterSet.Contains(Character);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Yields the asset followed by the direct contents of its container; assets inside those
        /// contents are not expanded.
        /// </summary>
        internal static IEnumerable<Asset> EnumerateAsset(Asset Asset)
        {
            yield return Asset;

            if (Asset.Container != null)
            {
                foreach (var ContainedAsset in Asset.Container.Stash.GetAssets())
                    yield return ContainedAsset;
            }
        }
        internal static IEnumerable<Asset> EnumerateAssets(IEnumerable<Asset> Assets)
        {
            foreach (var Asset in Assets)
            {
                foreach (var NestedAsset in EnumerateAsset(Asset))
                    yield return NestedAsset;
            }
        }
        /// <summary>
        /// Yields a character's assets: the asset it animates, if any; its owned inventory; its
        /// stomach contents; then, recursively, any character it has swallowed and any steed it
        /// rides. A null character yields nothing, which ends the recursion.
        /// </summary>
        internal static IEnumerable<Asset> EnumerateCharacterAssets(Character Character)
        {
            if (Character != null)
            {
                if (Character.IsAnimatedAsset())
                {
                    foreach (var AnimatedAsset in EnumerateAsset(Character.Animated.Asset))
                        yield return AnimatedAsset;
                }

                foreach (var OwnedAsset in EnumerateAssets(Character.Inventory.GetOwnedAssets()))
                    yield return OwnedAsset;

                if (Character.Stomach != null)
                {
                    foreach (var EatenAsset in EnumerateAssets(Character.Stomach.GetAssets()))
                        yield return EatenAsset;

                    foreach (var SwallowedAsset in EnumerateCharacterAssets(Character.Stomach.Consumed))
                        yield return SwallowedAsset;
                }

                foreach (var SteedAsset in EnumerateCharacterAssets(Character.Steed))
                    yield return SteedAsset;
            }
        }

        /// <summary>
        /// Replaced as a whole by SetSize, so it is not readonly, unlike the collections below.
        /// </summary>
        private Inv.Grid<Square> SquareGrid;
        private readonly DistinctList<Zone> ZoneList;
        private readonly HashSet<Character> CharacterSet;
        private Character[] CharacterArray;
        private readonly DistinctList<Area> AreaList;
    }

    /// <summary>
    /// Named group of zones on one map, with its own restriction flags, atmosphere, difficulty and
    /// optional trigger. Zones read the area's flags and difficulty when they have none of their
    /// own.
    /// </summary>
    public sealed class Area
    {
        private Area()
        {
        }
        internal Area(Map Map, string Name)
        {
            this.Map = Map;
            this.Name = Name;

            this.ZoneList = new DistinctList<Zone>();
        }

        public Map Map { get; }
        public string Name { get; }
        public bool AccessRestricted { get; private set; }
        public bool SpawnRestricted { get; private set; }
        public Atmosphere Atmosphere { get; private set; }
        public Trigger Trigger { get; private set; }
        public int Difficulty { get; private set; }

        public IReadOnlyList<Zone> Zones => ZoneList;

        /// <summary>
        /// Concatenates the squares of every zone in the order the zones were added.
        /// </summary>
        public IEnumerable<Square> GetSquares()
        {
            return Zones.SelectMany(Z => Z.Squares);
        }

        public Trigger RequireTrigger()
        {
            if (Trigger == null)
                return InsertTrigger();
            else
                return Trigger;
        }
        public Trigger InsertTrigger()
        {
            Assert.Check(Trigger == null, "Area already has a trigger.");

            Trigger = new Trigger(this);

            return Trigger;
        }
        public void SetDifficulty(int Difficulty)
        {
            Assert.Check(Difficulty >= 0, "Difficulty must not be a negative number.");

            this.Difficulty = Difficulty;
        }
        public void SetAtmosphere(Atmosphere Atmosphere)
        {
            this.Atmosphere = Atmosphere;
        }
        public void SetSpawnRestricted(bool Restricted)
        {
            SpawnRestricted = Restricted;
        }
        public void SetAccessRestricted(bool Restricted)
        {
            AccessRestricted = Restricted;
        }
        /// <summary>
        /// Lighting is passed down to every square through its zones; the area keeps no lit flag of
        /// its own.
        /// </summary>
        public void SetLit(bool Lit)
        {
            foreach (var Zone in ZoneList)
                Zone.SetLit(Lit);
        }

        /// <summary>
        /// Breaks each zone's link to this area before clearing the list; the zones stay on the
        /// map.
        /// </summary>
        public void RemoveZones()
        {
            foreach (var Zone in ZoneList)
                Zone.SetArea(null);

            ZoneList.Clear();
        }
        /// <summary>
        /// Unlike AddZone, this takes the zone away from any other area first, so the zone always
        /// ends up here.
        /// </summary>
        public void ForceZone(Zone Zone)
        {
            Zone.Area?.ExcludeZone(Zone);

            AddZone(Zone);
        }
        /// <summary>
        /// Adopts only the map's zones that belong to no area, so zones already owned by another
        /// area are left alone.
        /// </summary>
        public void AddMapZones()
        {
            foreach (var Zone in Map.Zones.Where(Z => Z.Area == null))
                IncludeZone(Zone);
        }
        /// <summary>
        /// Does nothing for null or for a zone that already has an area, including this one, which
        /// keeps the list free of duplicates.
        /// </summary>
        public void AddZone(Zone Zone)
        {
            if (Zone != null && Zone.Area == null)
                IncludeZone(Zone);
        }
        public void RemoveZone(Zone Zone)
        {
            if (Zone.Area == this)
                ExcludeZone(Zone);
        }
        /// <summary>
        /// Falls back to the difficulty number for unnamed areas.
        /// </summary>
        public override string ToString()
        {
            return Name != null ? Name : $"{Difficulty}";
        }

        /// <summary>
        /// The argument is ignored; the trigger is cleared unconditionally.
        /// </summary>
        internal void DeleteTrigger(Trigger Trigger)
        {
            this.Trigger = null;
        }

        /// <summary>
        /// Sets the zone's back reference and the list entry together so the two sides always
        /// agree.
        /// </summary>
        private void IncludeZone(Zone Zone)
        {
            Assert.Check(Zone.Area == null, "Zone is already located in an area.");

            Zone.SetArea(this);
            ZoneList.Add(Zone);
        }
        private void ExcludeZone(Zone Zone)
        {
            Assert.Check(Zone.Area == this, "Zone is not located in this area.");

            Zone.SetArea(null);
            ZoneList.Remove(Zone);
        }

        private readonly DistinctList<Zone> ZoneList;
    }

    public sealed partial class Zone
    {
        private Zone()
        {
        }
        /// <summary>
        /// The bounds start inverted, at MaxValue for left and top and MinValue for right and
        /// bottom, so the first IncludeBoundary call sets all four from real coordinates. Until
        /// then the derived width, height and midpoint have no use.
        /// </summary>
        internal Zone(Map Map)
        {
            this.Map = Map;

            this.SquareList = new DistinctList<Square>();

            BoundaryLeft = int.MaxValue;
            BoundaryRight = int.MinValue;
            BoundaryTop = int.MaxValue;
            BoundaryBottom = int.MinValue;
        }

        public Map Map { get; }
        public Area Area { get; private set; }
        public bool AccessRestricted { get; private set; }
        public bool SpawnRestricted { get; private set; }
        public Atmosphere Atmosphere { get; private set; }
        public Trigger Trigger { get; private set; }
        public int Difficulty { get; private set; }
        public int BoundaryLeft { get; private set; }
        public int BoundaryTop { get; private set; }
        public int BoundaryRight { get; private set; }
        public int BoundaryBottom { get; private set; }
        public int BoundaryWidth => BoundaryRight - BoundaryLeft + 1;
        public int BoundaryHeight => BoundaryBottom - BoundaryTop + 1;
        /// <summary>
        /// Centre of the bounding box, e.g. Left 2 and width 5 give column 4. It is not guaranteed
        /// to be one of the zone's own squares.
        /// </summary>
        public Square MidpointSquare => this.Map[BoundaryLeft + (BoundaryWidth / 2), BoundaryTop + (BoundaryHeight / 2)];
        /// <summary>
        /// True when the box has an odd width, so one column sits exactly in the middle; for
        /// example, Left 2 and Right 6 give a width of 5.
        /// </summary>
        public bool IsHorizontalBalanced => (BoundaryRight - BoundaryLeft) % 2 == 0;
        public bool IsVerticalBalanced => (BoundaryBottom - BoundaryTop) % 2 == 0;
        /// <summary>
        /// True only when the zone fills its whole bounding box. The bounds only ever grow and are
        /// not reduced when squares leave, so a zone that has lost squares reports false.
        /// </summary>
        public bool IsRectangular => BoundaryWidth * BoundaryHeight == SquareList.Count;
        public IReadOnlyList<Square> Squares => SquareList;

        public void SetDifficulty(int Difficulty)
        {
            Assert.Check(Difficulty >= 0, "Difficulty must not be a negative number.");

            this.Difficulty = Difficulty;
        }
        public void SetAtmosphere(Atmosphere Atmosphere)
        {
            this.Atmosphere = Atmosphere;
        }
        public void SetSpawnRestricted(bool Restricted)
        {
            SpawnRestricted = Restricted;
        }
        public void SetAccessRestricted(bool Restricted)
        {
            AccessRestricted = Restricted;
        }
        public void SetLit(bool Lit)
        {
            foreach (var Square in SquareList)
                Square.SetLit(Lit);
        }
        public bool HasSquares()
        {
            return SquareList.Count > 0;
        }
        /// <summary>
        /// Releases every square and unlights any square that is lit and empty; lit squares with
        /// contents keep their light.
        /// </summary>
        public void RemoveSquares()
        {
            foreach (var Square in SquareList)
            {
                Square.SetZone(null);

                if (Square.Lit && Square.IsEmpty())
                    Square.SetLit(false);
            }

            SquareList.Clear();
        }
        /// <summary>
        /// A zone is restricted if either it or its area is; the area's flag cannot lift the zone's
        /// own flag.
        /// </summary>
        public bool IsAccessRestricted()
        {
            return AccessRestricted || (Area != null && Area.AccessRestricted);
        }
        public bool IsSpawnRestricted()
        {
            return SpawnRestricted || (Area != null && Area.SpawnRestricted);
        }
        /// <summary>
        /// Takes the square from another zone if necessary, removes that zone from the map when it
        /// is left empty, and then adds the square here. Nothing happens if the square is already
        /// in this zone.
        /// </summary>
        public void ForceSquare(Square Square)
        {
            var Zone = Square.Zone;
            if (Zone != this)
            {
                if (Zone != null)
                {
                    Zone.ExcludeSquare(Square);

                    if (Zone.Squares.Count == 0)
                        Map.RemoveZone(Zone);
                }

                AddSquare(Square);
            }
        }
        /// <summary>
        /// Ignores null and squares owned by any zone, this one included. The bounds grow to cover
        /// the square only when it is actually added.
        /// </summary>
        public void AddSquare(Square Square)
        {
            if (Square != null && Square.Zone == null)
            {
                IncludeBoundary(Square.X, Square.Y, Square.X, Square.Y);
                IncludeSquare(Square);
            }
        }
        public void RemoveSquare(Square Square)
        {
            if (Square.Zone == this)
                ExcludeSquare(Square);
        }
        /// <summary>
        /// The bounds grow to the whole region even where squares are skipped because another zone
        /// holds them. Squares off the map are clamped away by GetSquares.
        /// </summary>
        public void AddRegion(Region Region)
        {
            IncludeBoundary(Region.Left, Region.Top, Region.Right, Region.Bottom);

            foreach (var Square in Map.GetSquares(Region))
            {
                if (Square.Zone == null)
                    IncludeSquare(Square);
            }
        }
        /// <summary>
        /// Claims every square in the region, taking squares from other zones and removing any zone
        /// left empty. Squares already in this zone are excluded and included again, which moves
        /// them to the end of the list. This zone is never removed, even when it is briefly empty.
        /// </summary>
        public void ForceRegion(Region Region)
        {
            IncludeBoundary(Region.Left, Region.Top, Region.Right, Region.Bottom);

            for (int Left = Region.Left; Left <= Region.Right; Left++)
            {
                for (int Top = Region.Top; Top <= Region.Bottom; Top++)
                {
                    var Square = Map[Left, Top];

                    var Zone = Square.Zone;
                    if (Zone != null)
                    {
                        Zone.ExcludeSquare(Square);

                        if (Zone.Squares.Count == 0 && Zone != this)
                            Map.RemoveZone(Zone);
                    }

                    IncludeSquare(Square);
                }
            }
        }
        /// <summary>
        /// Adds the triangle's on-map squares one at a time through AddSquare, so owned squares are
        /// skipped and the bounds grow square by square.
        /// </summary>
        public void AddTriangle(Triangle Triangle)
        {
            foreach (var Square in Map.GetTriangleInnerSquares(Triangle))
                AddSquare(Square);
        }

        public Trigger RequireTrigger()
        {
            if (Trigger == null)
                return InsertTrigger();
            else
                return Trigger;
        }
        public Trigger InsertTrigger()
        {
            Assert.Check(Trigger == null, "Zone already has a trigger.");

            Trigger = new Trigger(this);

            return Trigger;
        }

        /// <summary>
        /// Zero means that no difficulty has been set, so the area's value is used instead, e.g. 0
        /// with an area of 5 gives 5. With no area the result is 0.
        /// </summary>
        public int GetDifficulty()
        {
            var Dif = Difficulty;

            if (Dif == 0)
                Dif = Area?.Difficulty ?? 0;

            return Dif;
        }
        /// <summary>
        /// True if a line from any of the zone's squares to the target passes through a boundary
        /// square; the line's end points themselves are not tested. The cost grows with the zone's
        /// size times the line length.
        /// </summary>
        public bool IsBounded(Square Square)
        {
            return this.Squares.Any(CurrentSquare => Map.GetBresenhamSquares(CurrentSquare, Square).Any(BresenhamSquare => BresenhamSquare.IsBoundary()));
        }

        public Region GetBoundary()
        {
            return new Region(BoundaryLeft, BoundaryTop, BoundaryRight, BoundaryBottom);
        }
        public override string ToString()
        {
            // Formats through the bounding region and trims any surrounding white space from its
            // text.
            return $"{GetBoundary()}".Trim();
        }

        /// <summary>
        /// Overwrites the bounds directly, without the widening check that IncludeBoundary applies.
        /// </summary>
        internal void SetBoundary(Region Region)
        {
            BoundaryLeft = Region.Left;
            BoundaryTop = Region.Top;
            BoundaryRight = Region.Right;
            BoundaryBottom = Region.Bottom;
        }
        internal void SetArea(Area Area)
        {
            this.Area = Area;
        }
        internal void DeleteTrigger(Trigger Trigger)
        {
            this.Trigger = null;
        }

        /// <summary>
        /// Widens each side independently, so the box only ever grows to cover the given rectangle.
        /// </summary>
        private void IncludeBoundary(int Left, int Top, int Right, int Bottom)
        {
            if (Left < BoundaryLeft)
                BoundaryLeft = Left;

            if (Right > BoundaryRight)
                BoundaryRight = Right;

            if (Top < BoundaryTop)
                BoundaryTop = Top;

            if (Bottom > BoundaryBottom)
                BoundaryBottom = Bottom;
        }
        /// <summary>
        /// Sets the square's back reference and the list entry together so the two sides always
        /// agree; the square must be free.
        /// </summary>
        private void IncludeSquare(Square Square)
        {
            Assert.Check(Square.Zone == null, "Square is already located in a zone.");

            Square.SetZone(this);
            SquareList.Add(Square);
        }
        private void ExcludeSquare(Square Square)
        {
            Assert.Check(Square.Zone == this, "Square is not located in this zone.");

            Square.SetZone(null);
            SquareList.Remove(Square);
        }

        private readonly DistinctList<Square> SquareList;
    }
}
