/*
 * Builds a walled fort in the largest clearing of an overland section. It makes a lit circular
 * floor ringed by wall with one locked gate, an optional moat and drawbridge, and random walled
 * rooms inside. It may add a barred prisoner with a locked box of gear, and always attempts
 * firearm-skilled soldiers and beds. Steps run in a fixed order because later ones query what
 * earlier ones placed: rooms wall only fort ground, connection starts from fort-ground squares,
 * and the prison, soldier and bed searches read the finished walls and floors. The fort size is
 * chosen once from the clearing radius and drives every later extent.
 */
using System;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    partial class OpusMaker
    {
        /// <summary>
        /// Holds a rotation of outpost looks; each Build call draws the next one and uses only its
        /// name, ground, barrier, gate, moat and drawbridge.
        /// </summary>
        private sealed class OutpostBuilder : Builder
        {
            public OutpostBuilder(OpusMaker Maker) : base(Maker)
            {
                // Only one variant is listed, so every outpost uses these materials; adding
                // entries here widens the choice without touching Build.
                OutpostVariance = new Variance<OutpostVariant>(new OutpostVariant[]
                {
                    new OutpostVariant()
                    {
                        Name = "Outpost",
                        Moat = Codex.Grounds.water,
                        Drawbridge = Codex.Platforms.wooden_bridge,
                        Ground = Codex.Grounds.stone_floor,
                        Barrier = Codex.Barriers.stone_wall,
                        Gate = Codex.Gates.wooden_door,
                    },
                });
            }

            /// <summary>
            /// The fort's centre and available radius come entirely from the section's largest
            /// clearing, and all placement happens on Maker.OverlandMap.
            /// </summary>
            public void Build(OpusSection Section)
            {
                var OutpostVariant = OutpostVariance.NextVariant();

                Section.OverlandAreaName = OutpostVariant.Name;

                var OverlandMap = Maker.OverlandMap;
                var OverlandClearing = Section.LargestClearing;

                var FortCircle = OverlandClearing.Circle;
                var FortCenterX = FortCircle.X;
                var FortCenterY = FortCircle.Y;
                // Radius of the inner floor circle, stepped down from 6 to 4 to 2 until it is
                // smaller than the clearing radius. A radius of 7 keeps 6, 5 gives 4 and 3 gives
                // 2; at radius 2 or less the size stays 2 even though it no longer fits inside.
                var FortSize = 6;

                if (FortSize >= FortCircle.Radius)
                    FortSize = 4;

                if (FortSize >= FortCircle.Radius)
                    FortSize = 2; // absolute minimum possible space for use as a fortification.

                // fortification boundary.
                var FortRegion = new Region(FortCenterX - FortSize - 1, FortCenterY - FortSize - 1, FortCenterX + FortSize + 1, FortCenterY + FortSize + 1);
                // The outer squares of this same circle become the wall ring, so FortRegion, one
                // square beyond the radius on each side, bounds the ring; size 6 at centre (20,20)
                // spans 13 to 27 on both axes.
                var FortInnerCircle = new Circle(FortCenterX, FortCenterY, FortSize);

                var FortCentreSquare = OverlandMap[FortCenterX, FortCenterY];

                // The gate is a random square at distance FortSize + 1 from the centre; the ring
                // loop below skips this exact square so its door survives.
                var GateSquare = RandomSupport.GetRandomOrNull(FortCentreSquare.GetNeighbourSquares(FortSize + 1));

                // Inner squares are lit and floored with the variant ground first, replacing
                // whatever clearing ground was there; every later test for the fort interior
                // relies on this ground.
                foreach (var Square in OverlandMap.GetCircleInnerSquares(FortInnerCircle))
                {
                    Square.SetLit(true);
                    Generator.PlaceFloor(Square, OutpostVariant.Ground);
                }

                // The floor goes down before the door so the door sits on it; the door is locked
                // and built from the variant's gate set in its barrier.
                Generator.PlaceFloor(GateSquare, OutpostVariant.Ground);
                Generator.PlaceLockedVerticalDoor(GateSquare, OutpostVariant.Gate, OutpostVariant.Barrier, false, false, null, null);

                // Every ring square except the gate loses any floor and becomes solid wall,
                // closing the fort.
                foreach (var Square in OverlandMap.GetCircleOuterSquares(FortInnerCircle))
                {
                    if (Square != GateSquare)
                    {
                        if (Square.Floor != null)
                            Generator.RemoveFloor(Square);

                        Generator.PlaceSolidWall(Square, OutpostVariant.Barrier, WallSegment.Auto);
                    }
                }

                var HasMoat = Chance.Always;

                // A moat needs at least four spare squares between the fort radius and the
                // clearing radius, so size 6 needs radius 10 or more.
                if (FortSize <= FortCircle.Radius - 4 && RandomSupport.Hit(HasMoat))
                {
                    // Scans one square beyond the bounding box and turns dirt that touches a wall
                    // of the fort's barrier into moat, so only dirt hugging the walls floods and
                    // other grounds stay as they are.
                    foreach (var Square in OverlandMap.GetSquares(FortRegion.Expand(1)))
                    {
                        if (Square.Floor?.Ground == Codex.Grounds.dirt)
                        {
                            if (Square.GetAdjacentSquares().Any(S => S.Wall?.Barrier == OutpostVariant.Barrier))
                            {
                                Generator.ReplaceFloor(Square, OutpostVariant.Moat);
                            }
                        }
                    }

                    // The drawbridge goes on a compass neighbour of the gate that became moat; if
                    // none flooded, no bridge is placed.
                    var DrawbridgeSquare = RandomSupport.GetRandomOrNull(GateSquare.GetCompassSquares(1).Where(S => S.Floor?.Ground == OutpostVariant.Moat));
                    if (DrawbridgeSquare != null)
                        Generator.PlaceBridge(DrawbridgeSquare, OutpostVariant.Drawbridge, BridgeOrientation.Auto);

                    // Unbridged water in the same area, including water not made by the moat step,
                    // gets a random creature within the section's difficulty range with a 1 in 8
                    // chance per square.
                    foreach (var Square in OverlandMap.GetSquares(FortRegion.Expand(1)))
                    {
                        if (Square.Bridge == null && Square.Floor?.Ground == Codex.Grounds.water && RandomSupport.Hit(Chance.OneIn8))
                            Generator.PlaceRandomCharacter(Square, Section.MinimumDifficulty, Section.MaximumDifficulty);
                    }
                }

                // One fewer room than the fort size is attempted, so size 6 tries five rooms, 4
                // tries three and 2 tries one.
                var FortRegionCount = FortSize - 1;
                var FortRegionList = new DistinctList<Region>(FortRegionCount);

                foreach (var FortIndex in NumberHelper.NumberSeries(FortRegionCount))
                {
                    // The do-while runs the body for retry indexes 0 through 5, so up to six draws
                    // per room; if all six repeat an existing region, that room is dropped.
                    const int FortRetryLimit = 5;
                    var FortRetryIndex = 0;

                    do
                    {
                        // Room corners sit on a grid of every second square starting one in from
                        // the fort's left and top edge. With size 6 and centre x 20, Left 0 and
                        // Right 5 map to columns 15 and 25; size 2 always yields Left 0 and Right
                        // 1, giving columns 19 to 21.
                        var Left = RandomSupport.NextRange(0, FortSize - 2);
                        var Right = Left + RandomSupport.NextRange(1, FortSize - Left - 1);
                        var Top = RandomSupport.NextRange(0, FortSize - 2);
                        var Bottom = Top + RandomSupport.NextRange(1, FortSize - Top - 1);
                        var SeedLeft = FortCenterX - FortSize + 1 + (Left * 2);
                        var SeedTop = FortCenterY - FortSize + 1 + (Top * 2);
                        var SeedRight = FortCenterX - FortSize + 1 + (Right * 2);
                        var SeedBottom = FortCenterY - FortSize + 1 + (Bottom * 2);
                        var Region = new Region(SeedLeft, SeedTop, SeedRight, SeedBottom);

                        if (!FortRegionList.Contains(Region))
                        {
                            FortRegionList.Add(Region);
                            break;
                        }
                    }
                    while (FortRetryIndex++ < FortRetryLimit);
                }

                foreach (var RoomRegion in FortRegionList)
                {
                    // Only frame squares still on fort ground and free of door or passage become
                    // wall, so rooms never replace the outer ring, the gate or squares outside the
                    // circle, and overlapping rooms share walls.
                    foreach (var Square in OverlandMap.GetFrameSquares(RoomRegion))
                    {
                        if (Square.Floor?.Ground == OutpostVariant.Ground && Square.Door == null && Square.Passage == null)
                        {
                            Generator.RemoveFloor(Square);
                            Generator.PlaceSolidWall(Square, OutpostVariant.Barrier, WallSegment.Auto);
                        }
                    }
                }

                // The square one step from the gate toward the centre is reopened if a room wall
                // landed on it, so the gate always leads into the fort.
                var EnterSquare = GateSquare.Adjacent(GateSquare.AsDirection(FortCentreSquare), 1);
                if (EnterSquare.Wall != null)
                {
                    Generator.RemoveWall(EnterSquare);
                    Generator.PlaceFloor(EnterSquare, OutpostVariant.Ground);
                }

                // The dirt around the fort is repaired, then every fort-ground square is joined to
                // the entry square; where a wall blocks the way, the punched square gets a random
                // door of the fort's gate type set in that wall's barrier.
                Maker.RepairVeranda(OverlandMap, FortRegion.Expand(1), Codex.Grounds.dirt, true);
                Maker.ConnectSquares(OverlandMap.GetSquares(FortRegion).Where(S => S.Floor?.Ground == OutpostVariant.Ground), EnterSquare, PunchSquare =>
                {
                    Generator.PlaceRandomVerticalDoor(PunchSquare, OutpostVariant.Gate, PunchSquare.Wall.Barrier);
                });

                // A prison is a fort-ground square with walls on seven of its eight adjacent
                // squares and exactly one doorless floor neighbour, i.e. a dead-end nook.
                var PrisonSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetSquares(FortRegion).Where(S => S.Floor?.Ground == OutpostVariant.Ground &&
                    S.GetAdjacentSquares().Count(a => a.Wall != null) == 7 && S.GetNeighbourSquares().Count(b => b.Floor != null && b.Door == null) == 1));
                if (PrisonSquare != null)
                {
                    var CaptureSquare = RandomSupport.GetRandomOrNull(PrisonSquare.GetNeighbourSquares().Where(S => S.Floor != null && S.Door == null));
                    if (CaptureSquare != null)
                    {
                        // Iron bars on the nook's only opening seal in the mercenary placed next.
                        Generator.PlaceWall(CaptureSquare, Codex.Barriers.iron_bars, WallStructure.Auto, WallSegment.Auto);

                        Generator.PlaceCharacter(PrisonSquare, Maker.RandomMercenaryEntity(Section));

                        var RescueCharacter = PrisonSquare.Character;
                        if (RescueCharacter != null)
                        {
                            Maker.SnoozeCharacter(RescueCharacter);

                            // The box goes on the square past the bars, continuing the line from
                            // prison through capture square; if that square is not open floor free
                            // of character, door and wall, any such square in the fort is used,
                            // and failing that the prison square itself.
                            var RescueOutsideSquare = CaptureSquare.Adjacent(PrisonSquare.AsDirection(CaptureSquare), 1);
                            if (!IsRescueSquare(RescueOutsideSquare))
                                RescueOutsideSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetSquares(FortRegion).Where(S => IsRescueSquare(S))) ?? PrisonSquare;

                            // The box is locked and trapped with a trap scaled by the section's
                            // distance.
                            var RescueAsset = Generator.NewSpecificAsset(RescueOutsideSquare, Codex.Items.large_box, null);
                            RescueAsset.Container.Locked = true;
                            RescueAsset.Container.Trap = Maker.RandomContainerTrap(RescueOutsideSquare, Section.Distance);
                            Generator.PlaceAsset(RescueOutsideSquare, RescueAsset);

                            // The mercenary's gear is stripped: containers are set loose on the
                            // box square and everything else goes into the box's stash.
                            var EquipmentItemList = RescueCharacter.Inventory.RemoveAllAssets();

                            foreach (var EquipmentItem in EquipmentItemList)
                            {
                                if (EquipmentItem.Container != null)
                                    Generator.PlaceAsset(RescueOutsideSquare, EquipmentItem);
                                else
                                    RescueAsset.Container.Stash.Add(EquipmentItem);
                            }

                            static bool IsRescueSquare(Square S) => S.Floor != null && S.Character == null && S.Door == null && S.Wall == null;
                        }
                    }
                }

                // Soldier candidates are non-mercenary encounter entities whose startup includes
                // firearms. Each weight is the highest challenge minus the entity's own, so lower
                // challenge is likelier and the toughest get zero weight; challenges 3, 5 and 9
                // give weights 6, 4 and 0.
                var FortSoldierEntityArray = Codex.Entities.List.Where(E => E.Startup.HasSkill(Codex.Skills.firearms) && !E.IsMercenary && E.IsEncounter).OrderBy(E => E.Level).ToArray();
                var FortSoldierMaxChallenge = FortSoldierEntityArray.Max(E => E.Challenge);
                var FortSoldierPool = FortSoldierEntityArray.ToProbability(E => FortSoldierMaxChallenge - E.Challenge);

                // Places 1d3+3, that is four to six, soldiers on free, doorless fort-ground
                // squares; a roll that finds no free square places nothing.
                foreach (var FortCharacterIndex in NumberHelper.NumberSeries(RandomSupport.Roll(1.d3() + 3)))
                {
                    var FortSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetSquares(FortRegion).Where(S => S.Floor?.Ground == OutpostVariant.Ground && S.Door == null && S.Character == null));
                    if (FortSquare != null)
                        Generator.PlaceCharacter(FortSquare, RandomSupport.GetRandomOrNull(FortSoldierPool));
                }

                // Places 1d3+1, two to four, beds on fort-ground squares where features can go and
                // that Maker.IsCorner accepts, with walls on one test and unobstructed floor on
                // the other.
                foreach (var FortBedIndex in NumberHelper.NumberSeries(RandomSupport.Roll(1.d3() + 1)))
                {
                    var FortSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetSquares(FortRegion).Where(S => S.Floor?.Ground == OutpostVariant.Ground && Generator.CanPlaceFeature(S) && Maker.IsCorner(S, a => a.Wall != null, b => b.Floor != null && b.Boulder == null && b.Fixture == null && b.Door == null)));
                    if (FortSquare != null)
                        Generator.PlaceFixture(FortSquare, Codex.Features.bed, null);
                }
            }

            /// <summary>
            /// Shared by every Build call on this builder.
            /// </summary>
            private readonly Variance<OutpostVariant> OutpostVariance;

            /// <summary>
            /// Material set for one outpost look; Name becomes the overland area name and is also
            /// what ToString shows.
            /// </summary>
            private sealed class OutpostVariant
            {
                public string Name;
                public Ground Ground;
                public Barrier Barrier;
                public Gate Gate;
                public Ground Moat;
                public Platform Drawbridge;

                public override string ToString() => Name;
            }
        }
    }
}
