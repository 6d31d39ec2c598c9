/*
 * Builds parts of a generated adventure for the opus maker from nested builder classes and shared
 * helpers. OriginBuilder sets up the overland clearing, the underground start chamber and the
 * characters there. StationBuilder lays out a sealed five-hub station map whose hubs are later
 * linked one at a time to town portals. The remaining helpers carve tunnels along stepped paths,
 * find enclosed or unreachable floor, group random boxes into one overlapping cluster, and draw
 * shops and shrines by rarity. In DEBUG builds each builder reports its timing through PostBuild
 * into a per-name record.
 */
using Inv;
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        #region Subtypes

        /// <summary>
        /// Holds the timings gathered for one builder name; PostBuild appends one entry to
        /// ElapsedMSList per completed BuildStart/BuildStop pair.
        /// </summary>
        private sealed class BuildRecord
        {
            internal BuildRecord(string Name)
            {
                this.Name = Name;
                this.ElapsedMSList = new List<long>();
            }

            public readonly string Name;
            public readonly List<long> ElapsedMSList;
        }

        /// <summary>
        /// Shared base for builders, copying the maker's Codex and Generator so subclasses can
        /// reach them directly.
        /// </summary>
        private abstract class Builder
        {
            public Builder(OpusMaker Maker)
            {
                // The record name is the runtime type's name cut at "Builder", so each subclass
                // gets its own timing entry in PostBuild.
                this.Name = StringHelper.ExcludeAfter(this.GetType().Name, "Builder");
                this.Maker = Maker;
                this.Codex = Maker.Codex;
                this.Generator = Maker.Generator;
            }

            /// <summary>
            /// Marked Conditional("DEBUG"), so calls to it are removed in other builds and no
            /// timing is recorded there; it must be paired with BuildStop, and starting twice
            /// throws.
            /// </summary>
            [Conditional("DEBUG")]
            protected void BuildStart()
            {
                if (Stopwatch.IsRunning)
                    throw new Exception("Stopwatch cannot be started if it is already running.");

                Stopwatch.Restart();
            }

            /// <summary>
            /// Also DEBUG-only; throws unless BuildStart ran first, then hands the elapsed
            /// milliseconds to the maker under this builder's Name.
            /// </summary>
            [Conditional("DEBUG")]
            protected void BuildStop()
            {
                if (!Stopwatch.IsRunning)
                    throw new Exception($"Stopwatch cannot be stopped unless it is running.");

                Stopwatch.Stop();

                Maker.PostBuild(Name, Stopwatch.ElapsedMilliseconds);
            }

            public readonly string Name;
            protected readonly OpusMaker Maker;
            protected readonly Generator Generator;
            protected readonly Codex Codex;
            private readonly Stopwatch Stopwatch = new Stopwatch();
        }

        private sealed class OriginBuilder : Builder
        {
            public OriginBuilder(OpusMaker Maker) : base(Maker)
            {
            }

            /// <summary>
            /// Both ladder squares come from the section's smallest clearing: the underground
            /// square from the full clearing circle and the overland square from the same circle
            /// reduced by one.
            /// </summary>
            public void Build(OpusSection Section)
            {
                Section.UndergroundAreaName = "Rebirth";

                var OverlandMap = Maker.OverlandMap;
                var UndergroundMap = Maker.UndergroundMap;

                OpusClearing Clearing = Section.SmallestClearing;
                var ClearingCircle = Clearing.Circle;
                var CentreCircle = Clearing.Circle.Reduce(1);

                var UndergroundSquare = UndergroundMap[ClearingCircle.X, ClearingCircle.Y];
                // The underground level gets only its first transition and the overland level only
                // its second, with null for the other slot.
                UndergroundMap.Level.SetTransitions(UndergroundSquare, null);

                var OverlandSquare = OverlandMap[CentreCircle.X, CentreCircle.Y];
                OverlandMap.Level.SetTransitions(null, OverlandSquare);

                var OverlandZone = OverlandMap.AddZone();
                OverlandZone.SetSpawnRestricted(true);
                // Covers the whole clearing, inner squares plus the outer ring, but only squares
                // that already have a floor are zoned and regrassed.
                foreach (var Square in OverlandMap.GetCircleInnerSquares(ClearingCircle).Union(OverlandMap.GetCircleOuterSquares(ClearingCircle)))
                {
                    if (Square.Floor != null)
                    {
                        OverlandZone.AddSquare(Square);
                        Generator.ReplaceFloor(Square, Codex.Grounds.grass);
                    }
                }
                OverlandZone.SetLit(true);

                // Done after the grass loop so the ladder square ends up cave floor rather than
                // grass.
                Generator.ReplaceFloor(OverlandSquare, Codex.Grounds.cave_floor);

                var UndergroundZone = UndergroundMap.AddZone();
                UndergroundZone.SetSpawnRestricted(true);
                // Underground, only empty squares are carved, so existing floor is left alone; the
                // inner area becomes cave floor and the outer ring becomes permanent cave wall.
                foreach (var Square in UndergroundMap.GetCircleInnerSquares(CentreCircle))
                {
                    if (Square.Floor == null)
                    {
                        UndergroundZone.AddSquare(Square);
                        Generator.PlaceFloor(Square, Codex.Grounds.cave_floor);
                    }
                }
                foreach (var Square in UndergroundMap.GetCircleOuterSquares(CentreCircle))
                {
                    if (Square.Floor == null)
                    {
                        UndergroundZone.AddSquare(Square);
                        Generator.PlacePermanentWall(Square, Codex.Barriers.cave_wall, WallSegment.None);
                    }
                }
                UndergroundZone.SetLit(true);

                // The underground ladder square is grass, mirroring the overland ladder square
                // being cave floor.
                Generator.ReplaceFloor(UndergroundSquare, Codex.Grounds.grass);

                Generator.PlacePassage(OverlandSquare, Codex.Portals.wooden_ladder_down, UndergroundSquare);
                Generator.PlacePassage(UndergroundSquare, Codex.Portals.wooden_ladder_up, OverlandSquare);

                // Falls back to the ladder square itself when it has no neighbours.
                var SarcophagusSquare = UndergroundSquare.GetNeighbourSquares().GetRandomOrNull() ?? UndergroundSquare;

                Generator.PlaceFixture(SarcophagusSquare, Codex.Features.sarcophagus, Codex.Sanctities.Cursed, false, true);

                Generator.StartSquare(SarcophagusSquare);

                // The Oracle stands one step past the ladder, on the side away from the
                // sarcophagus; for example, a sarcophagus west of the ladder gives a direction of
                // east, so the Oracle is one square east of the ladder.
                var OracleSquare = UndergroundSquare.Adjacent(SarcophagusSquare.AsDirection(UndergroundSquare), 1);
                var Oracle = Maker.NewGoodCharacter(OracleSquare, Maker.SelectUniqueEntity(Codex.Entities.Oracle));
                Generator.ResidentSquare(Oracle, OracleSquare);
                Generator.PlaceCharacter(OracleSquare, Oracle);

                // The same offset is applied to the overland ladder square, so Mortimer's spot
                // lines up with the Oracle's.
                var MortimerSquare = OverlandSquare.Adjacent(SarcophagusSquare.AsDirection(UndergroundSquare), 1);
                var Mortimer = Maker.NewGoodCharacter(MortimerSquare, Maker.SelectUniqueEntity(Codex.Entities.Assassin_Mortimer));

                Generator.NewParty(Oracle).AddAlly(Mortimer);

                // When the Oracle is killed, the script transports Mortimer to MortimerSquare.
                Oracle.InsertScript().Killed.Sequence.Add(Codex.Tricks.transport_candidate).SetCharacter(Mortimer).SetTarget(MortimerSquare);
            }
        }

        private sealed class StationBuilder : Builder
        {
            public StationBuilder(OpusMaker Maker) : base(Maker)
            {
                // Capacity matches StationCount because Build adds exactly one connect square per
                // hub.
                this.ConnectList = new DistinctList<Square>(StationCount);
            }

            /// <summary>
            /// Must run before ConnectTownPortal, which consumes the hub squares collected here.
            /// </summary>
            public void Build()
            {
                var AreaName = Generator.EscapedModuleTerm("Station");

                var StationSite = Generator.Adventure.World.AddSite(AreaName);
                var StationMap = Generator.Adventure.World.AddMap(AreaName, StationSize, StationSize);

                // Lights a radius-one circle of dirt and records its origin as a connect point, so
                // the order of PlaceHub calls sets the order portals are later assigned.
                void PlaceHub(Inv.Circle Circle)
                {
                    foreach (var Square in StationMap.GetCircleInnerSquares(Circle))
                    {
                        Square.SetLit(true);
                        Generator.PlaceFloor(Square, Codex.Grounds.dirt);
                    }

                    ConnectList.Add(StationMap[Circle.Origin]);
                }

                StationMap.SetDifficulty(0);
                StationMap.SetSealed(true);
                StationMap.SetTerminal(true);
                StationMap.SetAtmosphere(Codex.Atmospheres.civilisation);
                StationSite.AddLevel(1, StationMap);

                var StationCenter = StationMap.Midpoint;
                var CenterCircle = new Inv.Circle(StationCenter.Point, 1);
                // The first outer hub sits straight up from the centre, one radius plus two rows
                // above it, which is three rows above the centre point.
                var HubSquare = StationMap[CenterCircle.Origin.X, CenterCircle.Origin.Y - CenterCircle.Radius - 2];

                // Runs StationCount - 1 = 4 times, rotating the first hub by 0, 90, 180 and 270
                // degrees around the centre, so the outer hubs sit above, beside and below the
                // middle; the fifth hub is the centre itself.
                for (var i = 0; i < StationCount - 1; i++)
                {
                    var Angle = i * StationAngle;

                    var HubCircleSquare = HubSquare.Rotate(StationCenter.Point, Angle);

                    var HubCircle = new Inv.Circle(HubCircleSquare.Point, 1);

                    PlaceHub(HubCircle);
                }

                PlaceHub(CenterCircle);

                // Closes the carved hubs with cave walls across the whole map region.
                Maker.RepairBoundary(StationMap, StationMap.Region, Codex.Barriers.cave_wall, Codex.Grounds.dirt, RepairFloors: true);

                // Each hub, with its ring, gets its own lit zone that bars access and spawning.
                foreach (var ConnectSquare in ConnectList)
                {
                    var ConnectCircle = new Inv.Circle(ConnectSquare.Point, 1);
                    var ConnectZone = StationMap.AddZone();
                    ConnectZone.SetLit(true);
                    ConnectZone.SetAccessRestricted(true);
                    ConnectZone.SetSpawnRestricted(true);
                    foreach (var Square in StationMap.GetCircleOuterSquares(ConnectCircle))
                        ConnectZone.AddSquare(Square);
                    foreach (var Square in StationMap.GetCircleInnerSquares(ConnectCircle))
                        ConnectZone.AddSquare(Square);
                }

                var StationArea = StationMap.AddArea(AreaName);
                StationArea.AddMapZones();
            }

            /// <summary>
            /// Each call takes the next hub in ConnectList order, so at most StationCount calls can
            /// be served after Build.
            /// </summary>
            public void ConnectTownPortal(Square PortalSquare, Barrier TownBarrier, Ground TownGround)
            {
                var Square = ConnectList[ConnectIndex++];
                var ConnectCircle = new Inv.Circle(Square.Point, 1);

                Generator.ReplaceFloor(PortalSquare, TownGround);
                Generator.PlacePassage(PortalSquare, Codex.Portals.transportal, null);
                // The passage has no fixed destination; the trigger's connecting_portal trick
                // carries the hub square as its target instead.
                PortalSquare.InsertTrigger().Add(Delay.Zero, Codex.Tricks.connecting_portal).SetTarget(Square);

                // Reskins the hub's existing ring walls and inner floors with the town's barrier
                // and ground, and the map is repaired afterwards to fit the changed squares.
                foreach (var OuterSquare in Square.Map.GetCircleOuterSquares(ConnectCircle).Where(S => S.Wall != null))
                    Generator.ReplaceWall(OuterSquare, TownBarrier);

                foreach (var InnerSquare in Square.Map.GetCircleInnerSquares(ConnectCircle).Where(S => S.Floor != null))
                    Generator.ReplaceFloor(InnerSquare, TownGround);

                Generator.RepairMap(Square.Map, Square.Map.Region);
            }

            private const int StationCount = 5;
            private const int StationSize = 11;
            /// <summary>
            /// Multiplied by the loop index in Build to spread the four outer hubs evenly around
            /// the centre.
            /// </summary>
            private const int StationAngle = 90;

            private readonly DistinctList<Square> ConnectList;
            /// <summary>
            /// Index of the next unused hub in ConnectList, advanced by each ConnectTownPortal
            /// call.
            /// </summary>
            private int ConnectIndex;
        }

        private sealed partial class AmbushBuilder : Builder
        {
            public AmbushBuilder(OpusMaker Maker) : base(Maker)
            {
            }
        }

        /// <summary>
        /// Hands out variants in a cycle, in the given order or in an order shuffled once at
        /// construction.
        /// </summary>
        private sealed class Variance<T>
        {
            public Variance(params T[] VariantArray) : this(false, VariantArray)
            {
            }

            public Variance(bool Sequential, params T[] VariantArray)
            {
                this.VariantList = Sequential ? VariantArray : VariantArray.EnumerateRandom();
            }

            public IReadOnlyList<T> List => VariantList;

            /// <summary>
            /// Wraps back to the first entry after the last; with A, B, C the calls give A, B, C,
            /// A. At least one variant is needed, since the list is indexed without a check.
            /// </summary>
            public T NextVariant()
            {
                var Result = VariantList[VariantIndex];

                VariantIndex++;

                if (VariantIndex >= VariantList.Count)
                    VariantIndex = 0;

                return Result;
            }

            private readonly IReadOnlyList<T> VariantList;
            private int VariantIndex;
        }
        #endregion

        /// <summary>
        /// Overall only one room in 25 gets anything; for example a statue needs both the 1 in 25
        /// and the 1 in 12 rolls, a 1 in 300 chance.
        /// </summary>
        void PlaceRoomBoulders(IReadOnlyList<Square> SquareList)
        {
            if (Chance.OneIn25.Hit())
            {
                var BoulderSquare = SquareList.Where(Generator.CanPlaceBoulder).GetRandomOrNull();

                if (BoulderSquare != null)
                {
                    // Skips the square if any compass neighbour holds a door, so doorways stay
                    // clear.
                    if (!BoulderSquare.GetCompassSquares().Any(S => S.Door != null))
                    {
                        if (Chance.OneIn12.Hit())
                            Generator.PlaceBoulder(BoulderSquare, Codex.Blocks.statue);
                        else if (Chance.OneIn3.Hit())
                            Generator.PlaceBoulder(BoulderSquare, Codex.Blocks.wooden_barrel);
                        else
                        {
                            // Uses the block tied to the square's floor ground, and falls back to
                            // a stone boulder when there is no floor or no such block.
                            Generator.PlaceBoulder(BoulderSquare, BoulderSquare.Floor?.Ground.Block ?? Codex.Blocks.stone_boulder);

                            if (!BoulderSquare.HasAssets())
                            {
                                // Counts walls and void among the adjacent squares; with five or
                                // more, the boulder is tucked into a nook and an asset appears 1
                                // in 2, otherwise only 1 in 5.
                                if (BoulderSquare.GetAdjacentSquares().Count(S => S.Wall != null || S.Floor == null) >= 5)
                                {
                                    if (Chance.OneIn2.Hit())
                                        Generator.PlaceRandomAsset(BoulderSquare);
                                }
                                else if (Chance.OneIn5.Hit())
                                    Generator.PlaceRandomAsset(BoulderSquare);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the floor squares inside the region that a flood from ReachSquare cannot reach.
        /// </summary>
        private IEnumerable<Square> FindUnreachableSquares(Map ReachMap, Region ReachRegion, Square ReachSquare)
        {
            var SpaceSet = ReachMap.GetSquares(ReachRegion).Where(S => S.Floor != null).ToHashSetX();
            var PathSet = new HashSet<Square>();

            ReachSquare.FloodNeighbour(Square =>
            {
                // Returning the result of PathSet.Add stops the flood at squares already visited,
                // and the SpaceSet check keeps it inside the region and on floor.
                if (Square.Floor != null && SpaceSet.Contains(Square))
                    return PathSet.Add(Square);
                else
                    return false;
            });

            return SpaceSet.Except(PathSet);
        }

        /// <summary>
        /// Finds rectangular floor areas fully enclosed by walls, starting from each top-left
        /// corner, meaning a floor square with walls to its left, above, and above-left.
        /// </summary>
        private IEnumerable<Region> ScanBoundedRegions(Map ScanMap, Region ScanRegion)
        {
            static bool Permit(Square Square) => Square.Floor != null;
            static bool Block(Square Square) => Square.Wall != null;

            foreach (var CornerSquare in ScanMap.GetSquares(ScanRegion).Where(Permit).Where(S => Block(S.Adjacent(Direction.Left)) && Block(S.Adjacent(Direction.Up)) && Block(S.Adjacent(Direction.UpLeft))))
            {
                var ColumnLeft = CornerSquare.X;
                var RowTop = CornerSquare.Y;

                var ColumnRight = ColumnLeft + 1;
                var RowBottom = RowTop;

                // Grows right along the top row while floor continues, then steps back to the last
                // floor column.
                while (Permit(ScanMap[ColumnRight, RowBottom]))
                    ColumnRight++;

                ColumnRight -= 1;

                // Then grows down one row at a time while the whole row across that width is
                // floor, and steps back to the last full row.
                while (ScanMap.GetSquares(new Region(ColumnLeft, RowBottom, ColumnRight, RowBottom)).All(Permit))
                    RowBottom++;

                RowBottom -= 1;

                // For example, a corner at (3,2) with floor to column 7 and full rows to 5 gives
                // (3,2)-(7,5), expanded to (2,1)-(8,6); it is yielded only if every frame square
                // of that larger box is wall.
                var WallRegion = new Region(ColumnLeft, RowTop, ColumnRight, RowBottom).Expand(1);

                if (ScanMap.GetFrameSquares(WallRegion).All(Block))
                    yield return WallRegion;
            }
        }

        /// <summary>
        /// Keeps generating boxes until all of them form a single group where each box overlaps at
        /// least one other, and returns that group.
        /// </summary>
        private HashSet<Region> RandomConnectedRegions(int GenerateCount, Func<Region> GenerateFunc)
        {
            var ConnectedRegionsList = new DistinctList<HashSet<Region>>(capacity: 1);
            var BoxRegionList = new DistinctList<Region>(capacity: GenerateCount);

            do
            {
                foreach (var i in NumberHelper.NumberSeries(GenerateCount))
                {
                    // Up to four attempts are made for each box to get one not already in the
                    // list; if all four repeat, that box is skipped, so fewer than GenerateCount
                    // may be added.
                    for (var OverlapCount = 0; OverlapCount <= 3; OverlapCount++)
                    {
                        var BoxRegion = GenerateFunc();

                        if (!BoxRegionList.Contains(BoxRegion))
                        {
                            BoxRegionList.Add(BoxRegion);
                            break;
                        }
                    }
                }

                // Splits the boxes into overlap groups: Scan takes the first remaining box and
                // recursively pulls in every box that intersects one already in the set, removing
                // each from BoxRegionList as it goes.
                while (BoxRegionList.Count > 0)
                {
                    var ScanSet = new HashSet<Region>();

                    void Scan(Region ScanRegion)
                    {
                        if (ScanSet.Add(ScanRegion))
                        {
                            BoxRegionList.Remove(ScanRegion);

                            foreach (var SelectRegion in BoxRegionList.Where(R => ScanRegion.Intersects(R)).ToArray())
                                Scan(SelectRegion);
                        }
                    }

                    Scan(BoxRegionList[0]);

                    ConnectedRegionsList.Add(ScanSet);
                }

                ConnectedRegionsList.SelectMany(S => S).Duplicates().ToArray();

                // With several groups, only the largest is kept, returned to BoxRegionList, and
                // the next pass generates as many new boxes as the other groups held, then
                // regroups everything.
                if (ConnectedRegionsList.Count > 1)
                {
                    ConnectedRegionsList.Sort((A, B) => B.Count.CompareTo(A.Count));

                    BoxRegionList.AddRange(ConnectedRegionsList[0]);

                    GenerateCount = ConnectedRegionsList.Skip(1).Sum(S => S.Count);

                    ConnectedRegionsList.Clear();
                }

            } while (ConnectedRegionsList.Count != 1);

            return ConnectedRegionsList.Single();
        }

        /// <summary>
        /// Yields a four-way stepped path from source to target, including both ends, and stops
        /// early if a step leaves the map.
        /// </summary>
        private IEnumerable<Square> WalkingPath(Square SourceSquare, Square TargetSquare)
        {
            var WalkSquare = SourceSquare;

            if (WalkSquare != null)
                yield return WalkSquare;

            // Chosen once per path: normally all horizontal steps come first, but with vertical
            // bias the vertical steps come first; for example, an offset of (3,-2) gives three
            // right then two up, or two up then three right.
            var BiasVertical = Chance.OneIn2.Hit();

            while (WalkSquare != null && WalkSquare != TargetSquare)
            {
                var Offset = WalkSquare.AsOffset(TargetSquare);

                var Left = Offset.X < 0;
                var Right = Offset.X > 0;
                var Up = Offset.Y < 0;
                var Down = Offset.Y > 0;

                if (BiasVertical && (Up || Down) && (Left || Right))
                {
                    Right = false;
                    Left = false;
                }

                if (Left)
                    WalkSquare = WalkSquare.Adjacent(Direction.Left);
                else if (Right)
                    WalkSquare = WalkSquare.Adjacent(Direction.Right);
                else if (Up)
                    WalkSquare = WalkSquare.Adjacent(Direction.Up);
                else if (Down)
                    WalkSquare = WalkSquare.Adjacent(Direction.Down);

                if (WalkSquare != null)
                    yield return WalkSquare;
            }
        }

        /// <summary>
        /// Like WalkingPath, but each step may wander, while sidesteps stay within
        /// ConstraintRegion.
        /// </summary>
        private IEnumerable<Square> DeviatingPath(Square SourceSquare, Square TargetSquare, Region ConstraintRegion)
        {
            var DeviateSquare = SourceSquare;

            if (DeviateSquare != null)
                yield return DeviateSquare;

            while (DeviateSquare != null && DeviateSquare != TargetSquare)
            {
                var Offset = DeviateSquare.AsOffset(TargetSquare);

                var Left = Offset.X < 0;
                var Right = Offset.X > 0;
                var Up = Offset.Y < 0;
                var Down = Offset.Y > 0;

                // When the target is off both axes, a coin flip decides whether this step is
                // vertical or horizontal.
                if ((Up || Down) && (Left || Right) && Chance.OneIn2.Hit())
                {
                    Right = false;
                    Left = false;
                }
                else if ((Up || Down) && (!Left && !Right) && Math.Abs(Offset.Y) > 1)
                {
                    Left = DeviateSquare.X > ConstraintRegion.Left && Chance.OneIn2.Hit();
                    Right = !Left && DeviateSquare.X < ConstraintRegion.Right;

                    if (Left || Right)
                    {
                        Up = false;
                        Down = false;
                    }
                }
                else if ((Left || Right) && (!Up && !Down) && Math.Abs(Offset.X) > 1)
                {
                    Up = DeviateSquare.Y > ConstraintRegion.Top && Chance.OneIn2.Hit();
                    Down = !Up && DeviateSquare.Y < ConstraintRegion.Bottom;

                    if (Up || Down)
                    {
                        Left = false;
                        Right = false;
                    }
                }

                if (Left)
                    DeviateSquare = DeviateSquare.Adjacent(Direction.Left);
                else if (Right)
                    DeviateSquare = DeviateSquare.Adjacent(Direction.Right);
                else if (Up)
                    DeviateSquare = DeviateSquare.Adjacent(Direction.Up);
                else if (Down)
                    DeviateSquare = DeviateSquare.Adjacent(Direction.Down);

                if (DeviateSquare != null)
                    yield return DeviateSquare;
            }
        }

        /// <summary>
        /// Turns one square into lit-or-unlit floor and walls off any empty neighbours, so the
        /// tunnel stays enclosed.
        /// </summary>
        private void Tunnel(Square TunnelSquare, Barrier TunnelBarrier, Ground TunnelGround, bool IsLit, WallStructure TunnelStructure)
        {
            if (TunnelSquare.Wall != null)
            {
                // The wall is removed first so a square that was wall can then take floor below.
                Generator.RemoveWall(TunnelSquare);
            }

            if (TunnelSquare.Floor == null)
            {
                Generator.PlaceFloor(TunnelSquare, TunnelGround);
                TunnelSquare.SetLit(IsLit);

                // Only void neighbours get walls, so existing floors and walls next to the tunnel
                // are left as they are.
                foreach (var TunnelAround in TunnelSquare.GetAdjacentSquares().Where(S => S.IsVoid()))
                {
                    Generator.PlaceWall(TunnelAround, TunnelBarrier, TunnelStructure, WallSegment.None);
                    TunnelAround.SetLit(IsLit);
                }
            }
        }

        private void DeviatingTunnel(Region ConstraintRegion, Square FromSquare, Square ToSquare, Barrier TunnelBarrier, Ground TunnelGround, bool IsLit = false, WallStructure TunnelStructure = WallStructure.Solid)
        {
            foreach (var Square in DeviatingPath(FromSquare, ToSquare, ConstraintRegion))
                Tunnel(Square, TunnelBarrier, TunnelGround, IsLit, TunnelStructure);
        }

        private void WalkingTunnel(Square FromSquare, Square ToSquare, Barrier TunnelBarrier, Ground TunnelGround, bool IsLit, WallStructure TunnelStructure)
        {
            foreach (var Square in WalkingPath(FromSquare, ToSquare))
                Tunnel(Square, TunnelBarrier, TunnelGround, IsLit, TunnelStructure);
        }

        /// <summary>
        /// Adds every candidate to UniqueEntityList, not only the one returned, then picks one at
        /// random.
        /// </summary>
        private Entity SelectUniqueEntity(params Entity[] EntityArray)
        {
            UniqueEntityList.AddRange(EntityArray);
            return EntityArray.GetRandom();
        }

        /// <summary>
        /// Creates a hostile character and tracks it in EvilCharacterList; the good variant below
        /// does the same with a neutral stance and GoodCharacterList.
        /// </summary>
        private Character NewEvilCharacter(Square Square, Entity Entity)
        {
            var Character = Generator.NewCharacter(Square, Entity);
            Generator.HostileCharacter(Character);

            this.EvilCharacterList.Add(Character);

            return Character;
        }

        private Character NewGoodCharacter(Square Square, Entity Entity)
        {
            var Character = Generator.NewCharacter(Square, Entity);
            Generator.NeutralCharacter(Character);

            this.GoodCharacterList.Add(Character);

            return Character;
        }

        private IEnumerable<OpusOccupy> GetOccupy(int Difficulty)
        {
            // Includes occupations whose range covers Difficulty, with both ends inclusive.
            return OccupyList.Where(O => O.MinimumDifficulty <= Difficulty && !(O.MaximumDifficulty < Difficulty));
        }

        private Trap RandomContainerTrap(Square Square, int Difficulty)
        {
            return Generator.NewTrap(Generator.RandomContainerDevice(Square, Difficulty), false);
        }

        /// <summary>
        /// Picks a mercenary encounter entity within the section's difficulty range, favouring
        /// common ones.
        /// </summary>
        private Entity RandomMercenaryEntity(OpusSection Section)
        {
            return Generator.RandomEntity(Section.MinimumDifficulty, Section.MaximumDifficulty, E => E.IsMercenary && E.IsEncounter, PreferCommon: true);
        }

        private OpusOccupy NextRandomOccupy(int Difficulty)
        {
            return GetOccupy(Difficulty).GetRandomOrNull();
        }

        /// <summary>
        /// Draws a shop weighted by rarity and removes it, so no shop repeats until the pool is
        /// empty; then it is refilled from all shops. Shrines below follow the same scheme.
        /// </summary>
        private Shop NextRandomShop()
        {
            if (!ShopProbability.HasChecks())
                ShopProbability.Add(Generator.GetShops(), M => M.Rarity);

            var Result = ShopProbability.GetRandom();

            ShopProbability.Remove(Result);

            return Result;
        }

        private Shrine NextRandomShrine()
        {
            if (!ShrineProbability.HasChecks())
                ShrineProbability.Add(Generator.GetShrines(), M => M.Rarity);

            var Result = ShrineProbability.GetRandom();

            ShrineProbability.Remove(Result);

            return Result;
        }

        /// <summary>
        /// A null character is ignored.
        /// </summary>
        private void SnoozeCharacter(Character Character)
        {
            if (Character != null)
                Generator.AcquireTalent(Character, Codex.Properties.sleeping);
        }

        /// <summary>
        /// Only the first corner pattern whose closed directions all pass ClosedFunc is used; its
        /// open directions then decide the result, and later patterns are not tried. A direction
        /// off the map counts as failing.
        /// </summary>
        private bool IsCorner(Square Square, Func<Square, bool> ClosedFunc, Func<Square, bool> OpenFunc)
        {
            foreach (var Corner in CornerList)
            {
                var CornerFound = true;

                foreach (var Closed in Corner.Closed)
                {
                    var ClosedSquare = Square.Adjacent(Closed);

                    if (ClosedSquare == null || !ClosedFunc.Invoke(ClosedSquare))
                    {
                        CornerFound = false;
                        break;
                    }
                }

                if (CornerFound)
                {
                    var OpenFound = true;

                    foreach (var Open in Corner.Open)
                    {
                        var OpenSquare = Square.Adjacent(Open);

                        if (OpenSquare == null || !OpenFunc.Invoke(OpenSquare))
                        {
                            OpenFound = false;
                            break;
                        }
                    }

                    return OpenFound;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a record for a new name on first use and appends the timing, so repeated builds
        /// of one builder collect in one list.
        /// </summary>
        private void PostBuild(string Name, long ElapsedMS)
        {
            BuildRecordDictionary.GetOrAdd(Name, C => new BuildRecord(C)).ElapsedMSList.Add(ElapsedMS);
        }
    }
}
