/*
 * Holds a named cave piece as a wall grid indexed [x, y], where true is wall, false is open and
 * null prints as ╳. It summarises each edge as a bitmask of its open cells. Print renders the grid
 * as text rows.
 */
using System;
using Inv;
using Inv.Support;

namespace Pathos
{
	internal sealed class CaveTemplate
	{
		public CaveTemplate(string Name, bool?[,] WallArray)
		{
			this.Name = Name;
			this.WallArray = WallArray;

			var SideSize = WallArray.GetLength(0);
			var UpSize = WallArray.GetLength(1);

			for (var LoopA = 0; LoopA < UpSize; LoopA++)
			{
				// Bit n of an edge mask is set when the edge cell at position n is false: a left
				// column of wall, open, open, wall gives 6; as a byte, only positions 0 to 7 fit.
				LeftMask |= (byte)((WallArray[0, LoopA] == false ? 1 : 0) << LoopA);
				RightMask |= (byte)((WallArray[SideSize - 1, LoopA] == false ? 1 : 0) << LoopA);
			}

			for (var LoopA = 0; LoopA < SideSize; LoopA++)
			{
				TopMask |= (byte)((WallArray[LoopA, 0] == false ? 1 : 0) << LoopA);
				BottomMask |= (byte)((WallArray[LoopA, UpSize - 1] == false ? 1 : 0) << LoopA);
			}
		}

		public string Name { get; private set; }
		public bool?[,] WallArray { get; private set; }
		public byte LeftMask { get; private set; }
		public byte TopMask { get; private set; }
		public byte RightMask { get; private set; }
		public byte BottomMask { get; private set; }

		public string Print()
		{
			var Result = "";
			var Length = WallArray.GetLength(0);

			for (var LoopY = 0; LoopY < Length; LoopY++)
			{
				for (var LoopX = 0; LoopX < Length; LoopX++)
				{
					var Value = WallArray[LoopX, LoopY];
					if (!Value.HasValue)
						Result += "╳";
					else if (Value.Value)
						Result += "█";
					else
						Result += ".";
				}
				Result += Environment.NewLine;
			}

			return Result;
		}
	}
}
