/*
 * Builds a fixed 35 by 35 test level that lays out codex content side by side. Room A spans
 * columns 10 to 19 and rows 0 to 10. It is filled in row-wrapping grids with every stock's items,
 * every feature, trap and ground, plus eggs, tins, a container, two shops and a boulder. Room B to
 * the east holds a character and is joined by a corridor on row 3. A corridor on row 2 leads west
 * from a locked secret door, and play starts at (18, 2).
 */
using System;
using System.Linq;
using Inv;
using Pathos;
using Inv.Support;

namespace Pathos
{
	internal sealed class SandboxGenerator
	{
		public SandboxGenerator(Engine Engine)
		{
			Base = new CustomGenerator(Engine);
		}

		public void Create()
		{
			Base.SetWorld(new World());

			var MapWidth = 35;
			var MapHeight = 35;

			var NormalGate = Base.Codex.Gates.wooden_door;
			var NormalBarrier = Base.Codex.Barriers.stone_wall;
			var NormalGround = Base.Codex.Grounds.stone_floor;
			var CorridorGround = Base.Codex.Grounds.stone_corridor;

			var Site = Base.World.AddSite("sandbox");
			var Map = Base.World.AddMap("sandbox", MapWidth, MapHeight);
			Map.SetAtmosphere(Atmospheres.dungeon);
			Site.AddLevel(1, Map);

			var RoomA = Map.AddRoom(new Region(10, 0, 19, 10));
			Base.GenerateFrameRoom(RoomA, NormalBarrier, NormalGround, true);

			// Each door square is turned into floor before its door is made: (16, 10) lies on room
			// A's bottom edge and (19, 3) on its right edge.
			Base.CreateFloor(Map[16, 10], NormalGround);
			Base.CreateClosedHorizontalDoor(Map[16, 10], NormalGate, NormalBarrier);
			Base.CreateFloor(Map[19, 3], NormalGround);
			Base.CreateOpenVerticalDoor(Map[19, 3], NormalGate, NormalBarrier);

			var StockX = 14;
			var StockY = 1;

			foreach (var Stock in Base.Codex.Stocks.List)
			{
				CreateStockAssets(Map[StockX, StockY], Stock);

				StockX++;
				// Stocks fill columns 14 to 18, five per row, starting on row 1.
				if (StockX >= 19)
				{
					StockX = 14;
					StockY++;
				}
			}

			var Container = Base.CreateSpecificAsset(Map, RandomSupport.GetRandomOrDefault(Base.Codex.ContainerList, null));
			Map[13, 3].PlaceAsset(Container);
			Container.Container.Locked = true;
			Container.Container.Trapped = true;

			Base.CreateShop(Map[13, 4], RandomSupport.GetRandom(Base.Codex.Shops.List), 12);
			Base.CreateShop(Map[14, 4], RandomSupport.GetRandom(Base.Codex.Shops.List), 12);

			// The shopkeepers are read back from the squares CreateShop just filled and joined
			// into one party.
			var ShopkeeperA = Map[13, 4].Character;
			var ShopkeeperB = Map[14, 4].Character;
			var PartyA = new Party(null);
			PartyA.AddAlly(ShopkeeperA, Clock.Zero, Delay.Zero, Tactic.Follow);
			PartyA.AddAlly(ShopkeeperB, Clock.Zero, Delay.Zero, Tactic.Follow);

			Base.CreateBoulder(Map[15, 4], Base.Codex.Blocks.stone_boulder, false);

			var FeatureX = 11;
			var FeatureY = 2;

			foreach (var Feature in Base.Codex.Features.List)
			{
				var Square = Map[FeatureX, FeatureY];
				Base.CreateFixture(Square, Feature);

				FeatureX++;
				// Features fill columns 11 and 12, two per row from row 2.
				if (FeatureX >= 13)
				{
					FeatureX = 11;
					FeatureY++;
				}
			}

			var TrapX = 11;
			var TrapY = 5;

			foreach (var Trap in Base.Codex.Devices.List)
			{
				var Square = Map[TrapX, TrapY];
				Base.CreateTrap(Square, Trap);
				Square.Trap.SetRevealed(true);

				TrapX++;
				// Traps fill columns 11 to 18, eight per row from row 5, and are revealed so all
				// show at once.
				if (TrapX >= 19)
				{
					TrapX = 11;
					TrapY++;
				}
			}

			var FloorX = 16;

			// Every ground except the normal floor gets one square along row 4 from column 16.
			foreach (var Ground in Base.Codex.Grounds.List.Except(NormalGround))
			{
				Base.CreateFloor(Map[FloorX++, 4], Ground);
			}

			var EggSquare = Map[13, 1];
			// Single throws unless exactly one non-artifact egg item exists; every egg goes onto
			// the same square.
			var EggItem = Base.Codex.Items.List.Where(I => I.Type == ItemType.Egg && !I.Artifact).Single();
			foreach (var Egg in Base.Codex.Eggs.List)
			{
				var EggAsset = Base.CreateSpecificAsset(Map, EggItem);
				EggAsset.SetEgg(Egg);
				EggSquare.PlaceAsset(EggAsset);
			}

			var MetalSquare = Map[12, 1];

			for (var LoopA = 0; LoopA < 20; LoopA++)
			{
				var MetalAsset = Base.CreateSpecificAsset(Map, Base.Codex.Items.tin);
				MetalSquare.PlaceAsset(MetalAsset);
			}

			var RoomB = Map.AddRoom(new Region(25, 0, 34, 9));
			Base.GenerateFrameRoom(RoomB, NormalBarrier, NormalGround, false);
			Base.CreateFloor(Map[25, 3], NormalGround);
			Base.CreateClosedVerticalDoor(Map[25, 3], NormalGate, NormalBarrier);
			Base.CreateCharacter(Map[29, 1]);

			// Row 3 from column 20 to 24 links room A's east door at (19, 3) to room B's west door
			// at (25, 3).
			Base.GenerateCorridor(Map, CorridorGround, new Region(20, 3, 24, 3));

			Base.CreateFloor(Map[10, 2], NormalGround);
			Base.CreateClosedVerticalDoor(Map[10, 2], NormalGate, NormalBarrier);
			// The row 2 corridor's door is locked, hidden and armed with an arrow trap.
			Map[10, 2].Door.SetState(DoorState.Locked);
			Map[10, 2].Door.SetSecret(true);
			Map[10, 2].Door.SetTrap(Base.CreateTrap(Base.Codex.Devices.arrow_trap));
			Base.GenerateCorridor(Map, CorridorGround, new Region(0, 2, 9, 2));

			Map.GetZones().Last().SetLit(false);

			var SpecialDoorSquare = Map[10, 4];
			Base.CreateFloor(SpecialDoorSquare, NormalGround);
			Base.CreateClosedHorizontalDoor(SpecialDoorSquare, Base.Codex.Gates.crystal_door, NormalBarrier);
			var SpecialDoor = SpecialDoorSquare.Door;
			SpecialDoor.SetState(DoorState.Locked);
			SpecialDoor.SetKey(Base.Codex.Items.ruby_key);
			// The ruby key for the locked crystal door is created on the square just west of it.
			Base.CreateSpecificAsset(SpecialDoorSquare.Adjacent(Direction.West), SpecialDoor.Key);

			Base.World.SetStart(Map[18, 2]);
		}

		private void CreateStockAssets(Square Square, Stock Stock)
		{
			foreach (var LoopTemplate in Stock.ItemList.OrderByDescending(I => Translation.GetName(I)))
				Base.CreateSpecificAsset(Square, LoopTemplate);
		}

		private readonly CustomGenerator Base;
	}
}
