/*
 * Builds a ravine section on the overland map. A winding strip of the variant's ground crosses
 * each clearing and is linked to the previous clearing's strip; canyon variants also run the pit
 * builder. A repeated flood fill from a random dirt square checks which space is reachable. While
 * some is unreached, a bridge is laid over a narrow stretch of ravine, or failing that a square
 * toward a join is turned to dirt, and the fill runs again. Afterwards, water and ice variants get
 * random characters on the remaining dirt, and every variant gets debris on squares mostly
 * surrounded by ravine ground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos;

partial class OpusMaker
{
    private sealed partial class RavineBuilder(OpusMaker Maker) : Builder(Maker)
    {
        /// <summary>
        /// Built on first use through the field-backed property. Ground is the strip's floor and
        /// Platform is the bridge kind; the Canyon ground is what triggers the pit build.
        /// </summary>
        private Variance<RavineVariant> RavineVariance => field ??= new(
        [
            new()
            {
                Name = "River",
                Ground = Codex.Grounds.water,
                Platform = Codex.Platforms.wooden_bridge,
                Barrier = Codex.Barriers.tree,
            },
            new()
            {
                Name = "Canyon",
                Ground = Codex.Grounds.chasm,
                Platform = Codex.Platforms.wooden_bridge,
                Barrier = Codex.Barriers.shroom,
            },
            new()
            {
                Name = "Glacier",
                Ground = Codex.Grounds.ice,
                Platform = Codex.Platforms.wooden_bridge,
                Barrier = Codex.Barriers.tree,
            },
            new()
            {
                Name = "Lava Flow",
                Ground = Codex.Grounds.lava,
                Platform = Codex.Platforms.crystal_bridge,
                Barrier = Codex.Barriers.shroom,
            },
        ]);

        public void Build(OpusSection Section)
        {
            var RavineVariant = RavineVariance.NextVariant();

            Section.OverlandAreaName = RavineVariant.Name;

            var OverlandMap = Maker.OverlandMap;

            var SectionRegion = Section.Region;

            // create the fluid edges and connectors between ravines.
            Square LastJunction = null;

            foreach (var Clearing in Section.Clearings)
            {
                var Circle = Clearing.Circle;

                // The entrance lies on the ring just inside the clearing, and the exit is the
                // opposite point through the origin, so the strip crosses the whole clearing.
                var EntranceSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetCircleOuterSquares(Circle.Reduce(1)));
                var ExitSquare = EntranceSquare.Rotate(Circle.Origin, 180);

                foreach (var Tile in Maker.DeviatingPath(EntranceSquare, ExitSquare, SectionRegion))
                {
                    Generator.PlaceFloor(Tile, RavineVariant.Ground);
                    Tile.SetLit(true);
                }

                if (LastJunction != null)
                {
                    // The previous clearing's exit is joined to whichever end of this strip is
                    // nearer by Manhattan distance, with ties going to the entrance. LastJunction
                    // always becomes this strip's exit, whichever end was joined.
                    var MiddleSquare = (LastJunction.Point.ManhattanDistance(EntranceSquare.Point) > LastJunction.Point.ManhattanDistance(ExitSquare.Point)) ? ExitSquare : EntranceSquare;

                    foreach (var Tile in Maker.DeviatingPath(LastJunction, MiddleSquare, SectionRegion))
                    {
                        Generator.PlaceFloor(Tile, RavineVariant.Ground);
                        Tile.SetLit(true);
                    }
                }

                LastJunction = ExitSquare;
            }

            if (RavineVariant.Ground == Codex.Grounds.chasm)
                Maker.Pit.Build(Section, Section.Region, Maker.OverlandMap, Maker.UndergroundMap, Codex.Grounds.dirt);

            // Dirt squares inside the section joins are the anchor points MakeSpace carves between
            // when no bridge site exists.
            var PlaceableList = new HashSet<Square>();

            foreach (var SectionJoin in Section.Joins)
                foreach (var Square in OverlandMap.GetSquares(SectionJoin.Region))
                    if (Square.Floor?.Ground == Codex.Grounds.dirt)
                        PlaceableList.Add(Square);

            bool Placeable(Square Square) => Square?.Floor?.Ground == Codex.Grounds.dirt;

            bool Ravinable(Square Square) => Square?.Floor?.Ground == RavineVariant.Ground;

            // The goal set: every dirt square of the section plus a one-square ring. It grows when
            // MakeSpace converts a square or a bridge is laid, so the flood has to reach those
            // too.
            var SpaceSet = OverlandMap.GetSquares(SectionRegion.Expand(1)).Where(Placeable).ToHashSetX();

            while (true)
            {
                var RavineSet = new HashSet<Square>();
                var PathSet = new HashSet<Square>();

                // Flood callback. It returns true only for a newly added dirt square in SpaceSet
                // or a bridge square, so the flood spreads over dirt and bridges alone. Ravine
                // squares stop it, and an unbridged one with no bridged neighbour is recorded as a
                // bridge candidate.
                bool WalkTile(Square Square)
                {
                    if (Placeable(Square))
                    {
                        if (!SpaceSet.Contains(Square))
                            return false;

                        return PathSet.Add(Square);
                    }
                    else if (Square.Bridge != null)
                    {
                        return PathSet.Add(Square);
                    }
                    else
                    {
                        if (Ravinable(Square))
                            if (Square.Bridge == null)
                                if (!Square.GetNeighbourSquares(1).Any(S => S.Bridge != null))
                                    RavineSet.Add(Square);

                        return false;
                    }
                }

                // Accepts SecondSquare only if the square behind FirstSquare, opposite
                // SecondSquare, is reached dirt. It then walks through ravine from SecondSquare in
                // the same direction, which must end on unreached SpaceSet dirt within Manhattan
                // distance 3 of FirstSquare. For example, reached dirt at x=4, FirstSquare at 5,
                // ravine at 6 and 7 and dirt at 8 gives distance 3 and is accepted; one more
                // ravine square gives 4 and is rejected.
                bool Bridgable(Square FirstSquare, Square SecondSquare)
                {
                    var ConnectDirection = FirstSquare.AsDirection(SecondSquare);

                    // neighbour to the first square.
                    var AdjacentSquare = FirstSquare.Adjacent(ConnectDirection.Reverse(), 1);

                    // must be allowed in the path.
                    if (AdjacentSquare == null || !Placeable(AdjacentSquare) || !PathSet.Contains(AdjacentSquare))
                        return false;

                    // start walking the ravine to the second floor square.
                    Square RavineSquare = SecondSquare;

                    while (RavineSquare != null && Ravinable(RavineSquare))
                        RavineSquare = RavineSquare.Adjacent(ConnectDirection, 1);

                    // reached the end of the ravine.
                    if (RavineSquare != null && Placeable(RavineSquare) && SpaceSet.Contains(RavineSquare) && !PathSet.Contains(RavineSquare))
                    {
                        // manhattan distance of at most 3 squares.
                        if (RavineSquare.Point.ManhattanDistance(FirstSquare.Point) <= 3)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                // The sets are rebuilt on every pass, so each pass floods afresh from a random
                // SpaceSet square.
                RandomSupport.GetRandomOrNull(SpaceSet).FloodNeighbour(WalkTile);

                // Because bridges are also added to PathSet, the count can exceed SpaceSet, so the
                // loop tests that every SpaceSet square was reached.
                if (SpaceSet.IsSubsetOf(PathSet))
                    break;

                var LastRavineSquare = RandomSupport.GetRandomOrNull(RavineSet.Where(Min2x2));

                if (LastRavineSquare == null)
                {
                    // For each unreached join square, this walks toward every other join square.
                    // It turns the first empty square, or the first unbridged ravine square, on
                    // the way into dirt and adds it to SpaceSet, changing one square per call. A
                    // bridge on the path abandons that pair. Returning false ends the outer loop
                    // with some space left unreached.
                    bool MakeSpace()
                    {
                        foreach (var FirstSpaceSquare in SpaceSet.Except(PathSet).Intersect(PlaceableList))
                        {
                            foreach (var SecondSpaceSquare in PlaceableList)
                            {
                                if (FirstSpaceSquare == SecondSpaceSquare)
                                    continue;

                                foreach (var MakePathSquare in Maker.WalkingPath(FirstSpaceSquare, SecondSpaceSquare))
                                {
                                    if (MakePathSquare.Floor == null)
                                    {
                                        Generator.PlaceFloor(MakePathSquare, Codex.Grounds.dirt);

                                        SpaceSet.Add(MakePathSquare);

                                        return true;
                                    }
                                    else if (MakePathSquare.Floor?.Ground != Codex.Grounds.dirt)
                                    {
                                        if (MakePathSquare.Floor?.Ground == RavineVariant.Ground)
                                        {
                                            if (MakePathSquare.Bridge != null)
                                                break;

                                            Generator.ReplaceFloor(MakePathSquare, Codex.Grounds.dirt);

                                            SpaceSet.Add(MakePathSquare);

                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    if (!MakeSpace())
                        break;
                }
                else
                {
                    // The candidate is bridged first. The bridge is then extended through ravine
                    // toward a randomly chosen accepted neighbour until it leaves ravine ground.
                    // If no neighbour qualifies, the single bridge square stays. All bridges use
                    // the horizontal orientation.
                    Generator.PlaceBridge(LastRavineSquare, RavineVariant.Platform, BridgeOrientation.Horizontal);

                    var NextBridge = RandomSupport.GetRandomOrNull(LastRavineSquare.GetNeighbourSquares(1).Where(S => Bridgable(LastRavineSquare, S)));

                    while (NextBridge != null && Ravinable(NextBridge))
                    {
                        Generator.PlaceBridge(NextBridge, RavineVariant.Platform, BridgeOrientation.Horizontal);
                        NextBridge = NextBridge.Adjacent(LastRavineSquare.AsDirection(NextBridge), 1);
                    }

                    // The bridged square joins SpaceSet, so later passes must reach it too.
                    if (LastRavineSquare.Bridge != null)
                        SpaceSet.Add(LastRavineSquare);
                }
            }

            Generator.RepairMap(OverlandMap, SectionRegion);

            // After the repair, bridge and wall squares are dropped so characters and debris land
            // only on open dirt.
            SpaceSet.RemoveWhere(S => (S.Bridge != null || S.Wall != null));

            void PlaceEntity(Square Square)
            {
                if (Square.Character == null)
                    Generator.PlaceRandomCharacter(Square, Section.MinimumDifficulty, Section.MaximumDifficulty);
            }

            // Keeps squares with at least six adjacent squares of ravine ground, so debris lands
            // on dirt mostly surrounded by the ravine.
            bool EnsureAccess(Square Square)
            {
                if (Square.GetAdjacentSquares(1).Count(S => Ravinable(S)) >= 6)
                    return true;

                return false;
            }

            // For example, 50 remaining squares give 7 characters and 7 / 2 = 3 debris draws.
            var MaximumEntities = (int)Math.Sqrt(SpaceSet.Count);

            // Only water and ice variants get characters. Each drawn square is removed so it
            // cannot be drawn again, and PlaceEntity skips squares already occupied.
            if (RavineVariant.Ground == Codex.Grounds.water || RavineVariant.Ground == Codex.Grounds.ice)
                foreach (var EntityNumber in NumberHelper.NumberSeries(MaximumEntities))
                {
                    var Square = RandomSupport.GetRandomOrNull(SpaceSet);

                    if (Square != null)
                    {
                        SpaceSet.Remove(Square);

                        PlaceEntity(Square);
                    }
                }

            SpaceSet.RemoveWhere(S => !EnsureAccess(S));

            // Debris is drawn only from squares that passed EnsureAccess, and a draw that finds no
            // square places nothing.
            foreach (var DebrisNumber in NumberHelper.NumberSeries(MaximumEntities / 2))
            {
                var Square = RandomSupport.GetRandomOrNull(SpaceSet);

                if (Square != null)
                {
                    SpaceSet.Remove(Square);
                    Generator.PlaceRandomAsset(Square);
                }
            }
        }

        /// <summary>
        /// Holds one ravine flavour. Name becomes the overland area name, Ground floors the strips
        /// and decides the canyon and character cases, and Platform is laid as bridges.
        /// </summary>
        private sealed class RavineVariant
        {
            public string Name;
            public Ground Ground;
            public Platform Platform;
            public Barrier Barrier;

            public override string ToString() => Name;
        }
    }
}
