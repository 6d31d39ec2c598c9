/*
 * Lays stone roads across an overland section. It first runs a road from a random open square in
 * each join region to the centre of the nearest clearing. It then lays roads between clearings
 * paired by nearness. Every square returned by WalkingPath gets the road ground.
 */
using Inv.Support;
using Pathos;
using System.Linq;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed class RoadBuilder : Builder
        {
            private readonly Variance<RoadVariant> RoadVariance;

            public RoadBuilder(OpusMaker Maker) : base(Maker)
            {
                this.RoadVariance = new Variance<RoadVariant>(new RoadVariant[]
                {
                    new RoadVariant
                    {
                        Name = "Respite",
                        Ground = Codex.Grounds.stone_path,
                    }
                });
            }

            public void Build(OpusSection Section)
            {
                var RoadVariant = this.RoadVariance.NextVariant();

                Section.OverlandAreaName = RoadVariant.Name;

                var OverlandMap = Maker.OverlandMap;

                foreach (var RoadJoin in Section.Joins)
                {
                    // An open square has a floor and no wall. The nearest clearing is the one
                    // whose circle origin has the smallest Manhattan distance to this square.
                    var RoadSquare = OverlandMap.GetSquares(RoadJoin.Region).Where(S => S.Floor != null && S.Wall == null).GetRandomOrNull();

                    var Clearing = Section.Clearings.OrderBy(C => C.Circle.Origin.ManhattanDistance(RoadSquare.Point)).FirstOrDefault();

                    var ClearingSquare = OverlandMap[Clearing.Circle.X, Clearing.Circle.Y];

                    var Path = Maker.WalkingPath(RoadSquare, ClearingSquare);

                    foreach (var Square in Path)
                        this.Generator.PlaceFloor(Square, RoadVariant.Ground);
                }

                // Each clearing removes itself from this list, then takes and removes the nearest
                // clearing still in it. For clearings A, B and C with B nearest to A, A links to
                // B. B, already removed, then links to C, the only one left, and C finds none. So
                // a clearing already paired can gain a second road.
                var UnpairedClearings = Section.Clearings.ToDistinctList();

                foreach (var Clearing in Section.Clearings)
                {
                    UnpairedClearings.Remove(Clearing);

                    var OtherClearing = UnpairedClearings.OrderBy(C => C.Circle.Origin.ManhattanDistance(Clearing.Circle.Origin)).FirstOrDefault();
                    if (OtherClearing != null)
                    {
                        UnpairedClearings.Remove(OtherClearing);

                        var StartSquare = OverlandMap[Clearing.Circle.X, Clearing.Circle.Y];
                        var EndSquare = OverlandMap[OtherClearing.Circle.X, OtherClearing.Circle.Y];

                        var Path = Maker.WalkingPath(StartSquare, EndSquare);

                        foreach (var Square in Path)
                            this.Generator.PlaceFloor(Square, RoadVariant.Ground);
                    }
                }
            }

            private sealed class RoadVariant
            {
                public string Name;
                public Ground Ground;

                public override string ToString() => Name;
            }
        }
    }
}
