/*
 * Builds a nest section. Each overland clearing whose square around its centre is bare dirt
 * becomes a small unlit cave room with boulders, traps and a horde; any other clearing only gets a
 * horde inside its circle. The first time a variant name is seen, a two-level site is added: a
 * 32x32 cave and a terminal 32x32 lair below it. The cave is reached by staircase from one of the
 * carved rooms and is made of tunnels chained between sorted random corners. The lair holds an
 * egg-filled caldera, a treasure pocket and the boss. The cave's ladder down is placed with no
 * destination and is linked only after the lair's ladder up exists.
 */
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos;

partial class OpusMaker
{
    private sealed partial class NestBuilder
    {
        /// <summary>
        /// Rooms are carved straight into Maker.OverlandMap. The staircase into the cave starts
        /// from a centre recorded in NestCentres, so the site is reached only through clearings
        /// that passed the dirt test.
        /// </summary>
        public void Build(OpusSection Section)
        {
            // One variant is drawn per call and drives everything below: the area name, the site
            // key, the horde, the trap device, the cave entities, the egg filter and the boss.
            var NestVariant = NestVariance.NextVariant();

            Section.OverlandAreaName = NestVariant.Name;

            var AboveMap = Maker.OverlandMap;

            // Holds the centre square of every carved room; one of them is drawn later as the
            // overland end of the staircase into the cave.
            var NestCentres = new Inv.DistinctList<Square>();

            foreach (var NestClearing in Section.Clearings)
            {
                // Half-width of the square room. A margin of 3 gives a 7x7 region; a clearing with
                // radius under 4 drops it to 2, giving a 5x5 region.
                var RoomMargin = 3;

                var Circle = NestClearing.Circle;

                if (Circle.Radius < 4)
                    RoomMargin--;

                var RoomRegion = new Region(Circle.X - RoomMargin, Circle.Y - RoomMargin, Circle.X + RoomMargin, Circle.Y + RoomMargin);

                // A room is carved only when every square of its region is plain dirt with no wall
                // or boulder, so earlier features are never overwritten.
                bool ContainsDirt(Square S) => S.Floor?.Ground == Codex.Grounds.dirt && S.Wall == null && S.Boulder == null;

                if (AboveMap.GetSquares(RoomRegion).All(ContainsDirt))
                {
                    var NestZone = AboveMap.AddZone();

                    NestZone.AddRegion(RoomRegion);

                    // The room's zone is marked unlit, unlike the lit caldera and pockets in the
                    // lair.
                    NestZone.SetLit(false);

                    Generator.PlaceRoom(AboveMap, Codex.Barriers.cave_wall, Codex.Grounds.cave_floor, RoomRegion);

                    var NestCentre = RoomRegion.Midpoint();

                    var NestSquare = AboveMap[NestCentre.X, NestCentre.Y];

                    // Squares returned by GetNeighbourSquares at RoomMargin, the room's
                    // half-width, lose the wall PlaceRoom just built and get cave floor.
                    foreach (var NestNeighbour in NestSquare.GetNeighbourSquares(RoomMargin))
                    {
                        Generator.RemoveWall(NestNeighbour);
                        Generator.PlaceFloor(NestNeighbour, Codex.Grounds.cave_floor);
                    }

                    // Corner squares at the same distance get dirt and a clay boulder in place of
                    // the room wall.
                    foreach (var NestDiagonal in NestSquare.GetCornerSquares(RoomMargin))
                    {
                        Generator.RemoveWall(NestDiagonal);
                        Generator.PlaceFloor(NestDiagonal, Codex.Grounds.dirt);
                        Generator.PlaceBoulder(NestDiagonal, Codex.Blocks.clay_boulder);
                    }

                    // Only the 7x7 room gets pillars: the corner squares two steps in from the
                    // centre become solid cave wall.
                    if (RoomMargin == 3)
                        foreach (var NestPillar in NestSquare.GetCornerSquares(RoomMargin - 1))
                        {
                            Generator.RemoveFloor(NestPillar);
                            Generator.PlaceSolidWall(NestPillar, Codex.Barriers.cave_wall);
                        }

                    // The test passes only for diagonal neighbours of the centre, where both
                    // coordinates differ. Each gets a clay boulder one time in four and otherwise
                    // a trap of the variant's device.
                    foreach (var NestAdjacent in NestSquare.GetAdjacentSquares(1))
                    {
                        if (NestAdjacent.X != NestSquare.X && NestAdjacent.Y != NestSquare.Y)
                        {
                            if (RandomSupport.Hit(Chance.OneIn4))
                                Generator.PlaceBoulder(NestAdjacent, Codex.Blocks.clay_boulder);
                            else
                                Generator.PlaceTrap(NestAdjacent, NestVariant.Device, true);
                        }
                    }

                    // The horde's square picker looks only at the room interior, the region
                    // reduced by 1 so the walls are skipped. It returns null when no square there
                    // can take a character.
                    Generator.PlaceHorde(NestVariant.Horde, Section.MinimumDifficulty, Section.MaximumDifficulty, delegate ()
                    {
                        var EmptySquares = from S in AboveMap.GetSquares(RoomRegion.Reduce(1))
                                           where Generator.CanPlaceCharacter(S)
                                           select S;

                        return RandomSupport.GetRandomOrNull(EmptySquares);
                    });

                    // Repair the veranda around this cave.
                    Maker.RepairVeranda(AboveMap, RoomRegion.Expand(1), Codex.Grounds.dirt, true);

                    NestCentres.Add(NestSquare);
                }
                else
                {
                    // A clearing that failed the dirt test gets no room, and its horde goes on any
                    // floored, unoccupied square inside the clearing circle.
                    Generator.PlaceHorde(NestVariant.Horde, Section.MinimumDifficulty, Section.MaximumDifficulty, delegate ()
                    {
                        var EmptySquares = from S in AboveMap.GetCircleInnerSquares(NestClearing.Circle)
                                           where S.Floor != null && S.Character == null
                                           select S;

                        return RandomSupport.GetRandomOrNull(EmptySquares);
                    });
                }
            }

            // The escaped variant name is the site key, so the cave and lair are generated at most
            // once per name. Later nest sections that draw the same name only get their overland
            // rooms and hordes.
            var EscapedMazeName = Generator.EscapedModuleTerm(NestVariant.Name);

            if (!Generator.Adventure.World.HasSite(EscapedMazeName))
            {
                var CaveSite = Generator.Adventure.World.AddSite(EscapedMazeName);

                // generate the cave above.
                {
                    var CaveMapName = Generator.EscapedModuleTerm(NestVariant.CaveName);
                    // The cave is level 1 of the site. It is one difficulty step past the section
                    // and non-terminal because the lair hangs below it.
                    var CaveMap = Generator.Adventure.World.AddMap(CaveMapName, 32, 32);
                    CaveMap.SetDifficulty(Section.Distance + 1);
                    CaveMap.SetTerminal(false);
                    CaveMap.SetAtmosphere(Codex.Atmospheres.cavern);
                    var CaveLevel = CaveSite.AddLevel(1, CaveMap);

                    const int CaveCornerMax = 20;

                    // The tunnel corner count is drawn from NextNumber(15, 20).
                    var CornerCount = RandomSupport.NextNumber(CaveCornerMax - 5, CaveCornerMax);
                    var CornerList = new Inv.DistinctList<Inv.Point>(CornerCount);

                    foreach (var CornerIndex in NumberHelper.NumberSeries(CornerCount))
                    {
                        // Up to six draws are tried to find a point not already taken, each at
                        // least 2 squares in from every map edge. If all six collide, that corner
                        // is dropped, so the list can end up shorter than CornerCount.
                        for (var FindRetry = 5; FindRetry >= 0; FindRetry--)
                        {
                            var RandomX = RandomSupport.NextRange(CaveMap.Region.Left + 2, CaveMap.Region.Right - 2);
                            var RandomY = RandomSupport.NextRange(CaveMap.Region.Top + 2, CaveMap.Region.Bottom - 2);

                            var Corner = new Inv.Point(RandomX, RandomY);

                            if (!CornerList.Contains(Corner))
                            {
                                CornerList.Add(Corner);
                                break;
                            }
                        }
                    }

                    // The random signs reverse the sort. For example, FlipHorizontal of -1 orders
                    // corners by descending X, and FlipVertical only orders corners that share an
                    // X. Because consecutive corners are close in X, the chained tunnels sweep
                    // across the map rather than crossing it at random.
                    var FlipHorizontal = RandomSupport.Hit(Chance.OneIn2) ? 1 : -1;
                    var FlipVertical = RandomSupport.Hit(Chance.OneIn2) ? 1 : -1;

                    CornerList.Sort((A, B) =>
                    {
                        var result = A.X.CompareTo(B.X) * FlipHorizontal;

                        if (result == 0)
                            result = A.Y.CompareTo(B.Y) * FlipVertical;

                        return result;
                    });

                    Inv.Point? LastCorner = null;

                    // Each corner is joined to the previous one by a deviating path floored with
                    // cave floor; the first corner only seeds LastCorner.
                    foreach (var NestCorner in CornerList)
                    {
                        if (LastCorner != null)
                        {
                            var MazePath = Maker.DeviatingPath(CaveMap[LastCorner.Value], CaveMap[NestCorner], CaveMap.Region);

                            foreach (var PathTile in MazePath)
                                Generator.PlaceFloor(PathTile, Codex.Grounds.cave_floor);
                        }

                        LastCorner = NestCorner;
                    }

                    var StartSquare = RandomSupport.GetRandom(NestCentres);

                    // The arrival and finish squares are both searched from the map midpoint and
                    // must have a floor. The arrival uses ExpandingFindSquare and the finish uses
                    // ReducingFindSquare.
                    var ArriveSquare = Generator.ExpandingFindSquare(CaveMap.Midpoint, CaveMap.Width, S => S.Floor != null);

                    // The two staircases link the overland room centre and the arrival square in
                    // both directions.
                    Generator.PlacePassage(StartSquare, Codex.Portals.clay_staircase_down, ArriveSquare);

                    Generator.PlacePassage(ArriveSquare, Codex.Portals.clay_staircase_up, StartSquare);

                    var FinishSquare = Generator.ReducingFindSquare(CaveMap.Midpoint, CaveMap.Width, S => S.Floor != null);

                    // The ladder down gets a null destination because the lair does not exist yet;
                    // its destination is set once the lair's ladder up is placed.
                    Generator.PlacePassage(FinishSquare, Codex.Portals.wooden_ladder_down, null);

                    CaveLevel.SetTransitions(ArriveSquare, FinishSquare);

                    // Every void square touching open, unwalled floor becomes a lit solid cave
                    // wall, enclosing the tunnels.
                    foreach (var Void in CaveMap.GetSquares())
                    {
                        if (Void.IsVoid() && Void.GetAdjacentSquares(1).Any(S => S.Floor != null && S.Wall == null))
                        {
                            Void.SetLit(true);
                            Generator.PlaceWall(Void, Codex.Barriers.cave_wall, WallStructure.Solid, WallSegment.Auto);
                        }
                    }

                    // On squares IsCorner reports between walls and floors, any square holding a
                    // wall or passage is skipped. Each remaining square gets debris half the time,
                    // a variant entity half the time, and always a trap.
                    foreach (var CorridorTile in CaveMap.GetSquares().Where(S => Maker.IsCorner(S, C => C.Wall != null, O => O.Floor != null)))
                    {
                        if (CorridorTile.Wall == null && CorridorTile.Passage == null)
                        {
                            // place debris.
                            {
                                if (RandomSupport.Hit(Chance.OneIn2))
                                    Generator.PlaceRandomAsset(CorridorTile);
                            }

                            // place entities.
                            {
                                if (RandomSupport.Hit(Chance.OneIn2))
                                    Generator.PlaceSpecificCharacter(CorridorTile, Section.MinimumDifficulty, Section.MaximumDifficulty,  NestVariant.EntityList);
                            }

                            // place traps.
                            {
                                Generator.PlaceTrap(CorridorTile, NestVariant.Device);
                            }
                        }
                    }

                    // Keeps the egg kinds whose Layer is one of the variant's entities. If none
                    // match, PlaceEgg places nothing. PlaceEgg is reused for the lair caldera
                    // below.
                    var NestEggArray = Codex.Eggs.List.Where(E => NestVariant.EntityList.Contains(E.Layer)).ToArray();

                    void PlaceEgg(Square Square)
                    {
                        var Egg = RandomSupport.GetRandomOrNull(NestEggArray);

                        if (Egg != null)
                            Generator.PlaceEggAsset(Square, Codex.Items.egg, Egg);
                    }

                    // Floor squares whose whole neighbourhood is floored are chamber interiors
                    // away from tunnel edges. They become moss, and half of them get an egg.
                    foreach (var ChamberSquare in CaveMap.GetSquares().Where(S => S.Floor != null && S.GetAdjacentSquares(1).All(a => a.Floor != null)))
                    {
                        // NOTE: CaveMap is not repaired at this stage, so the terrain may be an unexpected state.

                        Generator.ReplaceFloor(ChamberSquare, Codex.Grounds.moss);

                        if (RandomSupport.Hit(Chance.OneIn2))
                            PlaceEgg(ChamberSquare);
                    }

                    // The repair runs after all terrain and contents are placed and before the
                    // zones are added from the finished map.
                    Generator.RepairMap(CaveMap, CaveMap.Region);

                    CaveMap.AddArea(CaveMapName).AddMapZones();



                    // generate the lair below.
                    {
                        var LairMapName = Generator.EscapedModuleTerm(NestVariant.LairName);
                        var LairMap = Generator.Adventure.World.AddMap(LairMapName, 32, 32);
                        // The lair is level 2 of the site, two difficulty steps past the section,
                        // and terminal.
                        LairMap.SetDifficulty(Section.Distance + 2);
                        LairMap.SetTerminal(true);
                        LairMap.SetAtmosphere(Codex.Atmospheres.cavern);
                        var LairLevel = CaveSite.AddLevel(2, LairMap);

                        {
                            // The caldera is a radius-4 circle on the lair midpoint. Its origin
                            // square, LairSquare, is kept free for the boss.
                            var NestCenter = LairMap.Midpoint.Point;

                            const int NestRadius = 4;

                            var NestCircle = new Inv.Circle(NestCenter, NestRadius);

                            var LairSquare = LairMap[NestCircle.Origin];

                            const int MarginRadius = NestRadius / 2;
                            // MarginRadius is 4 / 2 = 2. The ladder pocket is centred on a random
                            // outer square of the caldera circle grown by 1, which has radius 5.
                            // The treasure pocket is centred on that square rotated 180 degrees
                            // about the origin. The two radius-2 pockets therefore sit on opposite
                            // sides of the caldera, each reaching 3 squares from the origin and
                            // overlapping its rim.
                            var MarginCenter = RandomSupport.GetRandomOrNull(LairMap.GetCircleOuterSquares(NestCircle.Expand(MarginRadius - 1)));
                            var MarginCircle = new Inv.Circle(MarginCenter.Point, MarginRadius);
                            var OtherCentre = MarginCenter.Rotate(NestCircle.Origin, 180);

                            var OtherMarginCircle = new Inv.Circle(OtherCentre.Point, MarginRadius);

                            // caldera
                            {
                                var Caldera = LairMap.AddZone();

                                // The trigger belongs to the caldera zone; every egg square adds a
                                // hatching trick that fires on that square 20 turns after the
                                // trigger.
                                var BossTrigger = Caldera.InsertTrigger();

                                foreach (var CalderaSquare in LairMap.GetCircleInnerSquares(NestCircle))
                                {
                                    Generator.PlaceFloor(CalderaSquare, Codex.Grounds.moss);

                                    // Every caldera square except the centre gets a trap one time
                                    // in three. Otherwise it gets an egg one time in three, about
                                    // 2 in 9 overall. The rest stay bare moss.
                                    if (CalderaSquare != LairSquare)
                                    {
                                        if (RandomSupport.Hit(Chance.OneIn3))
                                            Generator.PlaceTrap(CalderaSquare, NestVariant.Device);
                                        else if (RandomSupport.Hit(Chance.OneIn3))
                                        {
                                            PlaceEgg(CalderaSquare);

                                            BossTrigger.Add(Delay.FromTurns(20), Codex.Tricks.hatching_eggs).SetTarget(CalderaSquare);
                                        }
                                    }

                                    Caldera.AddSquare(CalderaSquare);

                                    CalderaSquare.SetLit(true);
                                }

                                var MarginZone = LairMap.AddZone();

                                foreach (var MarginSquare in LairMap.GetCircleInnerSquares(MarginCircle))
                                {
                                    Generator.PlaceFloor(MarginSquare, Codex.Grounds.moss);

                                    MarginZone.AddSquare(MarginSquare);

                                    MarginSquare.SetLit(true);
                                }

                                // This runs after the pocket is floored, so only squares still
                                // bordering void, on the pocket's outer edge, get traps.
                                foreach (var MarginSquare in LairMap.GetCircleInnerSquares(MarginCircle).Where(S => S.GetAdjacentSquares(1).Any(T => T.IsVoid())))
                                    Generator.PlaceTrap(MarginSquare, NestVariant.Device);

                                var OtherZone = LairMap.AddZone();

                                foreach (var OtherSquare in LairMap.GetCircleInnerSquares(OtherMarginCircle))
                                {
                                    Generator.PlaceFloor(OtherSquare, Codex.Grounds.moss);

                                    OtherZone.AddSquare(OtherSquare);

                                    OtherSquare.SetLit(true);
                                }

                                // The treasure pocket centre holds a unique asset. Each adjacent
                                // square gets coins and a trap.
                                Generator.PlaceUniqueAsset(OtherCentre);

                                foreach (var OtherNeighbour in OtherCentre.GetAdjacentSquares(1))
                                {
                                    Generator.DropCoins(OtherNeighbour, Generator.RandomCoinQuantity(OtherNeighbour));
                                    Generator.PlaceTrap(OtherNeighbour, NestVariant.Device, false);
                                }

                                // Treasure squares still without a trap or asset get a random
                                // asset.
                                foreach (var OtherSquare in OtherZone.Squares)
                                {
                                    if (OtherSquare.Trap == null && !OtherSquare.HasAssets())
                                        Generator.PlaceRandomAsset(OtherSquare);
                                }


                                Maker.RepairBoundary(LairMap, LairMap.Region, Codex.Barriers.cave_wall, Codex.Grounds.moss, true);



                                // The lair's arrival is the ladder pocket centre, with no onward
                                // transition.
                                LairLevel.SetTransitions(MarginCenter, null);

                                Generator.PlacePassage(MarginCenter, Codex.Portals.wooden_ladder_up, FinishSquare);

                                // Completes the two-way link with the cave ladder that was placed
                                // earlier with no destination.
                                FinishSquare.Passage.SetDestination(MarginCenter);



                                var NestEntity = Maker.SelectUniqueEntity(NestVariant.Boss);

                                // The boss is created on the caldera centre that was left free of
                                // traps and eggs.
                                var NestBoss = Maker.NewEvilCharacter(LairSquare, NestEntity);

                                Generator.PlaceCharacter(LairSquare, NestBoss);

                                Generator.RepairMap(LairMap, LairMap.Region);

                                LairMap.AddArea(LairMapName).AddMapZones();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one nest flavour. Name becomes the area name and site key, and CaveName and
        /// LairName name the maps. Horde fills the overland rooms. EntityList supplies the cave
        /// characters and filters the egg kinds. Device sets every trap, and Boss is the lair's
        /// unique entity.
        /// </summary>
        private sealed class NestVariant
        {
            public string Name;
            public string CaveName;
            public string LairName;
            public Ground Ground;
            public Horde Horde;
            public IReadOnlyList<Entity> EntityList;
            public Device Device;
            public Entity Boss;

            public override string ToString() => Name;
        }
    }
}
