using System;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class ZooBuilder : Builder
        {
            /// <summary>
            /// Walls a square room into the largest clearing, with one closed door, and fills it
            /// with a zoo that fits the section.
            /// </summary>
            public void Build(OpusSection Section)
            {
                var Zoo = Generator.GetZooProbability(Section.MaximumDifficulty).GetRandomOrNull();
                if (Zoo == null)
                    return;

                Section.OverlandAreaName = Zoo.Name;

                var ZooMap = Maker.OverlandMap;
                var Circle = Section.LargestClearing.Circle;

                // A radius of 3 gives a 5x5 room (3x3 inside), a radius of 7 a 9x9 room.
                var Half = Math.Max(2, Circle.Radius * 2 / 3);
                var RoomRegion = new Region(Circle.X - Half, Circle.Y - Half, Circle.X + Half, Circle.Y + Half);

                Generator.PlaceRoom(ZooMap, Codex.Barriers.stone_wall, Codex.Grounds.stone_floor, RoomRegion);

                var ZooZone = ZooMap.AddZone();
                ZooZone.AddRegion(RoomRegion);
                ZooZone.SetLit(true);

                var DoorSquare = new[] { ZooMap[Circle.X, RoomRegion.Top], ZooMap[Circle.X, RoomRegion.Bottom], ZooMap[RoomRegion.Left, Circle.Y], ZooMap[RoomRegion.Right, Circle.Y] }.GetRandom();
                if (DoorSquare.X == Circle.X)
                    Generator.PlaceClosedHorizontalDoor(DoorSquare, Codex.Gates.wooden_door, Codex.Barriers.stone_wall);
                else
                    Generator.PlaceClosedVerticalDoor(DoorSquare, Codex.Gates.wooden_door, Codex.Barriers.stone_wall);

                Generator.PlaceZoo(ZooMap.GetSquares(RoomRegion.Reduce(1)).ToArray(), Zoo, Section.MinimumDifficulty, Section.MaximumDifficulty);
            }
        }
    }
}
