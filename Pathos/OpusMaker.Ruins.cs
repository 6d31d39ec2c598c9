/*
 * Builds a ruin on a section's surface and a stack of cavern levels beneath it. The surface ruin
 * is laid in a reduced region with tree and stone-wall styling, then thinned, lit and joined to
 * the section's open squares. Its entrance callback records the square that holds the staircase
 * down. The underground site is created once per world under an escaped module term. Each level's
 * entry and exit callbacks chain staircases down from the square above, and the deepest level
 * holds a transportal home and a unique boss. Later ruins reuse an existing site by pointing their
 * staircase at its first level.
 */
using Inv.Support;
using Pathos;
using System.Linq;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class RuinsBuilder : Builder
        {
            public RuinsBuilder(OpusMaker Maker) : base(Maker)
            {
            }

            public void Build(OpusSection Section)
            {
                Section.OverlandAreaName = "Ruins";

                var OverlandMap = Maker.OverlandMap;

                var AboveRegion = Section.Region.Reduce(3);

                // Filled in when BuildRuin runs the surface EnterAction. The connection step and
                // both underground branches read it.
                Square? AboveEntranceSquare = null;

                var AboveVariant = new RuinVariant()
                {
                    NaturalBarrier = Codex.Barriers.tree,
                    NaturalGround = Codex.Grounds.dirt,
                    NaturalGate = null,
                    NaturalBlock = Codex.Blocks.wooden_barrel,
                    NaturalIsLit = true,
                    RoomBarrier = Codex.Barriers.stone_wall,
                    RoomGround = Codex.Grounds.stone_floor,
                    RoomBlock = Codex.Blocks.stone_boulder,
                    BrokenGround = Codex.Grounds.stone_path,
                    RoomGate = Codex.Gates.wooden_door,
                    MinimumDifficulty = Section.MinimumDifficulty,
                    MaximumDifficulty = Section.MaximumDifficulty,
                    EnterAction = EnterSquare =>
                    {
                        AboveEntranceSquare = EnterSquare;

                        // Placed without a destination. The underground code later places a
                        // staircase on this same square that leads to the first level's up square.
                        Generator.PlacePassage(EnterSquare, Codex.Portals.stone_staircase_down, null);
                    },
                    ExitAction = null
                };

                BuildRuin(OverlandMap, AboveRegion, AboveVariant);

                Maker.RepairVeranda(OverlandMap, AboveRegion, Codex.Grounds.dirt, true);

                foreach (var Square in OverlandMap.GetSquares(AboveRegion))
                {
                    Square.SetLit(true);

                    // Every tree square gets natural ground underneath, so a tree removed on the 1
                    // in 4 roll leaves a floor. If every neighbour still has a wall, a barrel
                    // fills the gap.
                    if (Square.Wall?.Barrier == AboveVariant.NaturalBarrier)
                    {
                        this.Generator.PlaceFloor(Square, AboveVariant.NaturalGround);
                        if (RandomSupport.Hit(Chance.OneIn4))  // Some trees can be removed
                        {
                            Generator.RemoveWall(Square);
                            if (Square.GetNeighbourSquares().All(S => S.Wall != null))
                                Generator.PlaceBoulder(Square, AboveVariant.NaturalBlock, true, false, null, null);
                        }
                    }
                    else if (Square.Wall?.Barrier == Codex.Barriers.iron_bars)
                    {
                        Generator.RemoveWall(Square);
                    }

                }

                // This second veranda pass covers the whole section, including the part outside
                // the reduced AboveRegion.
                Maker.RepairVeranda(OverlandMap, Section.Region, Codex.Grounds.dirt, true);

                // Joins the section's open squares to the ruin entrance. Each square punched
                // through gets natural ground if it has no floor, and loses its wall.
                Maker.ConnectSquares(OverlandMap.GetSquares(Section.Region).Where(S => S.Floor != null && S.Wall == null), AboveEntranceSquare, PunchSquare =>
                {
                    if (PunchSquare.Floor == null)
                        this.Generator.PlaceFloor(PunchSquare, AboveVariant.NaturalGround);

                    Generator.RemoveWall(PunchSquare);
                });

                var BelowModuleTerm = this.Generator.EscapedModuleTerm("Ruins");

                if (!this.Generator.Adventure.World.HasSite(BelowModuleTerm))
                {
                    var BelowSite = this.Generator.Adventure.World.AddSite(BelowModuleTerm);

                    // Rolling 1d2 and adding 3 gives 4 or 5 levels.
                    var BelowCount = RandomSupport.Roll(DiceExtension.d2(1) + 3);

                    var BelowEntranceSquare = AboveEntranceSquare;

                    for (var BelowIndex = 1; BelowIndex <= BelowCount; BelowIndex++)
                    {
                        var BelowRadius = 16;
                        // Each level is a 33 by 33 map: 16 * 2 + 1.
                        var BelowDiameter = (BelowRadius * 2) + 1;

                        var BelowMap = this.Generator.Adventure.World.AddMap(BelowModuleTerm + " " + BelowIndex, BelowDiameter, BelowDiameter);
                        // Difficulty rises by one per level, so section distance 6 gives levels at
                        // 7, 8, 9 and 10.
                        BelowMap.SetDifficulty(Section.Distance + BelowIndex);
                        // Only the deepest level is terminal.
                        BelowMap.SetTerminal(BelowIndex == BelowCount);
                        BelowMap.SetAtmosphere(this.Codex.Atmospheres.cavern);

                        var BelowLevel = BelowSite.AddLevel(BelowIndex, BelowMap);

                        var BelowVariant = new RuinVariant()
                        {
                            NaturalBarrier = Codex.Barriers.cave_wall,
                            NaturalGround = Codex.Grounds.cave_floor,
                            NaturalGate = null,
                            NaturalBlock = Codex.Blocks.clay_boulder,
                            NaturalIsLit = RandomSupport.Hit(Chance.ThreeIn4),
                            RoomBarrier = Codex.Barriers.stone_wall,
                            RoomGround = Codex.Grounds.stone_floor,
                            RoomBlock = Codex.Blocks.stone_boulder,
                            BrokenGround = Codex.Grounds.stone_path,
                            RoomGate = Codex.Gates.wooden_door,
                            MinimumDifficulty = Generator.MinimumDifficulty(BelowMap),
                            MaximumDifficulty = Generator.MaximumDifficulty(BelowMap),
                            EnterAction = EnterSquare =>
                            {
                                // The entry becomes this level's up transition. A staircase pair
                                // then links it with BelowEntranceSquare, which is the surface
                                // entrance for level 1 and the previous level's exit after that.
                                BelowLevel.SetTransitions(EnterSquare, null);

                                this.Generator.PlacePassage(BelowEntranceSquare, Codex.Portals.stone_staircase_down, EnterSquare);
                                Generator.PlacePassage(EnterSquare, Codex.Portals.stone_staircase_up, BelowEntranceSquare);
                            },
                            ExitAction = ExitSquare =>
                            {
                                // These closures read BelowIndex and BelowEntranceSquare when they
                                // run, so they match this level only while invoked within this
                                // iteration's BuildRuin call.
                                if (BelowCount > 1)
                                {
                                    if (BelowIndex == BelowCount)
                                    {
                                        // The deepest level gets a transportal back to the surface
                                        // entrance and a boss picked from three unique entities,
                                        // carrying a generated unique item.
                                        this.Generator.PlacePassage(ExitSquare, this.Codex.Portals.transportal, AboveEntranceSquare);

                                        var Boss = Maker.NewEvilCharacter(ExitSquare, Maker.SelectUniqueEntity(new Entity[] { Codex.Entities.Huhetotl, Codex.Entities.Maugneshaagar, Codex.Entities.Nalzok }));
                                        Generator.GainCarriedAsset(Boss, Generator.GenerateUniqueAsset(ExitSquare));
                                        Generator.PlaceCharacter(ExitSquare, Boss);
                                    }
                                    else
                                    {
                                        // Other levels get a staircase down with no destination
                                        // yet, recorded as the level's down transition. Storing it
                                        // in BelowEntranceSquare lets the next level's EnterAction
                                        // link to it.
                                        Generator.PlacePassage(ExitSquare, Codex.Portals.stone_staircase_down, null);
                                        BelowLevel.SetTransitions(BelowLevel.UpSquare, ExitSquare);
                                        BelowEntranceSquare = ExitSquare;
                                    }
                                }
                            }
                        };

                        BuildRuin(BelowMap, BelowMap.Region, BelowVariant);

                        BelowMap.AddArea(BelowModuleTerm).AddMapZones();
                    }
                }
                else
                {
                    // The site already exists, so this ruin's entrance leads to the first level's
                    // up square and shares the existing levels.
                    this.Generator.PlacePassage(AboveEntranceSquare, Codex.Portals.stone_staircase_down, this.Generator.Adventure.World.GetSite(BelowModuleTerm).FirstLevel.UpSquare);
                }
            }
        }
    }
}
