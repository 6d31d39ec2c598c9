namespace Pathos
{
    public static class GridSupport
    {
        /// <summary>
        /// Reads a picture drawn in text into a grid of characters, one row per line. Blank lines
        /// at the start and end are dropped, and short lines are padded with spaces.
        /// </summary>
        public static Inv.Grid<char> LoadSpecialGrid(string Text)
        {
            var LineList = Text.Replace("\r\n", "\n").Split('\n').Select(L => L.TrimEnd()).ToList();

            while (LineList.Count > 0 && LineList[0].Length == 0)
                LineList.RemoveAt(0);

            while (LineList.Count > 0 && LineList[LineList.Count - 1].Length == 0)
                LineList.RemoveAt(LineList.Count - 1);

            var Result = new Inv.Grid<char>(LineList.Count == 0 ? 0 : LineList.Max(L => L.Length), LineList.Count);
            Result.Fill((X, Y) => X < LineList[Y].Length ? LineList[Y][X] : ' ');

            return Result;
        }
    }
}
