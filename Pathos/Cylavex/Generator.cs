/*
 * Builds tile maps procedurally by running a chain of in-place steps over a shared Map. Generate
 * stores the map, random source and size in fields and then calls the subclass's OnGenerate, which
 * calls the steps in its own order: random fill, cellular-automaton smoothing, flood-fill region
 * cleanup or joining, maze growing and dead-end pruning, room carving, bridge building, point
 * relaxation and path carving. Each step reads and writes the map through the tile fields (Floor,
 * Wall and the rest), not through fixed Tile values. A subclass can therefore reassign or swap
 * those fields to aim the same steps at other tiles, as Caves does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv;
using Inv.Support;

namespace Cylavex
{
    abstract class Generator
    {
        /// <summary>
        /// Must run before any helper: the helpers read Map, Rng, Width and Height only from these
        /// fields, which stay unset until this call.
        /// </summary>
        public void Generate(Map Map, Rng Rng)
        {
            this.Map = Map;
            this.Rng = Rng;
            Width = Map.Width;
            Height = Map.Height;
            OnGenerate();
        }

        /// <summary>
        /// These fields hold the tile kinds the helpers compare against and write. A subclass
        /// constructor may reassign them, and a temporary swap changes which tiles every later
        /// helper call treats as open or solid.
        /// </summary>
        protected Tile Floor = Tile.Floor;
        protected Tile Corridor = Tile.Corridor;
        protected Tile Wall = Tile.Wall;
        protected Tile Water = Tile.Water;
        protected Tile Bridge = Tile.Bridge;
        /// <summary>
        /// Never assigned here, so it keeps the default value of Tile. RemoveWalls writes it and
        /// also accepts it as a neighbour of a wall that can be removed.
        /// </summary>
        protected Tile Unused;
        protected Map Map;
        protected Rng Rng;
        protected int Width;
        protected int Height;
        public string Name { get; private set; }
        protected void SetName(string Name) { this.Name = Name; }

        protected abstract void OnGenerate();

        /// <summary>
        /// Runs one cellular-automaton step. An interior cell becomes Wall when its 3x3 block,
        /// counting itself, holds at least R1cutoff walls, and becomes Floor otherwise. With cutoff
        /// 5, a floor cell with five wall neighbours turns to wall, and a wall cell with only three
        /// wall neighbours (four with itself) turns to floor.
        /// </summary>
        protected void Generation(int R1cutoff)
        {
            // Results go into a separate grid so every cell is judged on the previous generation
            // and not on cells already updated in this pass.
            var Next = new Grid<Tile>(Width, Height);

            // The loops below skip the outer ring, so pre-filling with Wall keeps the map border
            // solid.
            Next.Fill(Wall);

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (CountTiles(Wall, X, Y) >= R1cutoff)
                        Next[X, Y] = Wall;
                    else
                        Next[X, Y] = Floor;
                }
            }

            Map.Move(Next);
        }

        /// <summary>
        /// Two-radius variant. R1 counts walls in the 3x3 block and R2 counts walls in a 5x5 block
        /// with its four corners cut, which is 21 cells. A cell becomes Wall when R1 reaches
        /// R1cutoff or when R2 is at most R2cutoff, so wide empty areas sprout new walls.
        /// </summary>
        protected void Generation(int R1cutoff, int R2cutoff)
        {
            var Next = new Grid<Tile>(Width, Height);

            Next.Fill(Wall);

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    var R1 = 0;
                    var R2 = 0;

                    for (var DY = -2; DY <= 2; DY++)
                    {
                        for (var DX = -2; DX <= 2; DX++)
                        {
                            var AbsX = Math.Abs(DX);
                            var AbsY = Math.Abs(DY);

                            // Dropping the four corners gives the 5x5 block a rounded shape.
                            if (AbsX == 2 && AbsY == 2) continue;

                            // Cells off the map are skipped, not counted as walls, so cells next
                            // to the border see smaller counts.
                            if (!Map.IsInBounds(X + DX, Y + DY) || Map.GetTile(X + DX, Y + DY) != Wall) continue;

                            // Inner cells add to both counters, because R2++ runs for every wall
                            // counted. A block that is all wall gives R1 = 9 and R2 = 21.
                            if (AbsX <= 1 && AbsY <= 1) R1++;

                            R2++;
                        }
                    }

                    if (R1 >= R1cutoff || R2 <= R2cutoff)
                        Next[X, Y] = Wall;
                    else
                        Next[X, Y] = Floor;
                }
            }

            Map.Move(Next);
        }

        /// <summary>
        /// Labels each 4-connected non-wall region with a breadth-first flood fill. It then turns a
        /// region to Wall when a roll falls below RemoveProb or when the region has fewer than
        /// MinSize cells. The largest region is kept whatever the roll or the size.
        /// </summary>
        protected void RemoveRegions(int RemoveProb = 100, int MinSize = 0)
        {
            // -1 in Grid means the cell has no label yet. Region IDs count up from 0 and index
            // Countings.
            var ID = -1;
            var Grid = new Grid<int>(Width, Height);
            Grid.Fill(ID);
            var Countings = new List<int>();

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    // Only the interior is scanned for seeds. A new region starts only at an open
                    // cell that has no label.
                    if (Map.GetTile(X, Y) == Wall || Grid[X, Y] >= 0) continue;

                    ID++;
                    Countings.Add(0);

                    var Queue = new Queue<Point>();
                    Queue.Enqueue(new Point(X, Y));

                    while (Queue.Count > 0)
                    {
                        var Pos = Queue.Dequeue();

                        // A cell can be queued several times from different neighbours. Checking
                        // on dequeue stops it being labelled or counted twice.
                        if (Map.GetTile(Pos) == Wall || Grid[Pos.X, Pos.Y] >= 0) continue;

                        Grid[Pos.X, Pos.Y] = ID;
                        Countings[ID]++;

                        foreach (var Dir in Direction.Cardinal)
                        {
                            // Wall neighbours are queued too and then rejected when dequeued.
                            if (Map.IsInBounds(Pos + Dir))
                                Queue.Enqueue(Pos + Dir);
                        }
                    }
                }
            }

            // The size comparison is strict, so on a tie the region found first in the row-major
            // scan counts as largest.
            var LargestID = 0;
            var Removals = new bool[ID + 1];
            for (var I = 0; I <= ID; I++)
            {
                if (Countings[I] > Countings[LargestID])
                    LargestID = I;

                if (Rng.GetInt(100) < RemoveProb || Countings[I] < MinSize)
                    Removals[I] = true;
            }
            // This is cleared after the loop so the largest region survives even if its roll or
            // its size marked it.
            Removals[LargestID] = false;

            // The labels from the first pass are still valid here, because only open cells of
            // marked regions are rewritten.
            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Map.GetTile(X, Y) == Wall) continue;

                    var RID = Grid[X, Y];

                    if (Removals[RID])
                        Map.SetTile(X, Y, Wall);
                }
            }
        }

        /// <summary>
        /// Labels regions as RemoveRegions does and walls off those smaller than MinSize. The
        /// largest region starts the connected set. Each round, the closest pair of edge cells
        /// between a connected region and an unconnected one is found, a path is carved between
        /// them, and the target region joins the set.
        /// </summary>
        protected void ConnectRegions(int MinSize = 0, PathType Type = PathType.Straight, bool AllowDiagonalSteps = true)
        {
            var ID = -1;
            var Grid = new Grid<int>(Width, Height);
            Grid.Fill(ID);
            var Countings = new List<int>();
            var Connecting = new List<List<Point>>();

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Map.GetTile(X, Y) == Wall || Grid[X, Y] >= 0) continue;

                    ID++;
                    Countings.Add(0);
                    Connecting.Add(new List<Point>());

                    var Queue = new Queue<Point>();
                    Queue.Enqueue(new Point(X, Y));

                    while (Queue.Count > 0)
                    {
                        var Pos = Queue.Dequeue();

                        if (Map.GetTile(Pos) == Wall || Grid[Pos.X, Pos.Y] >= 0) continue;

                        Grid[Pos.X, Pos.Y] = ID;
                        Countings[ID]++;

                        var IsConnection = false;
                        foreach (var Dir in Direction.Cardinal)
                        {
                            if (Map.IsInBounds(Pos + Dir))
                            {
                                Queue.Enqueue(Pos + Dir);
                                if (Map.GetTile(Pos + Dir) == Wall)
                                    IsConnection = true;
                            }
                        }
                        // Edge cells are open cells with at least one in-bounds wall neighbour.
                        // Only these are tried as path endpoints.
                        if (IsConnection) Connecting[ID].Add(Pos);
                    }
                }
            }

            var LargestID = 0;
            var Removals = new bool[ID + 1];
            for (var I = 0; I <= ID; I++)
            {
                if (Countings[I] > Countings[LargestID])
                    LargestID = I;

                // remove small counting regions
                if (Countings[I] < MinSize)
                    Removals[I] = true;
            }
            // don't remove the largest region
            Removals[LargestID] = false;

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Map.GetTile(X, Y) == Wall) continue;

                    var RID = Grid[X, Y];

                    if (Removals[RID])
                        Map.SetTile(X, Y, Wall);
                }
            }

            // Collection holds regions already joined to the largest one. Removing holds surviving
            // regions still waiting to be joined.
            var Collection = new List<int>();
            var Removing = new List<int>();
            for (var I = 0; I <= ID; I++)
            {
                if (!Removals[I])
                {
                    if (I == LargestID) Collection.Add(I);
                    else Removing.Add(I);
                }
            }

            // Each round moves exactly one region from Removing to Collection, so there are as
            // many rounds as regions left to join. Each round scans every pair of edge cells
            // across the two sets.
            while (Removing.Count > 0)
            {
                var Connectors = new List<Tuple<Point, Point>>();
                var Shortest = int.MaxValue;
                foreach (var I1 in Collection)
                {
                    foreach (var P1 in Connecting[I1])
                    {
                        foreach (var I2 in Removing)
                        {
                            foreach (var P2 in Connecting[I2])
                            {
                                var Vector = P2 - P1;

                                var Length = int.MaxValue;

                                switch (Type)
                                {
                                    case PathType.Straight:
                                        // Squared distance keeps the same order as true distance
                                        // and needs no square root.
                                        Length = LengthSquared(Vector);
                                        break;
                                    case PathType.Corridor:
                                    case PathType.WindingRoad:
                                        // The measure follows how the carver steps. For a gap of
                                        // (3, -5) it is max(3, 5) = 5 with diagonal steps and 3 +
                                        // 5 = 8 without.
                                        if (AllowDiagonalSteps)
                                            Length = Math.Max(Math.Abs(Vector.X), Math.Abs(Vector.Y));
                                        else
                                            Length = Math.Abs(Vector.X) + Math.Abs(Vector.Y);
                                        break;
                                }

                                // Every pair that ties the shortest length is kept, so the random
                                // pick below chooses among equally close links.
                                if (Length < Shortest)
                                {
                                    Connectors.Clear();
                                    Connectors.Add(new Tuple<Point, Point>(P1, P2));
                                    Shortest = Length;
                                }
                                else if (Length == Shortest)
                                    Connectors.Add(new Tuple<Point, Point>(P1, P2));
                            }
                        }
                    }
                }

                var Connector = Rng.GetOne(Connectors);

                // The target region's ID is read before carving. Carved tiles never get a label in
                // Grid or an entry in Connecting, so later rounds only link from edge cells of the
                // original regions.
                var Previous = Grid[Connector.Item2.X, Connector.Item2.Y];

                switch (Type)
                {
                    case PathType.Straight:
                        CarvePath(Connector.Item1, Connector.Item2);
                        break;
                    case PathType.Corridor:
                        CarveCorridor(Connector.Item1, Connector.Item2);
                        break;
                    case PathType.WindingRoad:
                        CarveWindingRoad(Connector.Item1, Connector.Item2);
                        break;
                    default:
                        throw new Exception("PathType not handled: " + Type.ToString());
                }

                // Moving the target into Collection makes its edge cells available as start points
                // in the next round.
                Collection.Add(Previous);
                Removing.Remove(Previous);
            }
        }

        /// <summary>
        /// Grows a maze into solid rock depth first from (X, Y), carving two cells per move in
        /// cardinal directions. Queue works as a stack: the newest cell is extended until it is
        /// stuck, and then it is popped. Every carved cell is added to Maze so RemoveDeadEnds can
        /// prune it later.
        /// </summary>
        protected void GrowMaze(List<Point> Maze, int X, int Y, int WindingProb)
        {
            for (var DY = -1; DY <= 1; DY++)
            {
                for (var DX = -1; DX <= 1; DX++)
                {
                    // The maze starts only where the whole 3x3 block is Wall, so it never opens
                    // directly into an existing cave or corridor.
                    if (Map.GetTile(X + DX, Y + DY) != Wall) return;
                }
            }

            Map.SetTile(X, Y, Floor);

            var Queue = new List<Point>();
            var LastDir = Direction.None;

            Queue.Add(new Point(X, Y));
            Maze.Add(new Point(X, Y));

            while (Queue.Count > 0)
            {
                var Pos = Queue.Last();

                var Dirs = new List<Direction>();
                foreach (var Dir in Direction.Cardinal)
                {
                    if (CanCarve(Pos, Dir))
                        Dirs.Add(Dir);
                }

                if (Dirs.Count > 0)
                {
                    // The previous direction is kept while it is still possible, unless the
                    // WindingProb roll succeeds. Higher values give more turns.
                    if (!Dirs.Contains(LastDir) || Rng.GetInt(100) < WindingProb)
                        LastDir = Rng.GetOne(Dirs);

                    // Carves the cell between and the landing cell. Only the landing cell is
                    // pushed, so the maze keeps the two-cell spacing of its seed.
                    Map.SetTile(Pos + LastDir, Floor);
                    Map.SetTile(Pos + LastDir * 2, Floor);

                    Maze.Add(Pos + LastDir);
                    Maze.Add(Pos + LastDir * 2);

                    Queue.Add(Pos + LastDir * 2);
                }
                else
                {
                    // At a dead end the stack unwinds. LastDir is reset so the cell below chooses
                    // a fresh direction.
                    Queue.RemoveLast();
                    LastDir = Direction.None;
                }
            }
        }

        /// <summary>
        /// A two-cell step in Dir is allowed only if the cell three steps out is in bounds and the
        /// landing cell is Wall. The side cells, found by adding Dir and each 45-degree turn of Dir
        /// and then shifting them one more step along Dir, must be Wall too, so new passages keep a
        /// wall between themselves and existing open tiles.
        /// </summary>
        bool CanCarve(Point Position, Direction Dir)
        {
            if (!Map.IsInBounds(Position + Dir * 3)) return false;

            var Sides = new Point[] { Position + Dir + Dir.Left45(), Position + Dir + Dir.Right45() };

            if (Map.GetTile(Sides[0]) != Wall || Map.GetTile(Sides[1]) != Wall) return false;

            Sides[0] += Dir;
            Sides[1] += Dir;

            if (Map.GetTile(Sides[0]) != Wall || Map.GetTile(Sides[1]) != Wall) return false;

            return Map.GetTile(Position + Dir * 2) == Wall;
        }

        /// <summary>
        /// Uses Maze as a stack. Any open cell with at most one open cardinal neighbour is filled
        /// with Wall, and its four neighbours are pushed to be checked again. A dead-end passage
        /// therefore shrinks back one cell at a time until it meets a junction. Pushed neighbours
        /// can be cave or corridor cells too, so narrow cave tips that touch the maze are trimmed
        /// by the same rule.
        /// </summary>
        protected void RemoveDeadEnds(List<Point> Maze)
        {
            while (Maze.Count > 0)
            {
                var Pos = Maze.RemoveLast();

                // Cells that are already Wall, including neighbours pushed after a fill, are
                // skipped. Each fill removes one open cell, so the loop ends.
                if (Map.GetTile(Pos) == Wall) continue;

                var Count = 0;
                foreach (var Dir in Direction.Cardinal)
                {
                    if (Map.GetTile(Pos + Dir) != Wall) Count++;
                }

                if (Count > 1) continue;

                Map.SetTile(Pos, Wall);

                foreach (var Dir in Direction.Cardinal)
                    Maze.Add(Pos + Dir);
            }
        }

        /// <summary>
        /// Rewrites the whole map. The border is always Wall, and each interior cell becomes Wall
        /// when the roll falls below WallProb and Floor otherwise.
        /// </summary>
        protected void Fill(int WallProb)
        {
            for (var Y = 0; Y < Height; Y++)
            {
                for (var X = 0; X < Width; X++)
                {
                    if (X == 0 || X == Width - 1 || Y == 0 || Y == Height - 1)
                        Map.SetTile(X, Y, Wall);
                    else if (Rng.GetInt(100) < WallProb)
                        Map.SetTile(X, Y, Wall);
                    else
                        Map.SetTile(X, Y, Floor);
                }
            }
        }

        /// <summary>
        /// Checks the room plus a one-cell margin. A room with Left 3, Top 4, Width 5 and Height 2
        /// checks X from 2 to 8 and Y from 3 to 6, so a room that passes never touches open tiles.
        /// </summary>
        protected bool CanCarve(Room Room)
        {
            for (var Y = Room.Top - 1; Y < Room.Top + Room.Height + 1; Y++)
            {
                for (var X = Room.Left - 1; X < Room.Left + Room.Width + 1; X++)
                {
                    if (Map.GetTile(X, Y) != Wall) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Carves only the room itself. After CanCarve passed, the margin stays as a wall ring.
        /// </summary>
        protected void CarveRoom(Room Room)
        {
            for (var Y = Room.Top; Y < Room.Top + Room.Height; Y++)
            {
                for (var X = Room.Left; X < Room.Left + Room.Width; X++)
                {
                    Map.SetTile(X, Y, Floor);
                }
            }
        }

        /// <summary>
        /// A possible bridge start: a floor cell and a cardinal direction toward a non-floor tile.
        /// ConstructBridges reuses Length as scratch space: it holds the distance to the first
        /// labelled cell the march reaches, or -1 once the connector can never link a new region.
        /// </summary>
        class Connector
        {
            public Point Begin;
            public Direction Direction;
            public int Length;
            public Connector(Point Begin, Direction Direction)
            {
                this.Begin = Begin;
                this.Direction = Direction;
                Length = 0;
            }
        }
        /// <summary>
        /// Labels Floor regions only and turns those under MinSize into Water. Starting from the
        /// region with the most connectors, it joins the other regions with straight bridges. Each
        /// round marches every live connector of the joined regions across unlabelled tiles, keeps
        /// the shortest hits on unjoined regions, and builds one of them. If no connector reaches
        /// an unjoined region, the rest are walled off.
        /// </summary>
        protected void ConstructBridges(int MinSize)
        {
            var ID = -1;
            var Grid = new Grid<int>(Width, Height);
            Grid.Fill(ID);
            var Countings = new List<int>();
            var Connectors = new List<List<Connector>>();

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    // Only Floor starts or extends a region. Corridor, Water, Wall and other tiles
                    // stay unlabelled and can be crossed by a bridge.
                    if (Map.GetTile(X, Y) != Floor || Grid[X, Y] >= 0) continue;

                    ID++;
                    Countings.Add(0);
                    Connectors.Add(new List<Connector>());

                    var Queue = new Queue<Point>();
                    Queue.Enqueue(new Point(X, Y));

                    while (Queue.Count > 0)
                    {
                        var Pos = Queue.Dequeue();

                        if (Map.GetTile(Pos) != Floor || Grid[Pos.X, Pos.Y] >= 0) continue;

                        Grid[Pos.X, Pos.Y] = ID;
                        Countings[ID]++;

                        foreach (var Dir in Direction.Cardinal)
                        {
                            Queue.Enqueue(Pos + Dir);
                            if (Map.GetTile(Pos + Dir) != Floor)
                                Connectors[ID].Add(new Connector(Pos, Dir));
                        }
                    }
                }
            }

            // Unlike the other region steps, the starting region is chosen by connector count
            // (boundary length), not by tile count.
            var Largest = 0;
            var Removals = new bool[ID + 1];

            for (var I = 0; I <= ID; I++)
            {
                if (Connectors[I].Count > Connectors[Largest].Count)
                    Largest = I;

                if (Countings[I] < MinSize)
                    Removals[I] = true;
            }

            Removals[Largest] = false;

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Map.GetTile(X, Y) != Floor) continue;

                    var RID = Grid[X, Y];

                    // These regions become Water but keep their labels in Grid, so a march that
                    // reaches them stops there and its connector is marked dead.
                    if (Removals[RID])
                        Map.SetTile(X, Y, Water);
                }
            }

            var Collection = new List<int>();
            var Removing = new List<int>();

            for (var I = 0; I <= ID; I++)
            {
                if (!Removals[I])
                {
                    if (I == Largest) Collection.Add(I);
                    else Removing.Add(I); // can be added back
                }
            }

            while (Removing.Count > 0)
            {
                var Builders = new List<Connector>();

                var Length = int.MaxValue;
                foreach (var I1 in Collection)
                {
                    foreach (var Con in Connectors[I1])
                    {
                        // Dead connectors are skipped for good. The rest are marched again each
                        // round, because their target may have joined since the last round.
                        if (Con.Length < 0) continue;

                        var Pos = Con.Begin;
                        Con.Length = 0;

                        do
                        {
                            Pos += Con.Direction;
                            Con.Length++;

                            if (!Map.IsInBounds(Pos))
                            {
                                // Edge of map
                                Con.Length = -1;
                                break;
                            }

                            // Unlabelled cells (-1) are crossed. The march stops at the first
                            // labelled cell it reaches.
                            var ID2 = Grid[Pos.X, Pos.Y];

                            if (ID2 >= 0)
                            {
                                // Reaching a region that is already joined, or one turned to
                                // water, kills the connector, since its fixed straight line can
                                // never reach anything else.
                                if (Removing.Contains(ID2))
                                {
                                    if (Con.Length < Length)
                                    {
                                        Builders.Clear();
                                        Builders.Add(Con);
                                        Length = Con.Length;
                                    }
                                    else if (Con.Length == Length)
                                        Builders.Add(Con);
                                }
                                else
                                {
                                    // Connector which doesn't work
                                    Con.Length = -1;
                                }
                                break;
                            }
                        } while (true);
                    }
                }

                // No live connector reaches any region in Removing, so every region still waiting
                // is filled with Wall before returning.
                if (Builders.Count == 0)
                {
                    // Fill in the remaining regions with walls
                    // This indicates that parts of the level may be unreachable

                    var Removables = new bool[ID + 1];
                    foreach (var I in Removing)
                        Removables[I] = true;

                    for (var Y = 1; Y < Height - 1; Y++)
                    {
                        for (var X = 1; X < Width - 1; X++)
                        {
                            if (Map.GetTile(X, Y) == Wall || Grid[X, Y] < 0) continue;

                            var RID = Grid[X, Y];

                            if (Removables[RID])
                                Map.SetTile(X, Y, Wall);
                        }
                    }

                    return;
                }

                var Builder = Rng.GetOne(Builders);
                // The end is the first labelled cell reached. With Begin (4,6), East and Length 3
                // it is (7,6), and the loop below builds on (5,6) and (6,6).
                var PreviousPos = Builder.Begin + Builder.Direction * Builder.Length;
                var PreviousID = Grid[PreviousPos.X, PreviousPos.Y];

                // Starting at 1 and stopping before Length leaves the starting floor cell and the
                // target region's cell untouched.
                for (var I = 1; I < Builder.Length; I++)
                {
                    var Pos = Builder.Begin + Builder.Direction * I;

                    // Water becomes Bridge. Any other crossed tile becomes Corridor.
                    if (Map.GetTile(Pos) == Water)
                        Map.SetTile(Pos, Bridge);
                    else
                        Map.SetTile(Pos, Corridor);

                    // Bridge cells take the target region's label and add connectors to it, so
                    // later bridges can branch from them. A later march that reaches them sees a
                    // joined region and dies.
                    Grid[Pos.X, Pos.Y] = PreviousID;

                    foreach (var Dir in Direction.Cardinal)
                    {
                        if (Map.GetTile(Pos + Dir) != Floor)
                            Connectors[PreviousID].Add(new Connector(Pos, Dir));
                    }
                }

                Collection.Add(PreviousID);
                Removing.Remove(PreviousID);
            }

        }

        /// <summary>
        /// Runs one relaxation step on the points. Each map cell goes to its nearest point by
        /// squared distance, with ties going to the lower index. Each point then moves to the sum
        /// of its cells and itself divided by their count. The list is updated in place.
        /// </summary>
        protected void Relaxation(List<Point> Points)
        {
            // Each entry starts with the point itself and a count of 1. The point's own cell is
            // also counted when the scan reaches it, so it has extra weight in the average.
            var Means = new List<Tuple<Point, int>>();
            // Means[i].Item1: sum of every point that is closest to the mean
            // Means[i].Item2: the amount of every point that is closest to the mean

            foreach (var Position in Points)
                Means.Add(new Tuple<Point, int>(Position, 1)); // account for the mean point in the average

            // Go through the level and find the closes mean, for each tile
            for (var Y = 0; Y < Height; Y++) {
                for (var X = 0; X < Width; X++)
                {
                    var Pos = new Point(X, Y);

                    var Close = -1;
                    var BestLength = int.MaxValue;
                    for (var I = 0; I < Points.Count; I++)
                    {
                        var Length = LengthSquared(Points[I] - Pos);
                        if (Length < BestLength)
                        {
                            Close = I;
                            BestLength = Length;
                        }
                    }

                    var Mean = Means[Close];
                    Means[Close] = new Tuple<Point, int>(Mean.Item1 + Pos, Mean.Item2 + 1);
                }
            }

            for (var I = 0; I < Points.Count; I++)
            {
                // Uses the Point division operator, so rounding follows how Point divides.
                Points[I] = Means[I].Item1 / Means[I].Item2;
            }
        }

        /// <summary>
        /// Joins the points into a tree, starting from the last one. Each round, the point nearest
        /// (by squared distance) to any already joined point is joined to it with a path of the
        /// chosen type. The caller's list is used up: points are removed from it as they join, so
        /// it is empty on return.
        /// </summary>
        protected void ConnectPoints(List<Point> Points, PathType Type = PathType.Straight)
        {
            var Connecting = new List<Point>();

            Connecting.Add(Points.RemoveLast());

            while (Points.Count > 0)
            {
                var Close = Point.Zero;
                var PointIndex = -1;
                var Shortest = int.MaxValue;
                foreach (var First in Connecting)
                {
                    for (var I = 0; I < Points.Count; I++)
                    {
                        var Length = LengthSquared(Points[I] - First);

                        // The comparison is strict, so on a tie the first pair found wins.
                        if (Length < Shortest)
                        {
                            Close = First;
                            PointIndex = I;
                            Shortest = Length;
                        }
                    }
                }

                var Second = Points[PointIndex];

                switch (Type)
                {
                    case PathType.Straight:
                        CarvePath(Close, Second);
                        break;
                    case PathType.Corridor:
                        CarveCorridor(Close, Second);
                        break;
                    case PathType.WindingRoad:
                        CarveWindingRoad(Close, Second);
                        break;
                }
                Connecting.Add(Second);
                Points.RemoveAt(PointIndex);
            }
        }

        /// <summary>
        /// Carves a path made only of horizontal and vertical steps. A coin flip decides which axis
        /// goes first. On a second flip, when the first axis has more than one step, an even turn
        /// point DoneStep is chosen so the path bends twice. For (0,0) to (6,3), with no swap and
        /// DoneStep 4, it moves x to 2, y to 3, then x to 6.
        /// </summary>
        protected void CarveCorridor(Point From, Point To)
        {
            var Vector = To - From;

            var OrthoStep = new Point(Sign(Vector.X), 0);
            var DiagStep = new Point(0, Sign(Vector.Y));

            var UOrthoSteps = Math.Abs(Vector.X);
            var UDiagSteps = Math.Abs(Vector.Y);

            if (Rng.GetBool())
            {
                Swap(ref UOrthoSteps, ref UDiagSteps);
                Swap(ref OrthoStep, ref DiagStep);
            }

            var Path = new List<Point>();
            var Pos = From;
            var DoneStep = -1;

            if (UOrthoSteps > 1 && Rng.GetBool())
                DoneStep = Even(Rng.GetInt(UOrthoSteps));

            do
            {
                Path.Add(Pos);
                // First-axis steps stop when the remaining count equals DoneStep and resume once
                // the second axis is used up. When DoneStep is -1 or 0 this gives a plain L shape.
                if (UOrthoSteps > 0 && (UOrthoSteps != DoneStep || UDiagSteps == 0))
                {
                    Pos += OrthoStep;
                    UOrthoSteps--;
                }
                else if (UDiagSteps > 0)
                {
                    Pos += DiagStep;
                    UDiagSteps--;
                }
                else break;
            } while (true);

            // Both endpoints are left as they are. Crossed tiles that are not Floor become
            // Corridor, so existing floor keeps its tile kind.
            for (var I = 1; I < Path.Count - 1; I++)
            {
                if (Map.GetTile(Path[I]) != Floor)
                    Map.SetTile(Path[I], Corridor);
            }
        }

        /// <summary>
        /// Carves a double-width straight path. Each line cell is set to Floor, and so are its east
        /// and south neighbours when they lie inside the border.
        /// </summary>
        protected void CarvePath(Point From, Point To)
        {
            var Path = GetLine(From, To, false);

            for (var I = 0; I < Path.Count; I++)
            {
                Map.SetTile(Path[I], Floor);

                if (Path[I].X + 1 < Width - 1)
                    Map.SetTile(Path[I].X + 1, Path[I].Y, Floor);

                if (Path[I].Y + 1 < Height - 1)
                    Map.SetTile(Path[I].X, Path[I].Y + 1, Floor);
            }
        }

        /// <summary>
        /// Carves a filled disc. Cells within squared distance Radius*Radius are set to Floor, with
        /// the bounding box clamped to the interior so the border is kept. With radius 2, (2,0) and
        /// (1,1) from the centre are carved, and (2,1) at squared distance 5 is not.
        /// </summary>
        protected void CarveCircle(Point Center, int Radius)
        {
            var Left = Math.Max(1, Center.X - Radius);
            var Right = Math.Min(Center.X + Radius, Width - 2);
            var Top = Math.Max(1, Center.Y - Radius);
            var Bottom = Math.Min(Center.Y + Radius, Height - 2);

            for (var Y = Top; Y <= Bottom; Y++)
            {
                for (var X = Left; X <= Right; X++)
                {
                    if (LengthSquared(new Point(X, Y) - Center) <= Radius * Radius)
                    {
                        Map.SetTile(X, Y, Floor);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a straight line into a winding road in three stages. It thins the line to
        /// waypoints, nudges the inner waypoints at random under spacing and bend limits, and then
        /// draws each segment with a plus-shaped brush. Lines shorter than 5 cells keep every cell
        /// as a waypoint.
        /// </summary>
        protected void CarveWindingRoad(Point From, Point To, int Perturbation = 10)
        {
            var line = GetLine(From, To, false);

            if (line.Count >= 5)
            {
                var kept = 0;

                // Packs kept waypoints at the front of the list. Normal steps use Rng.GetInt(2,
                // 3). The last few steps always end on the final cell, so the road still ends at
                // To. With steps of 2 on a 10-cell line, it keeps indices 0, 2, 4, 6 and 9.
                for (var i = 0; i < line.Count;)
                {
                    line[kept++] = line[i];
                    if (i < line.Count - 5 || i >= line.Count - 1)
                    {
                        i += Rng.GetInt(2, 3);
                        continue;
                    }

                    if (i == line.Count - 5)
                    {
                        i += 2;
                        continue;
                    }

                    i = line.Count - 1;
                }

                line.Truncate(kept);
                if (line.Count >= 3)
                {
                    // Makes kept*Perturbation attempts, so longer roads get more chances to
                    // wiggle.
                    for (var i = 0; i < kept * Perturbation; i++)
                    {
                        // Only inner waypoints are moved, so both road ends stay fixed.
                        var index = 1 + Rng.GetInt(kept - 2);
                        var direction = Direction.All[Rng.GetInt(8)];
                        var point = line[index] + direction;
                        var previousDistance = LengthSquared(point - line[index - 1]);
                        var nextDistance = LengthSquared(point - line[index + 1]);
                        // A move is taken only if it stays on the map, keeps both neighbours at
                        // squared distance 4 to 25, and keeps signcos2 at least 500 at the moved
                        // point and at each neighbour that has a point on its far side. A value of
                        // 500 means cos² of at least 0.5 with a forward dot, so the bend at each
                        // of those waypoints is 45 degrees or less.
                        if (Map.IsInBounds(point) && previousDistance >= 4 && previousDistance <= 25 && nextDistance >= 4 && nextDistance <= 25 && signcos2(line[index - 1], point, line[index + 1]) >= 500 && (index <= 1 || signcos2(line[index - 2], line[index - 1], point) >= 500) && (index >= line.Count - 2 || signcos2(point, line[index + 1], line[index + 2]) >= 500))
                        {
                            line[index] = point;
                        }
                    }
                }
            }

            // Each cell on a segment clears itself and its four cardinal neighbours, clamped to
            // the map, giving a road about three cells wide.
            for (var i = 0; i < line.Count - 1; i++)
            {
                foreach (var item in GetLine(line[i], line[i + 1], false))
                {
                    var left = Math.Max(0, item.X - 1);
                    var top = Math.Max(0, item.Y - 1);
                    var right = Math.Min(item.X + 1, Width - 1);
                    for (var j = top; j <= Math.Min(item.Y + 1, Height - 1); j++)
                    {
                        for (var k = left; k <= right; k++)
                        {
                            if (LengthSquared(new Point(k, j) - item) <= 1)
                            {
                                Map.SetTile(k, j, Floor);
                            }
                        }
                    }
                }
            }

            // Returns 1000 times the squared cosine of the turn at P1, with the sign of the dot
            // product. For (0,0), (2,0), (4,2): the lengths are 4 and 8 and the dot is 4, so 1000
            // * (16 / 4) / 8 = 500, which is a 45-degree turn. The integer division truncates the
            // result.
            int signcos2(Point P0, Point P1, Point P2)
            {
                var firstLength = LengthSquared(P1 - P0);
                var secondLength = LengthSquared(P2 - P1);
                var dot = (P1.X - P0.X) * (P2.X - P1.X) + (P1.Y - P0.Y) * (P2.Y - P1.Y);
                var cosine = 1000 * (dot * dot / firstLength) / secondLength;
                return dot >= 0 ? cosine : (-cosine);
            }
        }

        /// <summary>
        /// Moves From backward and To forward along the line's own slope until each reaches the
        /// border ring. It uses the same error-accumulator stepping as GetLine, so the extended
        /// ends stay on the line.
        /// </summary>
        protected void ExtendLine(ref Point From, ref Point To)
        {
            var Vector = To - From;
            var OrthoStep = new Point(Sign(Vector.X), 0);
            var DiagStep = new Point(0, Sign(Vector.Y));
            int Steps = Math.Abs(Vector.X), OrthoSteps = Math.Abs(Vector.Y);
            if (OrthoSteps > Steps)
            {
                Swap(ref Steps, ref OrthoSteps);
                Swap(ref OrthoStep, ref DiagStep);
            }

            var Next = 0;
            while (From.X > 0 && From.X < Width - 1 && From.Y > 0 && From.Y < Height - 1)
            {
                From = From - OrthoStep;
                Next += OrthoSteps;
                if (Next * 2 >= Steps)
                {
                    From = From - DiagStep;
                    Next -= Steps;
                }
            }

            Next = 0;
            while (To.X > 0 && To.X < Width - 1 && To.Y > 0 && To.Y < Height - 1)
            {
                To = To + OrthoStep;
                Next += OrthoSteps;
                if (Next * 2 >= Steps)
                {
                    To = To + DiagStep;
                    Next -= Steps;
                }
            }
        }

        /// <summary>
        /// Wears walls away at random. Each try picks an interior cell; a wall with at least two
        /// floor neighbours among its eight may turn to Floor. The roll range shrinks from 7 at two
        /// floors to 1 at eight, so walls more surrounded by floor erode more readily.
        /// </summary>
        protected void Erode(int Iterations)
        {
            for (var I = 0; I < Iterations; I++)
            {
                var X = Rng.GetInt(1, Width - 2);
                var Y = Rng.GetInt(1, Height - 2);

                if (Map.GetTile(X, Y) != Wall) continue;

                var Floors = 0;
                foreach (var Dir in Direction.All)
                {
                    if (Map.GetTile(X + Dir.X, Y + Dir.Y) == Floor) Floors++;
                }

                if (Floors < 2) continue;

                if (Rng.GetInt(9 - Floors) == 0)
                {
                    Map.SetTile(X, Y, Floor);
                }
            }
        }

        /// <summary>
        /// Finds every From tile with at least R1cutoff To tiles in its 3x3 block, then converts
        /// them in a second pass. Changes made in this call therefore do not cascade into other
        /// cells during the same call.
        /// </summary>
        protected void ErodeTiles(Tile From, Tile To, int R1cutoff)
        {
            var Erodables = new Grid<bool>(Width, Height);

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Map.GetTile(X, Y) == From && CountTiles(To, X, Y) >= R1cutoff)
                        Erodables[X, Y] = true;
                }
            }

            for (var Y = 1; Y < Height - 1; Y++)
            {
                for (var X = 1; X < Width - 1; X++)
                {
                    if (Erodables[X, Y])
                        Map.SetTile(X, Y, To);
                }
            }
        }

        /// <summary>
        /// Turns a wall into Unused when every in-bounds neighbour of its eight is Wall, Bridge or
        /// Unused. The scan writes in place, so cells already changed in this pass still count as
        /// allowed neighbours for later cells.
        /// </summary>
        protected void RemoveWalls()
        {
            for (var Y = 0; Y < Height; Y++)
            {
                for (var X = 0; X < Width; X++)
                {
                    if (Map.GetTile(X, Y) != Wall) continue;

                    var Remove = true;
                    foreach (var Dir in Direction.All)
                    {
                        if (!Map.IsInBounds(X + Dir.X, Y + Dir.Y)) continue;

                        var Tile = Map.GetTile(X + Dir.X, Y + Dir.Y);
                        if (Tile != Wall && Tile != Bridge && Tile != Unused)
                        {
                            Remove = false;
                            break;
                        }
                    }

                    if (Remove) Map.SetTile(X, Y, Unused);
                }
            }
        }

        /// <summary>
        /// Counts matches in the 3x3 block including the centre. Callers pass interior cells, so
        /// all nine reads stay on the map.
        /// </summary>
        protected int CountTiles(Tile Tile, int X, int Y)
        {
            var Count = 0;
            for (var DY = -1; DY <= 1; DY++)
            {
                for (var DX = -1; DX <= 1; DX++)
                {
                    if (Map.GetTile(X + DX, Y + DY) == Tile) Count++;
                }
            }

            return Count;
        }

        protected void Swap<T>(ref T Left, ref T Right)
        {
            var Tmp = Left;
            Left = Right;
            Right = Tmp;
        }

        protected int Sign(int Value)
        {
            if (Value > 0) return 1;
            if (Value < 0) return -1;
            return 0;
        }

        /// <summary>
        /// Rounds toward zero to even, then adds 1 for Odd. Odd(4) and Odd(5) are both 5, and
        /// Even(5) is 4. Because C# integer division truncates, Even(-3) is -2 and Odd(-3) is -1.
        /// </summary>
        protected int Odd(int Number) { return Number / 2 * 2 + 1; }
        protected int Even(int Number) { return Number / 2 * 2; }

        protected int LengthSquared(Point Vector) { return Vector.X * Vector.X + Vector.Y * Vector.Y; }

        /// <summary>
        /// Returns the cells from From to To, both included, stepping along the axis with the
        /// larger change and taking a side step whenever the accumulated error reaches half a step.
        /// (0,0) to (4,2) gives (0,0), (1,1), (2,1), (3,2), (4,2). With OrthogonalSteps, the cell
        /// before each side step is added too, here (1,0) and (3,1), so the line has no diagonal
        /// moves.
        /// </summary>
        protected List<Point> GetLine(Point From, Point To, bool OrthogonalSteps)
        {
            var Vector = To - From;

            var OrthoStep = new Point(Sign(Vector.X), 0);
            var DiagStep = new Point(0, Sign(Vector.Y));

            int Steps = Math.Abs(Vector.X), OrthoSteps = Math.Abs(Vector.Y);

            if (OrthoSteps > Steps)
            {
                Swap(ref Steps, ref OrthoSteps);
                Swap(ref OrthoStep, ref DiagStep);
            }

            var Line = new List<Point>();

            Point Pos = From;
            var Next = 0;

            do
            {
                Line.Add(Pos);
                if (Pos == To) break;
                Pos += OrthoStep;
                Next += OrthoSteps;
                if (Next * 2 >= Steps)
                {
                    if (OrthogonalSteps) Line.Add(Pos);
                    Pos += DiagStep;
                    Next -= Steps;
                }
            } while (true);

            return Line;
        }
    }

    /// <summary>
    /// Points the shared tile fields at cave tiles, so every inherited step works on dirt, cave
    /// wall and lava. Corridor is set to the same tile as Floor, so carved corridors look like cave
    /// floor.
    /// </summary>
    abstract class Caves : Generator
    {
        public Caves()
        {
            Floor = Tile.Dirt;
            Wall = Tile.CaveWall;
            Corridor = Tile.Dirt;
            Water = Tile.Lava;
        }

        /// <summary>
        /// Swapping Floor and Wall makes RemoveRegions flood the rock instead of the open space.
        /// With a roll threshold of 0, only rock masses under MinSize cells are filled, turned into
        /// cave floor, and the largest rock mass stays. Swapping back is needed, or later steps
        /// would treat rock as floor.
        /// </summary>
        protected void RemoveWallChunks(int MinSize = 10)
        {
            Swap(ref Floor, ref Wall);
            RemoveRegions(0, MinSize);
            Swap(ref Floor, ref Wall);
        }
    }

    sealed class BigCaves : Caves
    {
        /// <summary>
        /// Fills the map at 40% wall. It runs four smoothing passes that also seed rock in wide
        /// open areas, then three plain passes. It then calls RemoveRegions with a threshold of 100
        /// so only the largest cave is sure to survive, and clears small rock chunks.
        /// </summary>
        protected override void OnGenerate()
        {
            SetName("A big cave");

            Fill(40);

            for (var I = 0; I < 4; I++)
                Generation(5, 2);

            for (var I = 0; I < 3; I++)
                Generation(5);

            RemoveRegions(100, 0);
            RemoveWallChunks();
        }
    }

    sealed class ConnectedCaves : Caves
    {
        /// <summary>
        /// Fills denser, at 55% wall, and smooths as BigCaves does. Caves under 10 cells are filled
        /// in, the others are joined to the largest with corridors, and small rock chunks are
        /// cleared.
        /// </summary>
        protected override void OnGenerate()
        {
            SetName("Connected caves");

            Fill(55);

            for (var I = 0; I < 4; I++)
                Generation(5, 2);

            for (var I = 0; I < 3; I++)
                Generation(5);

            ConnectRegions(10, PathType.Corridor);
            RemoveWallChunks();
        }
    }

    sealed class CavesAndMazes : Caves
    {
        /// <summary>
        /// Smooths caves as ConnectedCaves does, then grows mazes through the remaining solid rock.
        /// Caves and maze sections are joined with corridors, and then dead ends in the maze are
        /// pruned.
        /// </summary>
        protected override void OnGenerate()
        {
            SetName("Caves and mazes");

            Fill(55);

            for (var I = 0; I < 4; I++)
                Generation(5, 2);

            for (var I = 0; I < 3; I++)
                Generation(5);

            var Maze = new List<Point>();

            // Seeds sit on odd coordinates, so the maze's two-cell steps keep passages on one
            // lattice with a wall between them.
            for (var Y = 1; Y < Height - 1; Y += 2)
            {
                for (var X = 1; X < Width - 1; X += 2)
                {
                    GrowMaze(Maze, X, Y, 35);
                }
            }

            // MinSize 0 means no region is filled in. Connecting before pruning lets
            // RemoveDeadEnds treat the new corridors as open neighbours, so maze passages they
            // reach are kept.
            ConnectRegions(0, PathType.Corridor);
            RemoveDeadEnds(Maze);
        }
    }
}
