/*
 * Turns one overland section into a town of one of three variants: all but the section's outer
 * ring is floored and lit as one spawn-restricted zone, then cut into a three by three grid of
 * lots whose middle lot is the plaza. The plaza midpoint is joined to the station, which Make
 * builds before any section. Buildings stand on the other lots and take their roles in random
 * order, each in its own spawn-restricted zone. BuildSewers then gets the building list and an
 * optional prisoner, and RepairBoundary walls the section's edge last.
 */
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class TownBuilder : Builder
        {
            public TownBuilder(OpusMaker Maker) : base(Maker)
            {
                this.TownVariance = new Variance<TownVariant>(new[]
                {
                    new TownVariant() { Name = "Hamlet", BuildingBarrier = Codex.Barriers.wooden_wall, OutsideBarrier = Codex.Barriers.tree, OutsideGround = Codex.Grounds.dirt, BuildingGround = Codex.Grounds.wooden_floor, AccentGround = Codex.Grounds.grass, BuildingGate = Codex.Gates.wooden_door, MayorEntity = Codex.Entities.mayor },
                    new TownVariant() { Name = "Village", BuildingBarrier = Codex.Barriers.wooden_wall, OutsideBarrier = Codex.Barriers.wooden_wall, OutsideGround = Codex.Grounds.grass, BuildingGround = Codex.Grounds.wooden_floor, AccentGround = Codex.Grounds.stone_path, BuildingGate = Codex.Gates.wooden_door, MayorEntity = Codex.Entities.mayor },
                    new TownVariant() { Name = "Township", BuildingBarrier = Codex.Barriers.stone_wall, OutsideBarrier = Codex.Barriers.stone_wall, OutsideGround = Codex.Grounds.stone_path, BuildingGround = Codex.Grounds.stone_floor, AccentGround = Codex.Grounds.marble_floor, BuildingGate = Codex.Gates.wooden_door, MayorEntity = Codex.Entities.mayor },
                });
            }

            /// <summary>
            /// Lays a town over the section: open ground, a plaza in the middle lot of a three by
            /// three grid holding the portal to the station, and buildings on the other lots (a
            /// town hall with its mayor, shops, a shrine and houses), then the sewers below.
            /// </summary>
            public void Build(OpusSection Section)
            {
                // NextVariant supplies the barrier, ground, gate and mayor used all through this
                // build, so every building of one town shares its materials.
                var TownVariant = TownVariance.NextVariant();

                // Make later names the section's overland area from this; left null, the area
                // would be named Wilderness.
                Section.OverlandAreaName = TownVariant.Name;

                var TownMap = Maker.OverlandMap;
                var TownRegion = Section.Region.Reduce(1);

                foreach (var Square in TownMap.GetSquares(TownRegion))
                {
                    Generator.PlaceFloor(Square, TownVariant.OutsideGround);
                    Square.SetLit(true);
                }

                var TownZone = TownMap.AddZone();
                TownZone.AddRegion(TownRegion);
                TownZone.SetSpawnRestricted(true);

                // Lots of 7 squares; each building keeps a street of one square on its top and left.
                var LotSize = TownRegion.Width / 3;
                // Columns and rows run from 0 to 2; integer division leaves any remainder of the
                // width past the third lot as outside ground on the right and bottom (for a width
                // of 22, LotSize is 7 and one column is left over).
                Region LotRegion(int Column, int Row) => new Region(TownRegion.Left + Column * LotSize, TownRegion.Top + Row * LotSize, TownRegion.Left + (Column + 1) * LotSize - 1, TownRegion.Top + (Row + 1) * LotSize - 1);

                var PlazaRegion = LotRegion(1, 1);
                foreach (var Square in TownMap.GetSquares(PlazaRegion))
                    Generator.PlaceFloor(Square, TownVariant.AccentGround);

                // Depends on Station.Build having already run.
                Maker.Station.ConnectTownPortal(TownMap[PlazaRegion.Midpoint()], TownVariant.BuildingBarrier, TownVariant.BuildingGround);

                var BuildingList = new DistinctList<OpusBuilding>();
                foreach (var Column in NumberHelper.NumberSeries(3))
                {
                    foreach (var Row in NumberHelper.NumberSeries(3))
                    {
                        // The plaza is always skipped; other lots are skipped one time in four,
                        // but only once a building exists, so lot (0, 0), visited first, always
                        // gets one and a town has one to eight buildings.
                        if ((Column == 1 && Row == 1) || (BuildingList.Count > 0 && Chance.OneIn4.Hit()))
                            continue;

                        var Lot = LotRegion(Column, Row);
                        // For a 7-square lot this region is 6 by 6.
                        var BuildingRegion = new Region(Lot.Left + 1, Lot.Top + 1, Lot.Right, Lot.Bottom);

                        Generator.PlaceRoom(TownMap, TownVariant.BuildingBarrier, TownVariant.BuildingGround, BuildingRegion);

                        // The door opens on the side that faces the plaza.
                        var Middle = BuildingRegion.Midpoint();
                        // Rows 0 and 2 take a door mid-bottom or mid-top; row 1 holds only columns
                        // 0 and 2, since the plaza is skipped, so those take a door in the right
                        // or left wall.
                        if (Row != 1)
                            Generator.PlaceClosedHorizontalDoor(TownMap[Middle.X, Row == 0 ? BuildingRegion.Bottom : BuildingRegion.Top], TownVariant.BuildingGate, TownVariant.BuildingBarrier);
                        else
                            Generator.PlaceClosedVerticalDoor(TownMap[Column == 0 ? BuildingRegion.Right : BuildingRegion.Left, Middle.Y], TownVariant.BuildingGate, TownVariant.BuildingBarrier);

                        BuildingList.Add(new OpusBuilding(BuildingRegion));
                    }
                }

                // In random order: the town hall, two shops, a shrine, and houses for the rest.
                var BuildingIndex = 0;
                // Roles follow the running index, so a town with fewer than four buildings lacks
                // the later roles: with a single building it has only the town hall.
                foreach (var Building in RandomSupport.EnumerateRandom(BuildingList))
                {
                    var BuildingZone = TownMap.AddZone();
                    BuildingZone.ForceRegion(Building.Region);
                    BuildingZone.SetSpawnRestricted(true);

                    var MiddleSquare = TownMap[Building.Region.Midpoint()];
                    var InnerSquareList = TownMap.GetSquares(Building.Region.Reduce(1)).ToDistinctList();

                    switch (BuildingIndex++)
                    {
                        case 0:
                            var Mayor = Maker.NewGoodCharacter(MiddleSquare, TownVariant.MayorEntity);
                            Generator.ResidentSquare(Mayor, MiddleSquare);
                            Generator.PlaceCharacter(MiddleSquare, Mayor);
                            break;

                        case 1:
                        case 2:
                            var Shop = Maker.NextRandomShop();
                            Generator.PlaceShop(MiddleSquare, Shop, RandomSupport.NextRange(5, 10));
                            // VisitShopArray is indexed by Shop.Index, so it needs an entry for
                            // every shop NextRandomShop can return.
                            BuildingZone.InsertTrigger().Add(Delay.Zero, Codex.Tricks.VisitShopArray[Shop.Index]).SetTarget(MiddleSquare);
                            break;

                        case 3:
                            var Shrine = Maker.NextRandomShrine();
                            Generator.PlaceShrine(MiddleSquare, Shrine);
                            BuildingZone.InsertTrigger().Add(Delay.Zero, Codex.Tricks.VisitShrineArray[Shrine.Index]).SetTarget(MiddleSquare);
                            break;

                        default:
                            // InnerSquareList comes from Region.Reduce(1), keeping the bed and
                            // room assets off the building's outer ring.
                            Generator.PlaceFixture(InnerSquareList.GetRandom(), Codex.Features.bed);
                            Generator.PlaceRoomAssets(InnerSquareList);
                            break;
                    }
                }

                // One town in two keeps a prisoner caged in its sewers.
                var SecureEntity = Chance.OneIn2.Hit() ? Maker.RandomMercenaryEntity(Section) : null;
                // The prisoner is only created at the section midpoint on the underground map, not
                // placed; when the chance misses or no mercenary entity comes back, BuildSewers
                // gets null.
                var SecureCharacter = SecureEntity != null ? Generator.NewCharacter(Maker.UndergroundMap[Section.Region.Midpoint()], SecureEntity) : null;
                if (SecureCharacter != null)
                    Generator.NeutralCharacter(SecureCharacter);

                BuildSewers(Section, TownMap, BuildingList, SecureCharacter);

                // Runs over the full section rather than TownRegion, so the void outer ring
                // becomes OutsideBarrier wherever it touches floor, while squares already floored,
                // such as the openings LayoutSections carved to neighbours, stay open.
                Maker.RepairBoundary(TownMap, Section.Region, TownVariant.OutsideBarrier, TownVariant.OutsideGround, false);
            }

            private readonly Variance<TownVariant> TownVariance;
        }
    }
}
