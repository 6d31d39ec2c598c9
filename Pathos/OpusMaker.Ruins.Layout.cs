/*
 * Lays out a ruin inside one region of a map in stages. Random boxes are carved as natural rooms,
 * then each enclosed empty space large enough becomes a lit room building, subdivided first when
 * large. Entry and optional exit squares are picked and handed to the variant's actions, after
 * which the whole ruin is joined to the entry by punching walls into gaps, doors or illusionary
 * walls. Buildings are then furnished, natural floor is scattered with pillars, boulders, water,
 * traps and creatures, dead-end nooks get guarded loot, and room walls may crumble into rubble.
 * RuinVariant supplies every material and difficulty.
 */
using System;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    partial class OpusMaker
    {
        private sealed partial class RuinsBuilder : Builder
        {
            /// <summary>
            /// Width and height are rounded down to odd so box corners, which sit at even offsets
            /// from the region's left and top, stay inside it. A 21 by 15 region gives scale 17,
            /// brackets of 10 by 7 and boxes of 2 to 5 brackets per side.
            /// </summary>
            private void BuildRuin(Map RuinMap, Region RuinRegion, RuinVariant RuinVariant)
            {
                var Width = RuinRegion.Width;
                if (Width % 2 == 0)
                    Width--;

                var Height = RuinRegion.Height;
                if (Height % 2 == 0)
                    Height--;

                var RuinScale = (int)Math.Sqrt(Width * Height);
                var BracketWidth = Width / 2;
                var BracketHeight = Height / 2;
                var BoxMinimumSize = 2;
                var BoxMaximumSize = Math.Min(Math.Min(BracketWidth, BracketHeight), 5);

                // Each generated box has its bracket size and position doubled onto the map, so a
                // box at bracket 1 with width 3 spans map offsets 2 to 8 from the ruin's left
                // edge.
                var LiveRegionSet = Maker.RandomConnectedRegions(RuinScale, () =>
                {
                    var RandomWidth = RandomSupport.NextRange(BoxMinimumSize, BoxMaximumSize);
                    var RandomHeight = RandomSupport.NextRange(BoxMinimumSize, BoxMaximumSize);

                    var Left = RandomSupport.NextRange(0, BracketWidth - RandomWidth);
                    var Right = Left + RandomWidth;

                    var Top = RandomSupport.NextRange(0, BracketHeight - RandomHeight);
                    var Bottom = Top + RandomHeight;

                    return new Region(RuinRegion.Left + (Left * 2), RuinRegion.Top + Top * 2, RuinRegion.Left + Right * 2, RuinRegion.Top + Bottom * 2);
                });

                // Boxes are carved in set order, frame to natural wall and interior to natural
                // floor, so a later box can wall across an earlier interior and an earlier frame
                // is reopened where a later interior covers it.
                foreach (var LiveRegion in LiveRegionSet)
                {
                    foreach (var Square in RuinMap.GetFrameSquares(LiveRegion))
                    {
                        Square.SetLit(RuinVariant.NaturalIsLit);

                        if (Square.Floor != null)
                            Generator.RemoveFloor(Square);

                        Generator.PlaceSolidWall(Square, RuinVariant.NaturalBarrier, WallSegment.Auto);
                    }

                    foreach (var Square in RuinMap.GetSquares(LiveRegion.Reduce(1)))
                    {
                        Square.SetLit(RuinVariant.NaturalIsLit);

                        if (Square.Wall != null)
                            Generator.RemoveWall(Square);

                        Generator.PlaceFloor(Square, RuinVariant.NaturalGround);
                    }
                }

                var RuinBuilding = new DistinctList<OpusBuilding>();

                // Enclosed empty spaces smaller than 4 by 4 are left untouched; larger ones become
                // buildings.
                foreach (var EmptyRegion in Maker.ScanBoundedRegions(RuinMap, RuinRegion))
                {
                    if (EmptyRegion.Width >= 4 && EmptyRegion.Height >= 4)
                    {
                        var AdjustRegion = EmptyRegion;

                        // While both sides are 9 or more, the region shrinks by 2 and its new
                        // frame is walled wherever no wall or passage exists, nesting the room
                        // inside the space.
                        while (AdjustRegion.Width >= 9 && AdjustRegion.Height >= 9)
                        {
                            AdjustRegion = AdjustRegion.Reduce(2);

                            foreach (var Square in RuinMap.GetFrameSquares(AdjustRegion).Where(S => S.Wall == null && S.Passage == null))
                            {
                                Generator.RemoveFloor(Square);
                                Generator.PlaceSolidWall(Square, RuinVariant.NaturalBarrier, WallSegment.Auto);
                            }
                        }

                        // A region still 9 or more wide keeps its left part, with Right pulled in
                        // by half the width, so width 11 loses 5, and the new frame's open squares
                        // are walled. Height is halved the same way below.
                        while (AdjustRegion.Width >= 9)
                        {
                            AdjustRegion = new Region(AdjustRegion.Left, AdjustRegion.Top, AdjustRegion.Right - (AdjustRegion.Width / 2), AdjustRegion.Bottom);

                            foreach (var Square in RuinMap.GetFrameSquares(AdjustRegion).Where(S => S.Wall == null && S.Passage == null))
                            {
                                Generator.RemoveFloor(Square);
                                Generator.PlaceSolidWall(Square, RuinVariant.NaturalBarrier, WallSegment.Auto);
                            }
                        }

                        while (AdjustRegion.Height >= 9)
                        {
                            AdjustRegion = new Region(AdjustRegion.Left, AdjustRegion.Top, AdjustRegion.Right, AdjustRegion.Bottom - (AdjustRegion.Height / 2));

                            foreach (var Square in RuinMap.GetFrameSquares(AdjustRegion).Where(S => S.Wall == null && S.Passage == null))
                            {
                                Generator.RemoveFloor(Square);
                                Generator.PlaceSolidWall(Square, RuinVariant.NaturalBarrier, WallSegment.Auto);
                            }
                        }

                        // Only the final AdjustRegion becomes the building: its squares form a
                        // zone at the variant's maximum difficulty, are lit, and take room barrier
                        // and room ground, one floor in five being broken ground when the variant
                        // has one.
                        var RuinZone = RuinMap.AddZone();

                        RuinZone.SetDifficulty(RuinVariant.MaximumDifficulty);

                        foreach (var Square in RuinMap.GetSquares(AdjustRegion))
                        {
                            Square.SetLit(true);

                            if (Square.Wall != null)
                                Generator.ReplaceWall(Square, RuinVariant.RoomBarrier);

                            if (Square.Floor != null)
                                Generator.ReplaceFloor(Square, (RuinVariant.BrokenGround != null && RandomSupport.Hit(Chance.OneIn5)) ? RuinVariant.BrokenGround : RuinVariant.RoomGround);

                            RuinZone.AddSquare(Square);
                        }

                        // An empty zone is dropped and no building is recorded for it.
                        if (RuinZone.Squares.Count == 0)
                            RuinMap.RemoveZone(RuinZone);
                        else
                            RuinBuilding.Add(new OpusBuilding(AdjustRegion));
                    }
                }

                // The entry lies on open floor in a random building, or anywhere in the ruin when
                // there are none; EnterAction is called with whatever square is picked.
                var EnterRegion = RandomSupport.GetRandomOrNull(RuinBuilding)?.Region ?? RuinRegion;
                var RuinEnterSquare = RandomSupport.GetRandomOrNull(RuinMap.GetSquares(EnterRegion).Where(S => S.Floor != null && S.Wall == null && S.Passage == null));
                RuinVariant.EnterAction(RuinEnterSquare);

                if (RuinVariant.ExitAction != null)
                {
                    // The exit prefers a building other than the entry's and also avoids doors;
                    // without another building it falls back to the whole ruin.
                    var ExitRegion = RandomSupport.GetRandomOrNull(RuinBuilding.Where(B => B.Region != EnterRegion))?.Region ?? RuinRegion;
                    var RuinExitSquare = RandomSupport.GetRandomOrNull(RuinMap.GetSquares(ExitRegion).Where(S => S.Floor != null && S.Passage == null && S.Wall == null && S.Door == null));
                    RuinVariant.ExitAction(RuinExitSquare);
                }

                // All squares of the ruin are joined to the entry. A punched square gets its
                // barrier's underlay as floor; natural ground there means the natural gate,
                // otherwise the room gate. A null gate leaves an open gap or, one time in five, an
                // illusionary wall; a visible door is broken and set ablaze one time in five.
                if (RuinEnterSquare != null)
                    Maker.ConnectSquares(RuinMap.GetSquares(RuinRegion), RuinEnterSquare, PunchSquare =>
                    {
                        var PunchBarrier = PunchSquare.Wall.Barrier;

                        Generator.PlaceFloor(PunchSquare, PunchBarrier.Underlay);

                        var Gate = (PunchSquare.Floor.Ground == RuinVariant.NaturalGround) ? RuinVariant.NaturalGate : RuinVariant.RoomGate;

                        if (Gate == null)
                        {
                            if (RandomSupport.Hit(Chance.OneIn5))
                                Generator.AdjustToIllusionaryWall(PunchSquare);
                            else
                                Generator.RemoveWall(PunchSquare);
                        }
                        else
                        {
                            Generator.RemoveWall(PunchSquare);
                            Generator.PlaceRandomVerticalDoor(PunchSquare, Gate, PunchBarrier);

                            if (PunchSquare.Door != null && !PunchSquare.Door.Secret && RandomSupport.Hit(Chance.OneIn5))
                            {
                                Generator.BreakDoor(PunchSquare);
                                Generator.PlaceSpill(PunchSquare, Codex.Volatiles.blaze, Clock.Zero);
                            }
                        }
                    });

                foreach (var Building in RuinBuilding)
                {
                    // Furnishing uses only the interior inside the building's walls. The trap set
                    // is taken after fixtures are placed, and coins, assets and boulders share it.
                    var BuildingSquareSet = RuinMap.GetSquares(Building.Region.Reduce(1)).ToDistinctList();

                    Generator.PlaceRoomFixtures(BuildingSquareSet);

                    var TrapSquareSet = BuildingSquareSet.Where(Generator.CanPlaceTrap).ToDistinctList();

                    Generator.PlaceRoomTraps(TrapSquareSet, RuinVariant.MaximumDifficulty);
                    Generator.PlaceRoomCoins(TrapSquareSet);
                    Generator.PlaceRoomAssets(TrapSquareSet);

                    Generator.PlaceRoomHorde(BuildingSquareSet);
                    Generator.PlaceRoomCharacter(BuildingSquareSet);

                    // One building in three gets a blaze on a square without a stash, with a
                    // random broken container placed there.
                    if (RandomSupport.Hit(Chance.OneIn3))
                    {
                        var RoomSpillSquare = RandomSupport.GetRandomOrNull(TrapSquareSet.Where(S => S.Stash == null));
                        if (RoomSpillSquare != null)
                        {
                            Generator.PlaceSpill(RoomSpillSquare, Codex.Volatiles.blaze, Clock.Zero);

                            var ContainerAsset = Generator.NewSpecificAsset(RoomSpillSquare, RandomSupport.GetRandomOrNull(Generator.ContainerItems), null);
                            Generator.BreakContainer(ContainerAsset);
                            Generator.PlaceAsset(RoomSpillSquare, ContainerAsset);
                        }
                    }

                    Maker.PlaceRoomBoulders(TrapSquareSet);
                }

                // Each natural-ground square outside passages is relit per the variant. Rolls
                // chain independently, so on a fully open square a pillar comes 1 in 5, a boulder
                // or water 4 in 25, a trap 16 in 125, and otherwise a creature or item may appear
                // if none stands there. Pillars placed earlier make later neighbours fail the open
                // test.
                foreach (var LiveSquare in RuinMap.GetSquares(RuinRegion).Where(S => S.Floor?.Ground == RuinVariant.NaturalGround && S.Passage == null))
                {
                    LiveSquare.SetLit(RuinVariant.NaturalIsLit);

                    if (LiveSquare.GetAdjacentSquares().All(S => S.Floor != null && S.Wall == null && S.Boulder == null && S.Door == null))
                    {
                        if (RandomSupport.Hit(Chance.OneIn5))
                        {
                            Generator.RemoveFloor(LiveSquare);
                            Generator.PlaceSolidWall(LiveSquare, RuinVariant.NaturalBarrier, WallSegment.Auto);
                        }
                        else if (RandomSupport.Hit(Chance.OneIn5))
                        {
                            // Within that branch water comes 1 in 5, otherwise a natural boulder.
                            if (RandomSupport.Hit(Chance.OneIn5))
                                Generator.ReplaceFloor(LiveSquare, Codex.Grounds.water);
                            else
                                Generator.PlaceBoulder(LiveSquare, RuinVariant.NaturalBlock, true, false, null, null);

                            if (RandomSupport.Hit(Chance.OneIn5))
                                Generator.PlaceRandomAsset(LiveSquare);
                        }
                        else if (RandomSupport.Hit(Chance.OneIn5))
                        {
                            Generator.PlaceTrap(LiveSquare, RuinVariant.MaximumDifficulty, false);
                        }
                        else if (LiveSquare.Character == null)
                        {
                            if (RandomSupport.Hit(Chance.OneIn10))
                                Generator.PlaceCharacter(LiveSquare, RuinVariant.MinimumDifficulty, RuinVariant.MaximumDifficulty, null);

                            if (RandomSupport.Hit(Chance.OneIn20))
                                Generator.PlaceRandomAsset(LiveSquare);
                        }
                    }
                    else if (LiveSquare.GetAdjacentSquares().Count(S => S.Wall != null && S.Wall.IsSolid()) == 7)
                    {
                        // A nook has seven solid walls around it and a single floor neighbour,
                        // which is its only access.
                        if (LiveSquare.GetNeighbourSquares().Count(S => S.Floor != null) == 1)
                        {
                            var CornerAccessSquare = RandomSupport.GetRandomOrNull(LiveSquare.GetNeighbourSquares().Where(S => S.Floor != null && S.Wall == null));
                            if (CornerAccessSquare != null)
                            {
                                // An access already holding a door or boulder is left alone;
                                // otherwise it is closed with iron bars 1 in 4, a simple natural
                                // wall 3 in 16, a boulder 9 in 64, or left open.
                                if (CornerAccessSquare.Door == null && CornerAccessSquare.Boulder == null)
                                {
                                    if (RandomSupport.Hit(Chance.OneIn4))
                                        Generator.PlaceWall(CornerAccessSquare, Codex.Barriers.iron_bars, WallStructure.Auto, WallSegment.Auto);
                                    else if (RandomSupport.Hit(Chance.OneIn4))
                                        Generator.PlaceWall(CornerAccessSquare, RuinVariant.NaturalBarrier, WallStructure.Simple, WallSegment.Auto);
                                    else if (RandomSupport.Hit(Chance.OneIn4))
                                        Generator.PlaceBoulder(CornerAccessSquare, RuinVariant.NaturalBlock, true, false, null, null);
                                }

                                // Half the nooks get a locked, trapped and stocked chest, the rest
                                // a random item.
                                if (RandomSupport.Hit(Chance.OneIn2))
                                {
                                    var CornerAsset = Generator.NewSpecificAsset(LiveSquare, Codex.Items.chest, null);
                                    CornerAsset.Container.Locked = true;
                                    CornerAsset.Container.Trap = Maker.RandomContainerTrap(LiveSquare, RuinVariant.MaximumDifficulty);
                                    Generator.StockContainer(LiveSquare, CornerAsset);
                                    Generator.PlaceAsset(LiveSquare, CornerAsset);
                                }
                                else
                                {
                                    Generator.PlaceRandomAsset(LiveSquare);
                                }

                                // The guard is the first option that fits: a non-head creature in
                                // the nook, a trap in the nook, a trap on the access, or a blaze
                                // on the access; the nook's occupant is then passed to
                                // SnoozeCharacter.
                                if (Generator.CanPlaceCharacter(LiveSquare) && RandomSupport.Hit(Chance.OneIn2))
                                    Generator.PlaceCharacter(LiveSquare, RuinVariant.MinimumDifficulty, RuinVariant.MaximumDifficulty, E => !E.IsHead);
                                else if (Generator.CanPlaceTrap(LiveSquare) && RandomSupport.Hit(Chance.OneIn2))
                                    Generator.PlaceTrap(LiveSquare, RuinVariant.MaximumDifficulty, false);
                                else if (Generator.CanPlaceTrap(CornerAccessSquare))
                                    Generator.PlaceTrap(CornerAccessSquare, RuinVariant.MaximumDifficulty, false);
                                else
                                    Generator.PlaceSpill(CornerAccessSquare, Codex.Volatiles.blaze, Clock.Zero);

                                Maker.SnoozeCharacter(LiveSquare.Character);
                            }
                        }
                    }
                }

                // With a room block set, each room-barrier wall crumbles 1 in 8 into broken ground
                // topped by a boulder; 1 in 8 of those boulders is broken and set ablaze unless
                // every neighbour is a wall.
                if (RuinVariant.RoomBlock != null)
                {
                    foreach (var LiveSquare in RuinMap.GetSquares(RuinRegion).Where(S => S.Wall?.Barrier == RuinVariant.RoomBarrier))
                    {
                        if (RandomSupport.Hit(Chance.OneIn8))
                        {
                            Generator.RemoveWall(LiveSquare);
                            Generator.PlaceFloor(LiveSquare, RuinVariant.BrokenGround);
                            Generator.PlaceBoulder(LiveSquare, RuinVariant.RoomBlock, true, false, null, null);

                            if (RandomSupport.Hit(Chance.OneIn8))
                            {
                                if (!LiveSquare.GetNeighbourSquares().All(S => S.Wall != null))
                                {
                                    Generator.BreakBoulder(LiveSquare);
                                    Generator.PlaceSpill(LiveSquare, Codex.Volatiles.blaze, Clock.Zero);
                                }
                            }
                        }
                    }
                }

                // RepairMap runs last, after every wall, floor and door in the ruin has been
                // changed.
                Generator.RepairMap(RuinMap, RuinRegion);
            }

            /// <summary>
            /// Materials and settings for one ruin look. A null NaturalGate or RoomGate turns
            /// punched walls into gaps or illusionary walls, a null BrokenGround disables broken
            /// room floor, and a null RoomBlock skips the rubble pass. ExitAction is optional while
            /// EnterAction is always called.
            /// </summary>
            private sealed class RuinVariant
            {
                public Barrier NaturalBarrier;
                public Ground NaturalGround;
                public Gate NaturalGate;
                public Block NaturalBlock;
                public bool NaturalIsLit;
                public Barrier RoomBarrier;
                public Ground RoomGround;
                public Block RoomBlock;
                public Ground BrokenGround;
                public Gate RoomGate;
                /// <summary>
                /// Difficulty band for creatures; MaximumDifficulty also sets room zones, traps and
                /// chest traps.
                /// </summary>
                public int MinimumDifficulty;
                public int MaximumDifficulty;
                public Action<Square> EnterAction;
                public Action<Square> ExitAction;
            }
        }
    }
}
