/*
 * Builds an underground pit below the chasm squares of an overland region. A variant chosen by
 * difficulty sets the pit's name, floor ground and creature kind. One void square bordering the
 * new floor becomes the nest. The overland square above the nest is cleared and joined to it by
 * two ladders. The pit is then walled and repaired, and creatures are scattered over its floor.
 */
using Inv.Support;
using Pathos;
using System.Linq;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed class PitBuilder : Builder
        {
            /// <summary>
            /// Build draws from these eight variants and redraws any that is too hard for the
            /// section.
            /// </summary>
            private readonly Variance<PitVariant> PitVariance;

            public PitBuilder(OpusMaker Maker) : base(Maker)
            {
                this.PitVariance = new Variance<PitVariant>(new PitVariant[]
                {
                    new PitVariant()
                    {
                        Name = "Moss Pit",
                        Ground = Codex.Grounds.moss,
                        Kind = Codex.Kinds.fungus
                    },
                    new PitVariant()
                    {
                        Name = "Slime Pit",
                        Ground = Codex.Grounds.cave_floor,
                        Kind = Codex.Kinds.blob
                    },
                    new PitVariant()
                    {
                        Name = "Jelly Pit",
                        Ground = Codex.Grounds.cave_floor,
                        Kind = Codex.Kinds.jelly
                    },
                    new PitVariant()
                    {
                        Name = "Pudding Pit",
                        Ground = Codex.Grounds.cave_floor,
                        Kind = Codex.Kinds.pudding
                    },
                    new PitVariant()
                    {
                        Name = "Snake Pit",
                        Ground = Codex.Grounds.dirt,
                        Kind = Codex.Kinds.snake
                    },
                    new PitVariant()
                    {
                        Name = "Rat Pit",
                        Ground= Codex.Grounds.dirt,
                        Kind = Codex.Kinds.rodent
                    },
                    new PitVariant()
                    {
                        Name = "Eye Pit",
                        Ground= Codex.Grounds.dirt,
                        Kind = Codex.Kinds.eye
                    },
                    new PitVariant()
                    {
                        Name = "Worm Pit",
                        Ground = Codex.Grounds.dirt,
                        Kind = Codex.Kinds.worm
                    },
                });
            }

            public void Build(OpusSection Section, Region PitRegion, Map OverlandMap, Map UndergroundMap, Ground SurfaceGround)
            {
                var PitVariant = this.PitVariance.NextVariant();
                // Redraws until the variant's easiest creature is within the section's maximum.
                // For example, with a maximum of 3, a variant whose weakest entity has difficulty
                // 5 is drawn again.
                while (PitVariant.MinimumDifficulty() > Section.MaximumDifficulty)
                    PitVariant = this.PitVariance.NextVariant();

                Section.UndergroundAreaName = PitVariant.Name;

                // One roll is shared by every pit square, so the pit is either lit or dark as a
                // whole.
                var IsUnderlit = RandomSupport.Hit(Chance.ThreeIn4);

                foreach (var Chasm in OverlandMap.GetSquares(PitRegion).Where(S => S.Floor?.Ground == Codex.Grounds.chasm))
                {
                    // Both maps use the same coordinates, so each chasm has the square directly
                    // beneath it.
                    var PitSquare = UndergroundMap[Chasm.X, Chasm.Y];

                    PitSquare.SetLit(IsUnderlit);

                    // Squares that already have a floor keep their ground; only empty ones take
                    // the variant's ground.
                    if (PitSquare.Floor == null)
                        Generator.PlaceFloor(PitSquare, PitVariant.Ground);
                }

                // The nest is a random void square that touches at least one floored square, so it
                // adjoins the pit floor laid above.
                var NestSquare = UndergroundMap.GetSquares(PitRegion).Where(S => S.IsVoid() && S.GetNeighbourSquares().Where(S => S.Floor != null).Any()).GetRandomOrNull();
                NestSquare.SetLit(IsUnderlit);
                Generator.PlaceFloor(NestSquare, PitVariant.Ground);

                // The overland square over the nest becomes the way down; any wall on it is
                // removed before the floor and ladder go in.
                var AscendSquare = OverlandMap[NestSquare.X, NestSquare.Y];
                AscendSquare.SetLit(true);

                if (AscendSquare.Wall != null)
                    this.Generator.RemoveWall(AscendSquare);

                Generator.PlaceFloor(AscendSquare, SurfaceGround);

                // Opens the ring of squares around the ascent, skipping map-edge squares, so the
                // ladder can be reached on foot.
                foreach (var VoidSquare in AscendSquare.GetNeighbourSquares().Where(S => !S.IsEdge(OverlandMap.Region)))
                {
                    if (VoidSquare.Wall != null)
                        Generator.RemoveWall(VoidSquare);

                    if (VoidSquare.IsVoid())
                    {
                        VoidSquare.SetLit(true);
                        this.Generator.PlaceFloor(VoidSquare, this.Codex.Grounds.dirt);
                    }
                }

                // Each ladder names the other as its destination, which links surface and pit in
                // both directions.
                Generator.PlacePassage(AscendSquare, Codex.Portals.wooden_ladder_down, NestSquare);
                Generator.PlacePassage(NestSquare, Codex.Portals.wooden_ladder_up, AscendSquare);

                // Runs after all pit floor, the nest included, is in place, so the cave wall
                // follows the final floor shape.
                Maker.RepairBoundary(UndergroundMap, PitRegion, Codex.Barriers.cave_wall, PitVariant.Ground, false);

                Generator.RepairMap(UndergroundMap, PitRegion);

                // ToArray fixes the set of pit-ground squares before characters are placed. Each
                // empty square gets a creature of the variant's kind on a 1 in 7 roll.
                foreach (var Square in UndergroundMap.GetSquares(PitRegion).Where(S => S.Floor?.Ground == PitVariant.Ground).ToArray())
                {
                    if (Square.Character == null && RandomSupport.Hit(Chance.OneIn7))
                        Generator.PlaceSpecificCharacter(Square, Section.MinimumDifficulty, Section.MaximumDifficulty, new Kind[] { PitVariant.Kind });
                }
            }

            private sealed class PitVariant
            {
                public string Name;
                public Ground Ground;
                public Kind Kind;

                /// <summary>
                /// The kind needs at least one entity, or Min throws.
                /// </summary>
                public int MinimumDifficulty() => this.Kind.Entities.Min(E => E.Difficulty);

                public override string ToString() => Name;
            }
        }
    }
}
