using System;
using System.Collections.Generic;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    /// <summary>
    /// Builds the opus world: an overland map cut into a grid of sections joined to their
    /// neighbours, an underground map of the same size below it, and the side maps the builders
    /// add. Each section is handed to one builder in order of its distance from the origin.
    /// </summary>
    internal sealed partial class OpusMaker
    {
        public OpusMaker(Codex Codex, Generator Generator)
        {
            this.Codex = Codex;
            this.Generator = Generator;
            this.EvilCharacterList = new DistinctList<Character>();
            this.GoodCharacterList = new DistinctList<Character>();
            this.UniqueEntityList = new List<Entity>();
            this.ShopProbability = new Probability<Shop>();
            this.ShrineProbability = new Probability<Shrine>();
            this.BuildRecordDictionary = new Dictionary<string, BuildRecord>();
            this.OccupyList = new[]
            {
                new OpusOccupy("Rat Warren", Codex.Kinds.rodent, 0, 6),
                new OpusOccupy("Snake Den", Codex.Kinds.snake, 1),
                new OpusOccupy("Kobold Camp", Codex.Kinds.kobold, 0, 8),
                new OpusOccupy("Troll Bridge", Codex.Kinds.troll, 5),
            };
            // A corner has walls on two sides that meet and open floor on the other two.
            this.CornerList = new[]
            {
                new CornerPattern(new[] { Direction.Up, Direction.Left }, new[] { Direction.Down, Direction.Right }),
                new CornerPattern(new[] { Direction.Up, Direction.Right }, new[] { Direction.Down, Direction.Left }),
                new CornerPattern(new[] { Direction.Down, Direction.Left }, new[] { Direction.Up, Direction.Right }),
                new CornerPattern(new[] { Direction.Down, Direction.Right }, new[] { Direction.Up, Direction.Left }),
            };
            this.Pit = new PitBuilder(this);
            this.KoboldFort = new KoboldFortBuilder(this);
            this.Station = new StationBuilder(this);
        }

        public void Make()
        {
            var World = Generator.Adventure.World;

            // The station comes first, so each town can link its portal to one of its rooms.
            Station.Build();

            var MapSize = SectionSize * SectionCount + 2;
            var Site = World.AddSite(Generator.EscapedModuleTerm("Kaloi"));

            this.OverlandMap = World.AddMap(Generator.EscapedModuleTerm("Overland"), MapSize, MapSize);
            OverlandMap.SetDifficulty(1);
            OverlandMap.SetAtmosphere(Codex.Atmospheres.forest);
            Site.AddLevel(1, OverlandMap);

            this.UndergroundMap = World.AddMap(Generator.EscapedModuleTerm("Underground"), MapSize, MapSize);
            UndergroundMap.SetDifficulty(1);
            UndergroundMap.SetAtmosphere(Codex.Atmospheres.cavern);
            Site.AddLevel(2, UndergroundMap);

            var SectionList = LayoutSections(out var OriginSection, out var FinaleSection);

            var Origin = new OriginBuilder(this);
            var Finale = new FinaleBuilder(this);
            var Town = new TownBuilder(this);
            var Farm = new FarmBuilder(this);
            var Road = new RoadBuilder(this);
            var Vendor = new VendorBuilder(this);
            var Print = new PrintBuilder(this);
            var Ravine = new RavineBuilder(this);
            var Outpost = new OutpostBuilder(this);
            var Henge = new HengeBuilder(this);
            var Ruins = new RuinsBuilder(this);
            var Zoo = new ZooBuilder(this);
            var Ambush = new AmbushBuilder(this);
            var Nest = new NestBuilder(this);
            var DragonLair = new DragonLairBuilder(this);

            void Respite(OpusSection Section)
            {
                Road.Build(Section);

                Vendor.Build(Section.LargestClearing);

                if (Section.SmallestClearing != Section.LargestClearing)
                    Print.Build(Section.SmallestClearing);
            }

            // Nearer sections get the gentler builders; the list repeats if the grid is larger.
            var PlanArray = new Action<OpusSection>[]
            {
                Town.Build, Farm.Build, Respite, Ravine.Build, Outpost.Build, Henge.Build, Town.Build, Ruins.Build,
                Zoo.Build, Farm.Build, Ambush.Build, Nest.Build, Ravine.Build, Henge.Build, Outpost.Build, Town.Build,
                Ruins.Build, Zoo.Build, Ambush.Build, Nest.Build, DragonLair.Build, Henge.Build, DragonLair.Build
            };

            Origin.Build(OriginSection);

            var PlanIndex = 0;
            foreach (var Section in SectionList.Where(S => S != OriginSection && S != FinaleSection).OrderBy(S => S.Distance))
                PlanArray[PlanIndex++ % PlanArray.Length](Section);

            // The finale gathers every good and evil character made by the other builders.
            Finale.Build(FinaleSection);

            // The forest closes in around everything left open on the overland.
            RepairBoundary(OverlandMap, OverlandMap.Region, Codex.Barriers.tree, Codex.Grounds.dirt, false);
            foreach (var Square in OverlandMap.GetSquares().Where(S => S.Wall?.Barrier == Codex.Barriers.tree))
                Square.SetLit(true);

            Generator.RepairMap(OverlandMap, OverlandMap.Region);
            Generator.RepairMap(UndergroundMap, UndergroundMap.Region);

            foreach (var Section in SectionList)
            {
                AddSectionArea(OverlandMap, Section, Section.OverlandAreaName ?? "Wilderness");

                if (Section.UndergroundAreaName != null)
                    AddSectionArea(UndergroundMap, Section, Section.UndergroundAreaName);
            }
        }

        private Generator Generator { get; }
        private Codex Codex { get; }
        private Map OverlandMap { get; set; }
        private Map UndergroundMap { get; set; }
        private Square FinaleSquare { get; set; }
        private DistinctList<Character> EvilCharacterList { get; }
        private DistinctList<Character> GoodCharacterList { get; }
        private List<Entity> UniqueEntityList { get; }
        private Probability<Shop> ShopProbability { get; }
        private Probability<Shrine> ShrineProbability { get; }
        private IReadOnlyList<OpusOccupy> OccupyList { get; }
        private IReadOnlyList<CornerPattern> CornerList { get; }
        private Dictionary<string, BuildRecord> BuildRecordDictionary { get; }
        private PitBuilder Pit { get; }
        private KoboldFortBuilder KoboldFort { get; }
        private StationBuilder Station { get; }

        /// <summary>
        /// Cuts the overland map into sections, joins them along a random spanning tree with a few
        /// extra links, measures each section's distance from a random origin, marks the way to the
        /// farthest section (the finale) as critical, and carves clearings, openings and paths.
        /// </summary>
        private IReadOnlyList<OpusSection> LayoutSections(out OpusSection OriginSection, out OpusSection FinaleSection)
        {
            var SectionGrid = new OpusSection[SectionCount, SectionCount];
            for (var Column = 0; Column < SectionCount; Column++)
            {
                for (var Row = 0; Row < SectionCount; Row++)
                {
                    var Left = 1 + Column * SectionSize;
                    var Top = 1 + Row * SectionSize;

                    SectionGrid[Column, Row] = new OpusSection(new Region(Left, Top, Left + SectionSize - 1, Top + SectionSize - 1));
                }
            }

            var SectionList = SectionGrid.Cast<OpusSection>().ToArray();

            IEnumerable<OpusSection> Neighbours(OpusSection Section)
            {
                var Column = (Section.Region.Left - 1) / SectionSize;
                var Row = (Section.Region.Top - 1) / SectionSize;

                if (Column > 0)
                    yield return SectionGrid[Column - 1, Row];
                if (Column < SectionCount - 1)
                    yield return SectionGrid[Column + 1, Row];
                if (Row > 0)
                    yield return SectionGrid[Column, Row - 1];
                if (Row < SectionCount - 1)
                    yield return SectionGrid[Column, Row + 1];
            }

            bool IsJoined(OpusSection A, OpusSection B) => A.Joins.Any(J => J.Section == B);

            void JoinSections(OpusSection A, OpusSection B)
            {
                // A three-square opening across the shared border, away from the corners.
                Region JoinRegion;
                if (A.Region.Top == B.Region.Top)
                {
                    var Border = Math.Max(A.Region.Left, B.Region.Left);
                    var Y = RandomSupport.NextRange(A.Region.Top + 5, A.Region.Bottom - 5);
                    JoinRegion = new Region(Border - 2, Y - 1, Border + 1, Y + 1);
                }
                else
                {
                    var Border = Math.Max(A.Region.Top, B.Region.Top);
                    var X = RandomSupport.NextRange(A.Region.Left + 5, A.Region.Right - 5);
                    JoinRegion = new Region(X - 1, Border - 2, X + 1, Border + 1);
                }

                A.Joins.Add(new OpusJoin(B, JoinRegion));
                B.Joins.Add(new OpusJoin(A, JoinRegion));
            }

            OriginSection = SectionList.GetRandom();

            // Depth-first walk from the origin: every section joins the tree once.
            var VisitSet = new HashSet<OpusSection> { OriginSection };
            var VisitStack = new Stack<OpusSection>();
            VisitStack.Push(OriginSection);
            while (VisitStack.Count > 0)
            {
                var NextSection = Neighbours(VisitStack.Peek()).Where(S => !VisitSet.Contains(S)).GetRandomOrNull();
                if (NextSection == null)
                {
                    VisitStack.Pop();
                }
                else
                {
                    JoinSections(VisitStack.Peek(), NextSection);
                    VisitSet.Add(NextSection);
                    VisitStack.Push(NextSection);
                }
            }

            // A few loops, so there is more than one way between most sections.
            foreach (var LoopIndex in NumberHelper.NumberSeries(SectionList.Length / 5))
            {
                var LoopSection = SectionList.GetRandom();
                var LoopNeighbour = Neighbours(LoopSection).Where(S => !IsJoined(LoopSection, S)).GetRandomOrNull();
                if (LoopNeighbour != null)
                    JoinSections(LoopSection, LoopNeighbour);
            }

            // Breadth-first distances through the joins.
            foreach (var Section in SectionList)
                Section.Distance = -1;
            OriginSection.Distance = 0;
            var DistanceQueue = new Queue<OpusSection>();
            DistanceQueue.Enqueue(OriginSection);
            while (DistanceQueue.Count > 0)
            {
                var Section = DistanceQueue.Dequeue();

                foreach (var Join in Section.Joins.Where(J => J.Section.Distance < 0))
                {
                    Join.Section.Distance = Section.Distance + 1;
                    DistanceQueue.Enqueue(Join.Section);
                }
            }

            FinaleSection = SectionList.LastByOrder(S => S.Distance);

            var CriticalSection = FinaleSection;
            CriticalSection.Critical = true;
            while (CriticalSection != OriginSection)
            {
                CriticalSection = CriticalSection.Joins.Select(J => J.Section).First(S => S.Distance == CriticalSection.Distance - 1);
                CriticalSection.Critical = true;
            }

            foreach (var Section in SectionList)
            {
                // The finale holds one clearing wide enough for its arena.
                if (Section == FinaleSection)
                {
                    Section.Clearings.Add(new OpusClearing(Section, new Circle(Section.Region.Midpoint(), SectionSize / 2 - 4)));
                }
                else
                {
                    foreach (var ClearingIndex in NumberHelper.NumberSeries(RandomSupport.NextRange(2, 4)))
                    {
                        for (var TryIndex = 0; TryIndex < 10; TryIndex++)
                        {
                            var Radius = RandomSupport.NextRange(3, 7);
                            var X = RandomSupport.NextRange(Section.Region.Left + 2 + Radius, Section.Region.Right - 2 - Radius);
                            var Y = RandomSupport.NextRange(Section.Region.Top + 2 + Radius, Section.Region.Bottom - 2 - Radius);

                            // Clearings keep at least one square between their rims.
                            if (Section.Clearings.All(C => Math.Sqrt((C.Circle.X - X) * (C.Circle.X - X) + (C.Circle.Y - Y) * (C.Circle.Y - Y)) > C.Circle.Radius + Radius + 1))
                            {
                                Section.Clearings.Add(new OpusClearing(Section, new Circle(X, Y, Radius)));
                                break;
                            }
                        }
                    }
                }

                void Carve(IEnumerable<Square> SquareSet)
                {
                    foreach (var Square in SquareSet)
                    {
                        Generator.PlaceFloor(Square, Codex.Grounds.dirt);
                        Square.SetLit(true);
                    }
                }

                Square CentreSquare(OpusClearing Clearing) => OverlandMap[Clearing.Circle.X, Clearing.Circle.Y];

                foreach (var Clearing in Section.Clearings)
                    Carve(OverlandMap.GetCircleInnerSquares(Clearing.Circle));

                // Each clearing is linked to the nearest one before it, so all are connected.
                foreach (var Clearing in Section.Clearings.Skip(1))
                {
                    var LinkClearing = Section.Clearings.TakeWhile(C => C != Clearing).FirstByOrder(C => C.Circle.Origin.ManhattanDistance(Clearing.Circle.Origin));

                    Carve(DeviatingPath(CentreSquare(Clearing), CentreSquare(LinkClearing), Section.Region.Reduce(1)));
                }

                // Each opening is linked to the nearest clearing of this section.
                foreach (var Join in Section.Joins)
                {
                    Carve(OverlandMap.GetSquares(Join.Region));

                    var JoinSquare = OverlandMap[Join.Region.Midpoint()];
                    var JoinClearing = Section.Clearings.FirstByOrder(C => C.Circle.Origin.ManhattanDistance(JoinSquare.Point));

                    Carve(DeviatingPath(JoinSquare, CentreSquare(JoinClearing), Section.Region.Reduce(1)));
                }
            }

            return SectionList;
        }

        /// <summary>
        /// Gathers the zones inside the section that have no area yet into an area at the
        /// section's difficulty. RepairMap has already put every square that is not void in a zone.
        /// </summary>
        private void AddSectionArea(Map Map, OpusSection Section, string Name)
        {
            var SectionArea = Map.AddArea(Generator.EscapedModuleTerm(Name));
            SectionArea.SetDifficulty(Section.MaximumDifficulty);

            foreach (var Zone in Map.Zones.Where(Z => Z.Area == null && Z.Squares.Count > 0 && Z.Squares[0].IsRegion(Section.Region)).ToArray())
                SectionArea.AddZone(Zone);
        }

        /// <summary>
        /// Walls every empty square in the region that touches open floor. With RepairFloors the
        /// new walls stand on the given ground.
        /// </summary>
        private void RepairBoundary(Map Map, Region Region, Barrier Barrier, Ground Ground, bool RepairFloors)
        {
            foreach (var Square in Map.GetSquares(Region).Where(S => S.IsVoid() && S.GetAdjacentSquares().Any(A => A.Floor != null && A.Wall == null)).ToArray())
            {
                if (RepairFloors)
                    Generator.PlaceFloor(Square, Ground);

                Generator.PlaceSolidWall(Square, Barrier, WallSegment.Auto);
            }
        }

        /// <summary>
        /// Lays the ground on every empty square of the region, so a structure stands in open
        /// ground.
        /// </summary>
        private void RepairVeranda(Map Map, Region Region, Ground Ground, bool IsLit)
        {
            foreach (var Square in Map.GetSquares(Region).Where(S => S.IsVoid()))
            {
                Generator.PlaceFloor(Square, Ground);
                Square.SetLit(IsLit);
            }
        }

        /// <summary>
        /// Fills the empty squares of the region that lie between walls on a horizontal and a
        /// vertical side, closing the diagonal gaps in the wall lines.
        /// </summary>
        private void RepairGaps(Map Map, Region Region, Barrier Barrier, bool IsLit)
        {
            bool IsWall(Square Square) => Square?.Wall != null;

            foreach (var Square in Map.GetSquares(Region).Where(S => S.IsVoid() && (IsWall(S.Adjacent(Direction.Left)) || IsWall(S.Adjacent(Direction.Right))) && (IsWall(S.Adjacent(Direction.Up)) || IsWall(S.Adjacent(Direction.Down)))).ToArray())
            {
                Generator.PlaceSolidWall(Square, Barrier, WallSegment.Auto);
                Square.SetLit(IsLit);
            }
        }

        /// <summary>
        /// Joins every open square of the set to the connect square: while some are out of reach,
        /// the shortest way through walls from the reached squares to the nearest of them is found
        /// and each closed square on it is handed to the punch action, which opens it.
        /// </summary>
        private void ConnectSquares(IEnumerable<Square> SquareSet, Square ConnectSquare, Action<Square> PunchAction)
        {
            static bool IsOpen(Square Square) => Square.Floor != null && (Square.Wall == null || !Square.Wall.IsPhysical());

            var RemainSet = SquareSet.Where(IsOpen).ToHashSet();

            while (RemainSet.Count > 0)
            {
                var ReachSet = new HashSet<Square>();
                ConnectSquare.FloodNeighbour(S => IsOpen(S) && ReachSet.Add(S));

                RemainSet.RemoveWhere(S => ReachSet.Contains(S) || !IsOpen(S));
                if (RemainSet.Count == 0 || ReachSet.Count == 0)
                    break;

                // Breadth-first from the reached squares through anything but the void.
                var FromDictionary = ReachSet.ToDictionary(S => S, S => (Square)null);
                var SearchQueue = new Queue<Square>(ReachSet);
                Square FoundSquare = null;
                while (FoundSquare == null && SearchQueue.Count > 0)
                {
                    var SearchSquare = SearchQueue.Dequeue();

                    foreach (var NextSquare in SearchSquare.GetNeighbourSquares().Where(S => !S.IsVoid() && !FromDictionary.ContainsKey(S)))
                    {
                        FromDictionary.Add(NextSquare, SearchSquare);

                        if (RemainSet.Contains(NextSquare))
                        {
                            FoundSquare = NextSquare;
                            break;
                        }

                        SearchQueue.Enqueue(NextSquare);
                    }
                }

                if (FoundSquare == null)
                    break;

                for (var PathSquare = FromDictionary[FoundSquare]; !ReachSet.Contains(PathSquare); PathSquare = FromDictionary[PathSquare])
                {
                    if (!IsOpen(PathSquare))
                        PunchAction(PathSquare);
                }

                // Dropped either way, so a punch that leaves its square closed cannot loop forever.
                RemainSet.Remove(FoundSquare);
            }
        }

        /// <summary>
        /// Hides up to the given number of mimics among the squares, each disguised by the
        /// generator as an item.
        /// </summary>
        private void PlaceMimics(OpusSection Section, IEnumerable<Square> SquareSet, int Amount)
        {
            var MimicArray = Codex.Entities.List.Where(E => E.IsMimicking() && E.Difficulty <= Section.MaximumDifficulty).ToArray();

            if (MimicArray.Length > 0)
            {
                foreach (var MimicSquare in RandomSupport.EnumerateRandom(SquareSet.Where(Generator.CanPlaceCharacter)).Take(Amount))
                    Generator.PlaceCharacter(MimicSquare, MimicArray.GetRandom());
            }
        }

        private const int SectionSize = 24;
        private const int SectionCount = 5;

        private sealed class CornerPattern
        {
            public CornerPattern(Direction[] Closed, Direction[] Open)
            {
                this.Closed = Closed;
                this.Open = Open;
            }

            public Direction[] Closed { get; }
            public Direction[] Open { get; }
        }
    }
}
