/*
 * Splits a rectangular map into a binary tree of partitions and puts one random room in each leaf.
 * Generate starts a BSPMap whose root covers the whole map. It then passes repeatedly over the
 * map's flat partition list, splitting leaves and appending their children, until a pass splits
 * nothing. CreateRooms then walks the tree from the root and fills in Room on the leaves. Set the
 * size properties before calling Generate, because Split and CreateRooms read them.
 */
using Inv;
using Inv.Support;

namespace Pathos
{
	internal sealed class BSPEngine
	{
		internal BSPEngine()
		{
			this.MinimumPartitionSize = 6;
			this.MaximumPartitionSize = 12;
			this.MinimumRoomSize = 4;
		}

		public int MinimumPartitionSize { get; set; }
		public int MaximumPartitionSize { get; set; }
		public int MinimumRoomSize { get; set; }

		public BSPMap Generate(int MapWidth, int MapHeight)
		{
			var Result = new BSPMap(MapWidth, MapHeight);

			var Again = true;
			while (Again)
			{
				Again = false;

				foreach (var Partition in Result.PartitionList)
				{
					if (Partition.LeftChild == null && Partition.RightChild == null)
					{
						// Leaves wider or taller than MaximumPartitionSize are always offered to
						// Split; smaller ones are offered only when NextPercentile returns more
						// than 0.25.
						if (Partition.Width > MaximumPartitionSize || Partition.Height > MaximumPartitionSize || RandomSupport.NextPercentile() > 0.25)
						{
							if (Split(Partition))
							{
								Result.PartitionList.Add(Partition.LeftChild);
								Result.PartitionList.Add(Partition.RightChild);

								// A successful split forces another full pass so the new children
								// get considered too; the loop ends after a pass in which no Split
								// succeeds.
								Again = true;
							}
						}
					}
				}
			}

			CreateRooms(Result.Main);

			return Result;
		}

		private bool Split(BSPPartition Partition)
		{
			if (Partition.LeftChild != null || Partition.RightChild != null)
				return false;

			var SplitHorizontally = RandomSupport.NextPercentile() > 0.5;

			// A side at least 1.25 times the other overrides the coin flip so the longer side is
			// cut: a 20 by 12 partition (ratio 1.67) is always cut across its width.
			if (Partition.Width > Partition.Height && (double)Partition.Width / (double)Partition.Height >= 1.25)
				SplitHorizontally = false;
			else if (Partition.Height > Partition.Width && (double)Partition.Height / (double)Partition.Width >= 1.25)
				SplitHorizontally = true;

			// Max is the furthest cut that still leaves MinimumPartitionSize beyond it: with the
			// default 6, a 20-wide side gives Max 14 and a cut from NextNumber(6, 14), while a
			// side of 12 or less gives Max 6 or less and no split.
			var Max = (SplitHorizontally ? Partition.Height : Partition.Width) - MinimumPartitionSize;
			if (Max <= MinimumPartitionSize)
				return false;

			var Split = RandomSupport.NextNumber(MinimumPartitionSize, Max);

			if (SplitHorizontally)
			{
				Partition.LeftChild = new BSPPartition(Partition.X, Partition.Y, Partition.Width, Split);
				Partition.RightChild = new BSPPartition(Partition.X, Partition.Y + Split, Partition.Width, Partition.Height - Split);
			}
			else
			{
				Partition.LeftChild = new BSPPartition(Partition.X, Partition.Y, Split, Partition.Height);
				Partition.RightChild = new BSPPartition(Partition.X + Split, Partition.Y, Partition.Width - Split, Partition.Height);
			}

			return true;
		}

		private void CreateRooms(BSPPartition Partition)
		{
			if (Partition.LeftChild != null || Partition.RightChild != null)
			{
				if (Partition.LeftChild != null)
					CreateRooms(Partition.LeftChild);

				if (Partition.RightChild != null)
					CreateRooms(Partition.RightChild);
			}
			else
			{
				// Room size and offset are relative to the leaf, and the offset is at least 1; for
				// a 10-wide leaf, RoomWidth comes from NextNumber(4, 8), and at 8, RoomX from
				// NextNumber(1, 1).
				var RoomWidth = RandomSupport.NextNumber(MinimumRoomSize, Partition.Width - 2);
				var RoomHeight = RandomSupport.NextNumber(MinimumRoomSize, Partition.Height - 2);
				var RoomX = RandomSupport.NextNumber(1, Partition.Width - RoomWidth - 1);
				var RoomY = RandomSupport.NextNumber(1, Partition.Height - RoomHeight - 1);
				Partition.Room = new Rect(Partition.X + RoomX, Partition.Y + RoomY, RoomWidth, RoomHeight);
			}
		}

		private Rect? GetRoom(BSPPartition Partition)
		{
			if (Partition.Room != null)
				return Partition.Room;

			Rect? LeftRoom = null, RightRoom = null;

			if (Partition.LeftChild != null)
				LeftRoom = GetRoom(Partition.LeftChild);

			if (Partition.RightChild != null)
				RightRoom = GetRoom(Partition.RightChild);

			if (!LeftRoom.HasValue && !RightRoom.HasValue)
				return null;
			else if (!RightRoom.HasValue)
				return LeftRoom;
			else if (!LeftRoom.HasValue)
				return RightRoom;
			else if (RandomSupport.NextPercentile() > 0.5)
				return LeftRoom;
			else
				return RightRoom;
		}
	}

	internal sealed class BSPMap
	{
		internal BSPMap(int MapWidth, int MapHeight)
		{
			this.PartitionList = new DistinctList<BSPPartition>();

			this.Main = new BSPPartition(0, 0, MapWidth, MapHeight);
			this.PartitionList.Add(Main);
		}

		public BSPPartition Main { get; private set; }
		public DistinctList<BSPPartition> PartitionList { get; private set; }
	}

	internal sealed class BSPPartition
	{
		internal BSPPartition(int X, int Y, int Width, int Height)
		{
			this.X = X;
			this.Y = Y;
			this.Width = Width;
			this.Height = Height;
		}

		public int Y { get; private set; }
		public int X { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		/// <summary>
		/// Split sets both children together, so a partition is a leaf when both are null;
		/// CreateRooms sets Room only on leaves.
		/// </summary>
		public BSPPartition LeftChild { get; set; }
		public BSPPartition RightChild { get; set; }
		public Rect? Room { get; set; }
	}
}
