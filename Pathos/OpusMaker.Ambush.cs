/*
 * Fills an overland section with an ambush: one random occupying kind is drawn, and members of it
 * are placed hostile and concealed on squares around the section's clearings, all joined in one
 * party.
 */
using System.Linq;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class AmbushBuilder : Builder
        {
            /// <summary>
            /// Hides a band of one kind, hostile and concealed, around the rims of the section's
            /// clearings.
            /// </summary>
            public void Build(OpusSection Section)
            {
                var Occupy = Maker.NextRandomOccupy(Section.MaximumDifficulty);
                // No occupant was drawn for the section's maximum difficulty, so the section gets
                // neither an ambush nor an area name.
                if (Occupy == null)
                    return;

                Section.OverlandAreaName = Occupy.Name;

                var AmbushMap = Maker.OverlandMap;
                var AmbushParty = Generator.NewParty(null);

                foreach (var Clearing in Section.Clearings)
                {
                    // Takes the rim of each clearing's circle shrunk by one, keeping only squares
                    // that can hold a character; ToArray fixes the list before placements change
                    // them.
                    foreach (var AmbushSquare in AmbushMap.GetCircleOuterSquares(Clearing.Circle.Reduce(1)).Where(Generator.CanPlaceCharacter).ToArray())
                    {
                        // Each square has a one-in-four chance; placement is limited to the drawn
                        // kind, and the square is read back to get the character placed.
                        if (Chance.OneIn4.Hit() && Generator.PlaceCharacter(AmbushSquare, Section.MinimumDifficulty, Section.MaximumDifficulty, E => E.Kind == Occupy.Kind) && AmbushSquare.Character is Character Ambusher)
                        {
                            Generator.HostileCharacter(Ambusher);
                            Generator.ConcealCharacter(Ambusher);

                            AmbushParty.AddAlly(Ambusher);
                        }
                    }
                }
            }
        }
    }
}
