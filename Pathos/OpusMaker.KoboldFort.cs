using System.Linq;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        /// <summary>
        /// Rings a clearing with a wooden palisade open at one gap and garrisons it with hostile
        /// kobolds, some of them in the dragon scales of the lair below.
        /// </summary>
        private sealed class KoboldFortBuilder : Builder
        {
            public KoboldFortBuilder(OpusMaker Maker) : base(Maker)
            {
            }

            public void Build(OpusSection Section, Map FortMap, OpusClearing FortClearing, Item Scales)
            {
                var FortCircle = FortClearing.Circle.Reduce(1);
                var CentreSquare = FortMap[FortCircle.X, FortCircle.Y];
                var GateSquare = FortMap.GetCircleOuterSquares(FortCircle).Where(S => S.X == CentreSquare.X || S.Y == CentreSquare.Y).GetRandomOrNull();

                foreach (var Square in FortMap.GetCircleOuterSquares(FortCircle).Where(S => S != GateSquare && S.Wall == null && S.Passage == null))
                {
                    if (Square.Floor != null)
                        Generator.RemoveFloor(Square);

                    Generator.PlaceSolidWall(Square, Codex.Barriers.wooden_wall);
                }

                var FortParty = Generator.NewParty(null);

                // The centre is left free for the stairs down to the lair.
                foreach (var Square in FortMap.GetCircleInnerSquares(FortCircle.Reduce(1)).Where(S => S != CentreSquare && S.Floor != null && Generator.CanPlaceCharacter(S)).ToArray())
                {
                    if (Chance.OneIn4.Hit() && Generator.PlaceCharacter(Square, Section.MinimumDifficulty, Section.MaximumDifficulty, E => E.Kind == Codex.Kinds.kobold) && Square.Character is Character Kobold)
                    {
                        Generator.HostileCharacter(Kobold);

                        if (Scales != null && Chance.OneIn3.Hit() && !Kobold.Inventory.HasEquipment(Codex.Slots.suit))
                            Generator.EquipCharacter(Kobold, Codex.Slots.suit, Generator.NewSpecificAsset(Square, Scales));

                        FortParty.AddAlly(Kobold);
                    }
                }
            }
        }
    }
}
