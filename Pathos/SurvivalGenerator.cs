/*
 * Builds a 29 by 29 forest map at difficulty 0 with every square lit. A tree border surrounds
 * dirt, and an 11 by 11 stone room sits at the centre with a closed door in its top wall. Void,
 * wall and zone repairs then run over the whole map before the start square is set inside the
 * room.
 */
using Inv;
using Pathos;
using Inv.Support;

namespace Pathos
{
	internal sealed class SurvivalGenerator
	{
		public SurvivalGenerator(Engine Engine)
		{
			Base = new CustomGenerator(Engine);
		}

		public void Create()
		{
			Base.SetWorld(new World());

			var MapWidth = 29;
			var MapHeight = 29;

			var NormalGate = Base.Codex.Gates.wooden_door;
			var NormalGround = Base.Codex.Grounds.stone_floor;
			var NormalBarrier = Base.Codex.Barriers.stone_wall;

			var Map = Base.World.AddMap("survival", MapWidth, MapHeight);
			Map.SetDifficulty(0);
			Map.SetAtmosphere(Atmospheres.forest);

			Base.GenerateBorder(Map, Base.Codex.Barriers.tree, Base.Codex.Grounds.dirt_floor, new Region(0, 0, MapWidth - 1, MapHeight - 1));

			foreach (var LoopSquare in Map.GetSquares())
				LoopSquare.SetLit(true);

			var RoomX = MapWidth / 2;
			var RoomY = MapHeight / 2;
			// With RoomX and RoomY both 14, the room spans 9 to 19 on each axis, the door sits at
			// (14, 9) and the start at (15, 15) is inside.
			var RoomRegion = new Region(RoomX - 5, RoomY - 5, RoomX + 5, RoomY + 5);
			var Room = Map.AddRoom(RoomRegion);
			Base.GenerateFrameRoom(Room, NormalBarrier, NormalGround, true);
			Base.CreateFloor(Map[RoomX, RoomRegion.Top], NormalGround);
			Base.CreateClosedHorizontalDoor(Map[RoomX, RoomRegion.Top], NormalGate, NormalBarrier);

			Base.RepairVoid(Map, Map.Region);
			Base.RepairWalls(Map, Map.Region);
			Base.RepairZones(Map, Map.Region);

			Base.World.SetStart(Map[RoomX + 1, RoomY + 1]);
		}

		private readonly CustomGenerator Base;
	}
}
