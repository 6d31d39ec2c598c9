/*
 * Extension yielding a maze node's orthogonal neighbours in the order x-1, x+1, y-1, y+1, skipping
 * positions Grid.IsValid rejects, so a corner node yields two.
 */
using System.Collections.Generic;
using Inv;

namespace Pathos
{
	internal static class MazeHelper
	{
		public static IEnumerable<MazeNode> GetNeighbourNodes(this Grid<MazeNode> Grid, MazeNode Node)
		{
			if (Grid.IsValid(Node.X - 1, Node.Y))
				yield return Grid[Node.X - 1, Node.Y];

			if (Grid.IsValid(Node.X + 1, Node.Y))
				yield return Grid[Node.X + 1, Node.Y];

			if (Grid.IsValid(Node.X, Node.Y - 1))
				yield return Grid[Node.X, Node.Y - 1];

			if (Grid.IsValid(Node.X, Node.Y + 1))
				yield return Grid[Node.X, Node.Y + 1];
		}
	}
}
