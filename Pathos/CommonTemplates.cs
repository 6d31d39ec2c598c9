/*
 * Holds three helpers: a castle template that reduces its wall grid's open border cells to
 * bitmasks, a message event carrying text with glyphs, and a dungeon check that collects every
 * character standing on a square with no zone or floor and throws one exception listing them.
 */
using System;
using Inv;
using Inv.Support;
using Pathos;
using Pathos.Maps;
using Pathos.Widgets;

namespace Pathos
{
  internal sealed class CastleTemplate
  {
    public CastleTemplate(string Name, bool?[,] WallArray)
    {
      this.Name = Name;
      this.WallArray = WallArray;

      var Width = WallArray.GetLength(0);
      var Height = WallArray.GetLength(1);

      // Bit y is set only where the edge cell is false, so walls (true) and null cells both leave
      // it clear. Left column [false, true, false] gives 1 + 4 = 5. The byte cast keeps only
      // indices 0 to 7.
      for (var y = 0; y < Height; y++)
      {
        LeftMask |= (byte)((WallArray[0, y] == false ? 1 : 0) << y);
        RightMask |= (byte)((WallArray[Width - 1, y] == false ? 1 : 0) << y);
      }

      for (var x = 0; x < Width; x++)
      {
        TopMask |= (byte)((WallArray[x, 0] == false ? 1 : 0) << x);
        BottomMask |= (byte)((WallArray[x, Height - 1] == false ? 1 : 0) << x);
      }
    }

    public string Name { get; private set; }
    public bool?[,] WallArray { get; private set; }
    public byte LeftMask { get; private set; }
    public byte TopMask { get; private set; }
    public byte RightMask { get; private set; }
    public byte BottomMask { get; private set; }
  }

  internal sealed class MessageEvent : Event
  {
    public MessageEvent()
    {
    }

    public Glyph[] GlyphArray { get; internal set; }
    public string Message { get; internal set; }
  }

  internal sealed class DungeonVerity
  {
    public DungeonVerity()
    {
    }

    public void Check(Dungeon Dungeon)
    {
      var ErrorList = new DistinctList<string>();

      foreach (var Map in Dungeon.GetMaps())
        foreach (var Square in Map.GetSquares())
          if (Square.Character != null)
            if (Square.Zone == null || Square.Floor == null)
              ErrorList.Add($"{Map.Name}[{Square.X}, {Square.Y}] has a {Square.Character.GetName()} in void space");

      // Throws only if at least one problem was found, with the messages joined one per line.
      if (ErrorList.Count > 0)
        throw new Exception(ErrorList.AsSeparatedText(Environment.NewLine));
    }
  }
}
