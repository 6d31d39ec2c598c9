/*
 * Builds the sewer level under a town and the vendor sites in overland clearings. BuildSewers lays
 * sewer floor under the largest building and along paths that link building midpoints in list
 * order, then edges those tunnels with water and walls them. It fills the largest building with a
 * caged character, a rat king court or a were-creature pack, and joins a town building to the
 * sewer with a pair of ladders. A final pass narrows tunnels, adds iron grills, monsters and
 * hidden items, and repairs the map. VendorBuilder.Build rings a clearing's centre and places
 * either a shrine or a shop, each with a visit trigger.
 */
using System;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class TownBuilder : Builder
        {
            /// <summary>
            /// Everything is built on Maker.UndergroundMap. TownMap is read only to place the
            /// ladders, at the same points on both maps, so the two ladders sit one above the
            /// other.
            /// </summary>
            private void BuildSewers(OpusSection Section, Map TownMap, DistinctList<OpusBuilding> BuildingList, Character SecureCharacter)
            {
                Section.UndergroundAreaName = "Sewers";

                var SewerMap = Maker.UndergroundMap;

                var SewerRegion = Section.Region;
                var SewerBarrier = Codex.Barriers.sewer_wall;
                var SewerGround = Codex.Grounds.sewer_floor;
                var SewerFluid = Codex.Grounds.water;
                var SewerGrill = Codex.Barriers.iron_bars;

                // The theme building is the one with the largest width times height. For example,
                // a 6x5 building (30) wins over a 7x4 one (28).
                var ThemeBuilding = BuildingList.LastByOrder(S => S.Region.Width * S.Region.Height);

                // Reduce(1) shrinks the region by one on each side, so only the interior gets
                // floor and the outer ring is left for walls and doors. Squares that already have
                // floor are kept.
                foreach (var ThemeSquare in SewerMap.GetSquares(ThemeBuilding.Region.Reduce(1))
                    .Where(S => S.Floor == null))
                    Generator.PlaceFloor(ThemeSquare, SewerGround);

                // Buildings are chained in list order, with each midpoint joined to the previous
                // one by a walking path of sewer floor. N buildings give N-1 tunnels, and every
                // midpoint ends up on the network.
                Square LastSquare = null;
                foreach (var Building in BuildingList)
                {
                    var CurrentSquare = SewerMap[Building.Region.Midpoint()];

                    if (LastSquare == null)
                        LastSquare = CurrentSquare;
                    else
                    {
                        foreach (var WalkingSquare in Maker.WalkingPath(LastSquare, CurrentSquare))
                            Generator.PlaceFloor(WalkingSquare, SewerGround);

                        LastSquare = CurrentSquare;
                    }
                }

                // Any empty square touching sewer floor, diagonals included, becomes water, which
                // edges the tunnels with one square of water. The new squares are water rather
                // than sewer ground, so the edge does not spread further within this loop.
                foreach (var GroundSquare in SewerMap.GetSquares(SewerRegion))
                {
                    if (GroundSquare.Floor == null && GroundSquare.GetAdjacentSquares(1).Any(S => S.Floor?.Ground == SewerGround))
                        Generator.PlaceFloor(GroundSquare, SewerFluid);
                }

                // This runs only after all floor and water are placed, so the wall repair sees the
                // finished tunnel layout.
                Maker.RepairBoundary(SewerMap, SewerRegion, SewerBarrier, SewerGround, false);

                // The theme zone is lit and restricted from spawning, so random spawns do not join
                // the set piece placed below.
                var ThemeZone = SewerMap.AddZone();
                ThemeZone.AddRegion(ThemeBuilding.Region);
                ThemeZone.SetLit(true);
                ThemeZone.SetSpawnRestricted(true);

                // Doors go only on frame squares that already have floor, where a tunnel crosses
                // the building edge, and that pass IsFlat.
                foreach (var BoundarySquare in SewerMap.GetFrameSquares(ThemeBuilding.Region))
                {
                    if (BoundarySquare.Floor != null && BoundarySquare.IsFlat())
                        Generator.PlaceRandomHorizontalDoor(BoundarySquare, Codex.Gates.iron_door, SewerBarrier);
                }

                // This is a table of were-creature families. The filter keeps families whose
                // Primary difficulty lies inclusively within the section's range, and the hardest
                // of them is taken. The result is null when none fit, and then no boss group is
                // placed.
                var RandomBoss = new[]
                {
                    new
                    {
                        Primary = Codex.Entities.werejackal,
                        Secondary = Codex.Entities.jackalwere,
                        Ordinary = Codex.Entities.jackal
                    },
                    new
                    {
                        Primary = Codex.Entities.wererat,
                        Secondary = Codex.Entities.ratwere,
                        Ordinary = Codex.Entities.giant_rat
                    },
                    new
                    {
                        Primary = Codex.Entities.werespider,
                        Secondary = Codex.Entities.spiderwere,
                        Ordinary = Codex.Entities.giant_spider
                    },
                    new
                    {
                        Primary = Codex.Entities.weresnake,
                        Secondary = Codex.Entities.snakewere,
                        Ordinary = Codex.Entities.snake
                    },
                    new
                    {
                        Primary = Codex.Entities.werewolf,
                        Secondary = Codex.Entities.wolfwere,
                        Ordinary = Codex.Entities.wolf
                    },
                    new
                    {
                        Primary = Codex.Entities.werepanther,
                        Secondary = Codex.Entities.pantherwere,
                        Ordinary = Codex.Entities.panther
                    },
                    new
                    {
                        Primary = Codex.Entities.weretiger,
                        Secondary = Codex.Entities.tigerwere,
                        Ordinary = Codex.Entities.tiger
                    }
                }.Where(L => L.Primary.Difficulty >= Section.MinimumDifficulty && L.Primary.Difficulty <= Section.MaximumDifficulty).LastOrDefaultByOrder(L => L.Primary.Difficulty);

                var ThemeCentreSquare = SewerMap[ThemeBuilding.Region.Midpoint()];
                // With a secure character, the theme centre becomes a cage inside an
                // access-restricted zone. A chosen boss group is still placed afterwards, around
                // the occupied centre.
                if (SecureCharacter != null)
                {
                    ThemeZone.SetAccessRestricted(true);
                    Generator.PlaceCharacter(ThemeCentreSquare, SecureCharacter);
                    foreach (var CageSquare in ThemeCentreSquare.GetAdjacentSquares(1))
                    {
                        // A neighbour that shares X or Y with the centre is orthogonal and gets
                        // iron bars. The diagonal neighbours lose their floor and become solid
                        // sewer wall.
                        if (CageSquare.X == ThemeCentreSquare.X || CageSquare.Y == ThemeCentreSquare.Y)
                            Generator.PlacePermanentWall(CageSquare, SewerGrill, WallSegment.Whole);
                        else
                        {
                            Generator.RemoveFloor(CageSquare);
                            Generator.PlacePermanentWall(CageSquare, SewerBarrier, WallSegment.Whole);
                        }
                    }
                    // One random neighbour loses its wall and becomes a locked iron door set in
                    // the grill.
                    var CageDoorSquare = ThemeCentreSquare.GetNeighbourSquares(1).GetRandomOrNull();
                    Generator.RemoveWall(CageDoorSquare);
                    Generator.PlaceLockedVerticalDoor(CageDoorSquare, Codex.Gates.iron_door, SewerGrill, false, true);
                }
                else
                {
                    // Without a secure character there is a one-in-ten rat king court. Clearing
                    // RandomBoss means the were-creature group is then skipped.
                    if (RandomSupport.Hit(Chance.OneIn10))
                    {
                        RandomBoss = null;

                        var KingOfRats = Codex.Entities.rat_king;
                        Generator.PlaceFixture(ThemeCentreSquare, Codex.Features.throne);
                        Generator.PlaceCharacter(ThemeCentreSquare, KingOfRats);

                        // Promotion lifts the court toward the section's maximum difficulty. For
                        // example, a maximum of 12 and a rat king difficulty of 8 give four ranks
                        // to the king and to every rat. A zero or negative difference promotes
                        // nobody.
                        var PromoteRank = Section.MaximumDifficulty - KingOfRats.Difficulty;
                        if (PromoteRank > 0)
                            Generator.PromoteCharacter(ThemeCentreSquare.Character, PromoteRank);

                        // Every interior square of the theme building that can take a character
                        // gets a sewer rat, and each rat has a one-in-five chance of cheese on its
                        // square.
                        foreach (var RatSquare in SewerMap.GetSquares(ThemeBuilding.Region.Reduce(1)))
                        {
                            if (Generator.CanPlaceCharacter(RatSquare))
                            {
                                Generator.PlaceCharacter(RatSquare, Codex.Entities.sewer_rat);
                                if (PromoteRank > 0)
                                    Generator.PromoteCharacter(RatSquare.Character, PromoteRank);

                                if (RandomSupport.Hit(Chance.OneIn5))
                                    Generator.PlaceAsset(RatSquare, Generator.NewSpecificAsset(RatSquare, Codex.Items.cheese));
                            }
                        }
                    }
                }

                if (RandomBoss != null)
                {
                    // The centre is occupied when a caged character or the rat king sits there,
                    // and the boss then goes to a square found by searching outward from it. The
                    // three GainRandomAsset calls run only if a character actually ended up on
                    // that square.
                    var BossSquare = ThemeCentreSquare.IsOccupied() ? Generator.ExpandingFindSquare(ThemeCentreSquare, 10) : ThemeCentreSquare;

                    Generator.PlaceCharacter(BossSquare, RandomBoss.Primary);
                    if (BossSquare.Character != null)
                    {
                        Generator.GainRandomAsset(BossSquare.Character);
                        Generator.GainRandomAsset(BossSquare.Character);
                        Generator.GainRandomAsset(BossSquare.Character);
                    }

                    // The number of secondaries is drawn by NextNumber(3, 4). Each is placed by
                    // the same outward search from the centre, and a null search result skips that
                    // member.
                    foreach (var Index in NumberHelper.NumberSeries(RandomSupport.NextNumber(3, 4)))
                    {
                        var SecondarySquare = Generator.ExpandingFindSquare(ThemeCentreSquare, 10);
                        if (SecondarySquare != null)
                        {
                            Generator.PlaceCharacter(SecondarySquare, RandomBoss.Secondary);
                            if (SecondarySquare.Character != null)
                                Generator.GainRandomAsset(SecondarySquare.Character);
                        }
                    }

                    // The ordinary members are placed the same way, with their count drawn by
                    // NextNumber(5, 7). They get no extra assets.
                    foreach (var Index in NumberHelper.NumberSeries(RandomSupport.NextNumber(5, 7)))
                    {
                        var OrdinarySquare = Generator.ExpandingFindSquare(ThemeCentreSquare, 10);
                        if (OrdinarySquare != null)
                            Generator.PlaceCharacter(OrdinarySquare, RandomBoss.Ordinary);
                    }
                }

                // The ladder site is first sought among the midpoints of buildings other than the
                // theme building, where both the town square and the sewer square at that point
                // accept a portal. If none qualifies, any interior square of those buildings is
                // tried. The result is null when nothing fits.
                var LadderSquare = BuildingList.Where(B => B != ThemeBuilding).Select(B => TownMap[B.Region.Midpoint()])
                    .Where(S => Generator.CanPlacePortal(S) && Generator.CanPlacePortal(SewerMap[S.Point])).GetRandomOrNull()
                    ?? BuildingList.Where(B => B != ThemeBuilding).SelectMany(B => TownMap.GetSquares(B.Region.Reduce(1))
                    .Where(S => Generator.CanPlacePortal(S) && Generator.CanPlacePortal(SewerMap[S.Point]))).GetRandomOrNull();

                if (LadderSquare != null)
                {
                    var MatchingSquare = SewerMap[LadderSquare.Point];

                    // Each passage targets the other, so going down the one ladder and up the
                    // other is a round trip between the same point on both maps.
                    Generator.PlacePassage(LadderSquare, Codex.Portals.wooden_ladder_down, MatchingSquare);
                    Generator.PlacePassage(MatchingSquare, Codex.Portals.wooden_ladder_up, LadderSquare);
                }

                // This post-pass visits sewer squares in sequence, so changes made at one square
                // affect the checks for the squares visited after it.
                foreach (var SewerSquare in SewerMap.GetSquares(SewerRegion))
                {
                    // This is true when the square one step away is water and the square two steps
                    // away is sewer wall, meaning a one-wide strip of water lying against the
                    // wall.
                    bool IsFluidUpperDirection(Direction Direction)
                    {
                        return SewerSquare.Adjacent(Direction, 1)?.Floor?.Ground == SewerFluid
                            && SewerSquare.Adjacent(Direction, 2)?.Wall?.Barrier == SewerBarrier;
                    }
                    bool IsFluidLowerDirection(Direction Direction)
                    {
                        return IsFluidUpperDirection(Direction) && SewerSquare.Adjacent(Direction, 2)?.Wall?.Barrier == SewerBarrier;
                    }

                    bool IsGroundDirection(Direction Direction)
                    {
                        return SewerSquare.Adjacent(Direction, 1)?.Floor?.Ground == SewerGround;
                    }

                    // Both water squares get iron bars when the two fluid directions each show
                    // water against a wall and the two ground directions show sewer floor. An
                    // existing grill adjacent to this square blocks the placement, so grills do
                    // not cluster.
                    void TryPlaceGrillDirection(Direction FluidUpper, Direction FluidLower, Direction GroundUpper, Direction GroundLower)
                    {
                        if (IsFluidLowerDirection(FluidUpper) && IsFluidLowerDirection(FluidLower) && IsGroundDirection(GroundUpper) && IsGroundDirection(GroundLower))
                        {
                            if (!SewerSquare.GetAdjacentSquares(1).Any(S => S.Wall?.Barrier == SewerGrill))
                            {
                                Generator.PlaceSolidWall(SewerSquare.Adjacent(FluidUpper, 1), SewerGrill, WallSegment.Whole);
                                Generator.PlaceSolidWall(SewerSquare.Adjacent(FluidLower, 1), SewerGrill, WallSegment.Whole);
                            }
                        }
                    }

                    // A plain floor square outside the theme building is walled in when one of the
                    // paired opposite directions has floor and the other has water against a wall.
                    // Squares holding a passage or a character are never filled.
                    void TryFillDirection(Direction GroundDirection, Direction FluidDirection)
                    {
                        if (SewerSquare.Floor?.Ground == SewerGround && SewerSquare.Passage == null && SewerSquare.Character == null && !SewerSquare.IsRegion(ThemeBuilding.Region)
                            && ((IsGroundDirection(GroundDirection) && IsFluidUpperDirection(FluidDirection)) || (IsFluidUpperDirection(GroundDirection) && IsGroundDirection(FluidDirection))))
                        {
                            Generator.RemoveFloor(SewerSquare);
                            Generator.PlaceSolidWall(SewerSquare, SewerBarrier, WallSegment.Whole);
                        }
                    }

                    TryFillDirection(Direction.West, Direction.East);
                    TryFillDirection(Direction.North, Direction.South);

                    // One time in three, a flat wall with no grill among its neighbours becomes
                    // iron bars over water. The continue skips the floor and fluid checks for that
                    // square.
                    if (SewerSquare.Wall != null && SewerSquare.IsFlat() && !SewerSquare.GetNeighbourSquares(1).Any(S => S.Wall?.Barrier == SewerGrill) && RandomSupport.Hit(Chance.OneIn3))
                    {
                        Generator.ReplaceWall(SewerSquare, SewerGrill);
                        Generator.PlaceFloor(SewerSquare, SewerFluid);
                        continue;
                    }

                    if (SewerSquare.Floor?.Ground == SewerGround)
                    {
                        // Grills are tried across the tunnel in both orientations: water north and
                        // south with floor west and east, then the reverse.
                        TryPlaceGrillDirection(Direction.North, Direction.South, Direction.West, Direction.East);
                        TryPlaceGrillDirection(Direction.West, Direction.East, Direction.North, Direction.South);

                        // Empty floor squares get a random monster from the section's difficulty
                        // range one time in fifteen.
                        if (SewerSquare.Wall == null && SewerSquare.Character == null && SewerSquare.Passage == null && RandomSupport.Hit(Chance.OneIn15))
                            Generator.PlaceRandomCharacter(SewerSquare, Section.MinimumDifficulty, Section.MaximumDifficulty);
                    }
                    else if (SewerSquare.Floor?.Ground == SewerFluid)
                    {
                        // Because && binds tighter than ||, this is one in four for water under a
                        // grill and one in ten for other water. Ingestible items that carry
                        // sanctity are made cursed.
                        if (SewerSquare.Wall?.Barrier == SewerGrill && RandomSupport.Hit(Chance.OneIn4) || SewerSquare.Wall?.Barrier != SewerGrill && RandomSupport.Hit(Chance.OneIn10))
                        {
                            var HiddenAsset = Generator.NewRandomAsset(SewerSquare);
                            if (HiddenAsset.Item.IsIngested() && HiddenAsset.HasSanctity)
                                HiddenAsset.SetSanctity(Codex.Sanctities.Cursed);

                            Generator.PlaceAsset(SewerSquare, HiddenAsset);
                        }
                        else if (SewerSquare.Wall == null && SewerSquare.Character == null && SewerSquare.Passage == null && RandomSupport.Hit(Chance.OneIn15))
                            Generator.PlaceRandomCharacter(SewerSquare, Section.MinimumDifficulty, Section.MaximumDifficulty);
                    }
                }

                // A sewer wall is reopened as floor when none of its neighbours has a wall and
                // fewer than seven of its adjacent squares are open water, which leaves walls
                // standing inside wide pools.
                foreach (var FillSquare in SewerMap.GetSquares(SewerRegion))
                {
                    if (FillSquare.Wall?.Barrier == SewerBarrier && !FillSquare.GetNeighbourSquares(1).Any(S => S.Wall != null)
                        && FillSquare.GetAdjacentSquares(1).Count(S => S.Floor?.Ground == SewerFluid && S.Wall == null) < 7)
                    {
                        Generator.RemoveWall(FillSquare);
                        Generator.PlaceFloor(FillSquare, SewerGround);
                    }
                }

                // The gap and map repairs run last so they see the final walls, grills and floors.
                Maker.RepairGaps(SewerMap, SewerRegion, SewerBarrier, false);

                Generator.RepairMap(SewerMap, SewerRegion);
            }

            /// <summary>
            /// This holds the barriers, grounds, gate and mayor entity that describe one town
            /// style. ToString returns Name, so a variant shows by its name wherever it is
            /// converted to text.
            /// </summary>
            private sealed class TownVariant
            {
                public string Name;
                public Barrier BuildingBarrier;
                public Barrier OutsideBarrier;
                public Ground OutsideGround;
                public Ground BuildingGround;
                public Ground AccentGround;
                public Gate BuildingGate;
                public Entity MayorEntity;

                public override string ToString() => Name;
            }
        }

        private sealed class VendorBuilder : Builder
        {
            public VendorBuilder(OpusMaker Maker) : base(Maker)
            {
            }

            /// <summary>
            /// This builds on the overland map around the clearing's circle, creating a lit zone
            /// for the vendor.
            /// </summary>
            public void Build(OpusClearing VendorClearing)
            {
                var VendorMap = Maker.OverlandMap;

                // One vendor in three is a shrine ringed by trees on grass. The rest are shops
                // with wooden walls and floor.
                var IsShrine = RandomSupport.Hit(Chance.OneIn3);

                var CenterX = VendorClearing.Circle.X;
                var CenterY = VendorClearing.Circle.Y;
                // The inner radius is capped at 3 and kept two below the clearing's radius. For
                // example, radius 4 gives 2 and radius 8 gives 3.
                var CenterRadius = Math.Min(3, VendorClearing.Circle.Radius - 2);
                var CenterSquare = VendorMap[CenterX, CenterY];
                var CenterCircle = new Circle(CenterX, CenterY, CenterRadius);

                var BoundaryBarrier = IsShrine ? Codex.Barriers.tree : Codex.Barriers.wooden_wall;
                var BoundaryGround = IsShrine ? Codex.Grounds.grass : Codex.Grounds.wooden_floor;

                var BuildingZone = VendorMap.AddZone();

                var CircleOuterArray = VendorMap.GetCircleOuterSquares(CenterCircle).ToArray();
                // These outer squares are gathered before any walls are placed, so only walls
                // already on the map count, and these squares get no new wall below.
                var CircleBarrierArray = CircleOuterArray.Where(S => S.GetAdjacentSquares(1).Any(a => a.Wall != null)).ToArray();

                foreach (var BoundarySquare in CircleOuterArray)
                {
                    BuildingZone.ForceSquare(BoundarySquare);

                    // Ring squares in line with the centre become floor entrances unless the next
                    // square outward is void. A missing outward square counts as not void and also
                    // gets floor. For example, with centre (10,10) and radius 3, (13,10) gets
                    // floor unless (14,10) is void.
                    if ((BoundarySquare.X == CenterSquare.X || BoundarySquare.Y == CenterSquare.Y) && !(BoundarySquare.Adjacent(CenterSquare.AsDirection(BoundarySquare), 1)?.IsVoid() ?? false))
                        Generator.PlaceFloor(BoundarySquare, BoundaryGround);
                    else if (!CircleBarrierArray.Contains(BoundarySquare))
                        Generator.PlaceSolidWall(BoundarySquare, BoundaryBarrier, WallSegment.Whole);
                }

                foreach (var CenterInnerSquare in VendorMap.GetCircleInnerSquares(CenterCircle))
                {
                    BuildingZone.ForceSquare(CenterInnerSquare);
                    Generator.PlaceFloor(CenterInnerSquare, BoundaryGround);
                }

                BuildingZone.SetLit(true);

                // An empty zone is removed instead of being given a trigger.
                if (BuildingZone.Squares.Count == 0)
                    VendorMap.RemoveZone(BuildingZone);
                else
                {
                    var VendorTrigger = BuildingZone.InsertTrigger();

                    if (IsShrine)
                    {
                        var Shrine = Maker.NextRandomShrine();

                        Generator.PlaceShrine(CenterSquare, Shrine);

                        // The trigger fires with zero delay, running the visit trick picked by
                        // this shrine's Index and targeted at the centre square.
                        VendorTrigger.Add(Delay.Zero, Codex.Tricks.VisitShrineArray[Shrine.Index]).SetTarget(CenterSquare);
                    }
                    else
                    {
                        var Shop = Maker.NextRandomShop();
                        // Availability is 1d6 + 4, so the roll passed to PlaceShop lies between 5
                        // and 10.
                        var Availability = 1.d6() + 4;

                        Generator.PlaceShop(CenterSquare, Shop, Availability.Roll());
                        VendorTrigger.Add(Delay.Zero, Codex.Tricks.VisitShopArray[Shop.Index]).SetTarget(CenterSquare);

                        var Amount = 1.d3();
                        // Between one and three mimics, from a 1d3 roll, are placed among the
                        // zone's squares.
                        Maker.PlaceMimics(VendorClearing.Section, BuildingZone.Squares, Amount.Roll());
                    }
                }

                // Finally, a veranda repair with dirt ground is run over the region of the whole
                // clearing circle.
                Maker.RepairVeranda(VendorMap, new Region(VendorClearing.Circle), Codex.Grounds.dirt, true);
            }
        }
    }
}
