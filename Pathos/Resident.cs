/*
 * Places a resident on the map as a route of squares with a current index, where a single square
 * is just a one-square route. A resident may keep a shop or shrine, which supplies its glyph and
 * sound and marks it as a keeper.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed class Resident
  {
    internal Resident()
    {
    }
    internal Resident(Square Square)
    {
      SetSquare(Square);
    }
    internal Resident(Square[] SquareArray, int SquareIndex)
    {
      SetRoute(SquareArray, SquareIndex);
    }
    internal Resident(Square Square, Shop Shop)
      : this(Square)
    {
      this.Shop = Shop;
    }
    internal Resident(Square Square, Shrine Shrine)
      : this(Square)
    {
      this.Shrine = Shrine;
    }

    /// <summary>
    /// Null when there is no route, otherwise the square at the current index.
    /// </summary>
    public Square Square => RouteArray?[RouteIndex];
    public Shop Shop { get; }
    public Shrine Shrine { get; }
    public Glyph GetGlyph() => Shop?.Glyph ?? Shrine?.Glyph;
    public Sonic GetSonic() => Shop?.Sonic ?? Shrine?.Sonic;
    public bool IsKeeper() => Shop != null || Shrine != null;
    public IReadOnlyList<Square> Routes => RouteArray;

    internal int GetRouteIndex() => RouteIndex;
    internal void SetRoute(Square[] RouteArray, int RouteIndex)
    {
      if (Inv.Assert.IsEnabled && RouteArray != null && RouteArray.Length > 0)
      {
        Inv.Assert.Check(Inv.Support.IListHelper.IsDistinct(RouteArray) && !RouteArray.Any(S => S == null), "Route must contain distinct squares.");
        Inv.Assert.Check(!RouteArray.Any(S => S == null), "Route must not contain any null squares.");
      }

      this.RouteArray = RouteArray;
      this.RouteIndex = RouteIndex;
    }
    /// <summary>
    /// Steps to the next square and wraps to the first after the last, so a three-square route's
    /// index goes 0, 1, 2, 0. A resident with no route stays put.
    /// </summary>
    internal void AdvanceRoute()
    {
      if (RouteArray != null)
      {
        RouteIndex++;

        if (RouteIndex >= RouteArray.Length)
          RouteIndex = 0;
      }
    }
    /// <summary>
    /// A null square clears the route, which makes Square null.
    /// </summary>
    internal void SetSquare(Square Square) => SetRoute(Square != null ? new Square[] { Square } : null, 0);

    private Square[] RouteArray;
    private int RouteIndex;
  }
}
