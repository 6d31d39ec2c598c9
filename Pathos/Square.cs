namespace Pathos
{
    /// <summary>
    /// One cell of a map at X, Y and everything placed on it. Layers such as the wall, floor and
    /// door are each a single slot; loose assets go in a stash made on first use.
    /// </summary>
    public sealed class Square
    {
        internal Square(Map Map, int X, int Y)
        {
            this.Map = Map;
            this.X = X;
            this.Y = Y;
        }

        public Map Map { get; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public Inv.Point Point => new Inv.Point(X, Y);
        /// <summary>
        /// The level of challenge here, as a character's level is: the square's difficulty.
        /// </summary>
        public int Level => GetDifficulty();
        public Zone Zone { get; private set; }
        public bool Lit { get; private set; }
        public Floor Floor { get; private set; }
        public Wall Wall { get; private set; }
        public Door Door { get; private set; }
        public Passage Passage { get; private set; }
        public Bridge Bridge { get; private set; }
        public Fixture Fixture { get; private set; }
        public Trap Trap { get; private set; }
        public Boulder Boulder { get; private set; }
        public Character Character { get; internal set; }
        public Stash Stash { get; private set; }
        public Spill Spill { get; private set; }
        public Trigger Trigger { get; private set; }

        /// <summary>
        /// Nothing at all is on the square, not even a floor.
        /// </summary>
        public bool IsEmpty() => Floor == null && Wall == null && Door == null && Passage == null && Bridge == null && Fixture == null && Trap == null && Boulder == null && Character == null && Spill == null && Trigger == null && !HasAssets();
        /// <summary>
        /// No floor and no wall: open space outside the built map.
        /// </summary>
        public bool IsVoid() => Floor == null && Wall == null;
        /// <summary>
        /// Nothing more can stand here: a character, a boulder, a physical wall or no floor.
        /// </summary>
        public bool IsOccupied() => Character != null || Boulder != null || IsObstructed(true);
        public bool IsObstructed(bool ignoreCharacter) => Floor == null || (Wall != null && Wall.IsPhysical()) || (!ignoreCharacter && Character != null);
        /// <summary>
        /// Something on the square would keep a door from shutting.
        /// </summary>
        public bool IsBlocked(bool IgnoreCharacter) => HasAssets() || Boulder != null || (!IgnoreCharacter && Character != null);
        public bool IsVisited() => Character != null;
        /// <summary>
        /// A missile cannot pass: a physical wall, a shut door or a boulder. Penetrating missiles
        /// are stopped only by permanent walls.
        /// </summary>
        public bool IsAttackPrevented(bool Penetrating) => Penetrating ? Wall != null && Wall.IsPermanent() : (Wall != null && Wall.IsPhysical()) || (Door != null && Door.IsClosed) || Boulder != null;
        /// <summary>
        /// Sight does not pass: an opaque wall, a shut door or a boulder.
        /// </summary>
        public bool IsOpaque() => (Wall != null && Wall.Barrier.Opaque) || (Door != null && Door.IsClosed) || Boulder != null;
        /// <summary>
        /// A wall or door marks the edge of a room, as does the void.
        /// </summary>
        public bool IsBoundary() => IsVoid() || Wall != null || Door != null;
        /// <summary>
        /// Only a phasing character can be inside a physical wall or a shut door.
        /// </summary>
        public bool RequiresPhasing() => (Wall != null && Wall.IsPhysical()) || (Door != null && Door.IsClosed);
        /// <summary>
        /// Sunken ground, such as water, that no bridge spans.
        /// </summary>
        public bool IsSunken() => Floor != null && Bridge == null && Floor.Ground.IsSunken();
        public bool CanTunnel(Character Character) => (Wall != null && !Wall.IsPermanent()) || Boulder != null;
        public bool CanStashAsset() => Floor != null && (Wall == null || !Wall.IsPhysical()) && Boulder == null;
        /// <summary>
        /// Walls run straight through the square: on both sides along one axis only.
        /// </summary>
        public bool IsFlat()
        {
            bool IsWall(Direction Direction) => Adjacent(Direction)?.Wall != null;

            var Horizontal = IsWall(Direction.West) && IsWall(Direction.East);
            var Vertical = IsWall(Direction.North) && IsWall(Direction.South);

            return Horizontal != Vertical && (Horizontal ? !IsWall(Direction.North) && !IsWall(Direction.South) : !IsWall(Direction.West) && !IsWall(Direction.East));
        }
        /// <summary>
        /// Whether something on this square can reach the square in Direction. A diagonal cannot
        /// squeeze past a doorway or between two walls.
        /// </summary>
        public bool IsInteractable(Direction Direction)
        {
            var Target = Adjacent(Direction);
            if (Target == null)
                return false;

            var Offset = Direction.AsOffset();
            if (Offset.X == 0 || Offset.Y == 0)
                return true;

            if ((Door != null && !Door.IsBroken) || (Target.Door != null && !Target.Door.IsBroken))
                return false;

            var XSquare = Adjacent(new Offset(Offset.X, 0));
            var YSquare = Adjacent(new Offset(0, Offset.Y));

            return !(XSquare != null && XSquare.IsObstructed(true) && YSquare != null && YSquare.IsObstructed(true));
        }
        /// <summary>
        /// Something on the square in between blocks the line of sight to ViewSquare.
        /// </summary>
        public bool IsObscuredFrom(Square ViewSquare)
        {
            if (ViewSquare == null || ViewSquare.Map != Map)
                return true;

            return Map.GetBresenhamSquares(this, ViewSquare).Any(S => S.IsOpaque());
        }
        public bool IsObservable(Square Square) => !IsObscuredFrom(Square);
        public bool IsRegion(Region Region) => Region.Contains(X, Y);
        public bool IsEdge(Region Region) => X == Region.Left || X == Region.Right || Y == Region.Top || Y == Region.Bottom;
        /// <summary>
        /// Within Range squares, diagonals counting as one step.
        /// </summary>
        public bool IsAdjacent(Square Square, int Range = 1) => Square != null && Square.Map == Map && AsRange(Square) <= Range;
        /// <summary>
        /// Within Range orthogonal steps.
        /// </summary>
        public bool IsNeighbour(Square Square, int Range) => Square != null && Square.Map == Map && Math.Abs(Square.X - X) + Math.Abs(Square.Y - Y) <= Range;
        /// <summary>
        /// The zone's difficulty, or the map's when the zone has none.
        /// </summary>
        public int GetDifficulty()
        {
            var Result = Zone?.GetDifficulty() ?? 0;

            return Result != 0 ? Result : Map.Difficulty;
        }
        public Block GetBlock() => Floor?.Ground.Block;
        /// <summary>
        /// The square's own barrier, else that of a wall beside it.
        /// </summary>
        public Barrier GetBarrier() => Wall?.Barrier ?? GetAdjacentSquares(1).Select(S => S.Wall?.Barrier).FirstOrDefault(B => B != null);
        public string GetAddress() => $"{Map?.Name} [{X}, {Y}]";

        public Square Adjacent(Direction Direction, int Distance = 1)
        {
            var Offset = Direction.AsOffset();

            return Locate(Offset.X * Distance, Offset.Y * Distance);
        }
        public Square Adjacent(Offset Offset) => Locate(Offset.X, Offset.Y);
        public Direction AsDirection(Square Square) => DirectionSupport.FromOffset(Square.X - X, Square.Y - Y);
        public Offset AsOffset(Square Square) => new Offset(Square.X - X, Square.Y - Y);
        public int AsRange(Square Square) => AsOffset(Square).AsRange();
        public Region SurroundingRegion(int Range)
        {
            var Bounds = Map.Region;

            return new Region(Math.Max(Bounds.Left, X - Range), Math.Max(Bounds.Top, Y - Range), Math.Min(Bounds.Right, X + Range), Math.Min(Bounds.Bottom, Y + Range));
        }
        /// <summary>
        /// The square where this one lands when turned Degrees clockwise about Origin, or null off
        /// the map.
        /// </summary>
        public Square Rotate(Inv.Point Origin, double Degrees)
        {
            var Radians = Degrees * Math.PI / 180.0;
            var DX = X - Origin.X;
            var DY = Y - Origin.Y;
            var RotateX = Origin.X + (int)Math.Round(DX * Math.Cos(Radians) - DY * Math.Sin(Radians));
            var RotateY = Origin.Y + (int)Math.Round(DX * Math.Sin(Radians) + DY * Math.Cos(Radians));

            return Map.IsValid(RotateX, RotateY) ? Map[RotateX, RotateY] : null;
        }

        /// <summary>
        /// Every square within Range, diagonals included, except this one.
        /// </summary>
        public IEnumerable<Square> GetAdjacentSquares(int Range = 1) => Map.GetSquares(SurroundingRegion(Range)).Where(S => S != this);
        /// <summary>
        /// This square and every square within Range of it.
        /// </summary>
        public IEnumerable<Square> GetAroundSquares(int Range) => Map.GetSquares(SurroundingRegion(Range));
        /// <summary>
        /// The squares Range away to the north, east, south and west.
        /// </summary>
        public IEnumerable<Square> GetNeighbourSquares(int Range = 1) => GetCompassSquares(Range).Where(S => S.X == X || S.Y == Y);
        /// <summary>
        /// The squares Range away along each of the four diagonals.
        /// </summary>
        public IEnumerable<Square> GetCornerSquares(int Range = 1) => GetCompassSquares(Range).Where(S => S.X != X && S.Y != Y);
        /// <summary>
        /// The squares Range away along each of the eight compass directions.
        /// </summary>
        public IEnumerable<Square> GetCompassSquares(int Range = 1) => DirectionSupport.List.Select(D => Adjacent(D, Range)).Where(S => S != null);
        /// <summary>
        /// The ring of squares exactly Range away.
        /// </summary>
        public IEnumerable<Square> GetFrameSquares(int Range) => GetAroundSquares(Range).Where(S => AsRange(S) == Range);
        /// <summary>
        /// The rings from Range inward to this square, so the outermost squares come first.
        /// </summary>
        public IEnumerable<Square> GetContractingSquares(Range Range)
        {
            for (var Ring = Range.GetSquares(); Ring >= 0; Ring--)
            {
                foreach (var Square in GetFrameSquares(Ring))
                    yield return Square;
            }
        }
        /// <summary>
        /// A straight line from this square to Target, both ends included.
        /// </summary>
        public IEnumerable<Square> GetPathSquares(Square Target)
        {
            yield return this;

            if (Target != this)
            {
                foreach (var Square in Map.GetBresenhamSquares(this, Target))
                    yield return Square;

                yield return Target;
            }
        }
        public IEnumerable<Zone> GetVicinityZones(int Range) => GetAroundSquares(Range).Select(S => S.Zone).Where(Z => Z != null);
        /// <summary>
        /// Visits this square and spreads through orthogonal neighbours for as long as VisitFunc
        /// returns true; VisitFunc must return false for squares already seen.
        /// </summary>
        public void FloodNeighbour(Func<Square, bool> VisitFunc)
        {
            var Pending = new Stack<Square>();
            Pending.Push(this);

            while (Pending.Count > 0)
            {
                var Square = Pending.Pop();

                if (VisitFunc(Square))
                {
                    foreach (var Neighbour in Square.GetNeighbourSquares(1))
                        Pending.Push(Neighbour);
                }
            }
        }

        public IEnumerable<Asset> GetAssets() => Stash?.GetAssets() ?? Array.Empty<Asset>();
        public bool HasAssets() => Stash != null && Stash.Count > 0;
        public bool HasAsset(Asset Asset) => Stash != null && Stash.Contains(Asset);
        /// <summary>
        /// The last asset put down.
        /// </summary>
        public Asset TopAsset() => Stash?.GetAssets().LastOrDefault();
        public Weight TotalAssetWeight() => Stash?.TotalWeight() ?? Weight.Zero;
        public void PlaceAsset(Asset Asset)
        {
            if (Stash == null)
                Stash = new Stash(null);

            Stash.Add(Asset);
        }
        public void RemoveAsset(Asset Asset) => Stash?.Remove(Asset);
        /// <summary>
        /// Takes the asset off the square if it lies here.
        /// </summary>
        public bool StripAsset(Asset Asset)
        {
            if (!HasAsset(Asset))
                return false;

            Stash.Remove(Asset);
            return true;
        }
        public IEnumerable<Asset> RemoveAssets() => Stash?.RemoveAll() ?? Array.Empty<Asset>();

        public Trigger InsertTrigger()
        {
            Inv.Assert.Check(Trigger == null, "Square already has a trigger.");

            Trigger = new Trigger(this);

            return Trigger;
        }

        public override string ToString() => $"{X}, {Y}";

        internal void SetPosition(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
        internal void SetZone(Zone Zone) => this.Zone = Zone;
        internal void SetLit(bool Lit) => this.Lit = Lit;
        internal void SetFloor(Floor Floor) => this.Floor = Floor;
        internal void SetWall(Wall Wall) => this.Wall = Wall;
        internal void SetDoor(Door Door) => this.Door = Door;
        internal void SetPassage(Passage Passage) => this.Passage = Passage;
        internal void SetBridge(Bridge Bridge) => this.Bridge = Bridge;
        internal void SetFixture(Fixture Fixture) => this.Fixture = Fixture;
        internal void SetTrap(Trap Trap) => this.Trap = Trap;
        internal void SetBoulder(Boulder Boulder) => this.Boulder = Boulder;
        internal void SetCharacter(Character Character) => this.Character = Character;
        internal void SetStash(Stash Stash) => this.Stash = Stash;
        internal void SetSpill(Spill Spill) => this.Spill = Spill;
        internal void SetTrigger(Trigger Trigger) => this.Trigger = Trigger;
        internal void DeleteTrigger(Trigger Trigger) => this.Trigger = null;

        private Square Locate(int DX, int DY) => Map.IsValid(X + DX, Y + DY) ? Map[X + DX, Y + DY] : null;
    }
}
