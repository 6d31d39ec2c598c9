/*
 * Actor binds one player's character to its own event log, targeting, conduct record and
 * quick-select slots. It answers questions from that character's point of view: how items and
 * assets look and are named given what the character knows, which location triggers apply, and how
 * its location and end reason read as text. The location properties chain outward from the
 * character's square and give null once a link is missing. Log keeps the newest events first,
 * trimmed to a fixed limit, and Event is the record it stores.
 */
using System.Collections.Generic;
using System.Linq;
using Inv;

namespace Pathos
{
  public sealed class Actor
  {
    private Actor() { }
    internal Actor(Player Player)
    {
      this.Player = Player;
      // Character starts null and SetCharacter fills it in later; until then Square and every
      // member that dereferences Character will throw.
      this.Character = null; // constructed later via actor initialisation.

      this.Log = new Log(this);
      this.Target = new Target(this);
      this.Conduct = new Conduct(this);

      this.LastSelect = new LastSelect();
      this.QuickSelectArray = new EnumArray<QuickOrientation, QuickSelect>();
      // Each orientation gets its own QuickSelect; QuickSelects, the left and right shortcuts and
      // GetSelect all hand out these same objects.
      this.QuickSelectArray.Fill(O => new QuickSelect(O));
      this.QuickSelects = this.QuickSelectArray.ToArray();
      this.LeftQuickSelect = this.QuickSelectArray[QuickOrientation.Left1];
      this.RightQuickSelect = this.QuickSelectArray[QuickOrientation.Right0];
    }

    public Player Player { get; }
    public Log Log { get; }
    public Conduct Conduct { get; }
    public Target Target { get; }
    public Character Character { get; private set; }

    /// <summary>
    /// Square dereferences Character directly, while the properties after it use ?. and give null
    /// as soon as any link in the chain is missing.
    /// </summary>
    public Square Square => this.Character.Square;
    public Zone Zone => Square?.Zone;
    public Area Area => Zone?.Area;
    public Map Map => Square?.Map;
    public Level Level => Map?.Level;
    public Site Site => Level?.Site;

    internal LastSelect LastSelect { get; set; }
    internal QuickSelect LeftQuickSelect { get; }
    internal QuickSelect RightQuickSelect { get; }
    internal IReadOnlyList<QuickSelect> QuickSelects { get; }
    internal QuickSelect GetSelect(QuickOrientation Orientation) => QuickSelectArray[Orientation];

    /// <summary>
    /// The character's properties as the engine resolves them from all their sources.
    /// </summary>
    internal ResolvedPropertySet GetResolvedProperties() => new ResolvedPropertySet(Player.Adventure.Engine.GetPropertySet(Character));
    internal bool IsPrime()
    {
      // Prime is whichever actor the player has switched to; this is a reference comparison.
      return this.Player.Prime == this;
    }
    internal void SetCharacter(Character Character)
    {
      // The link is made in both directions; passing null clears only the actor's side.
      this.Character = Character;
      Character?.SetActor(this);
    }
    /// <summary>
    /// Yields triggers from the map, then the area, then the zone, then the square, skipping
    /// missing links and null triggers; with no character or no square it yields nothing.
    /// </summary>
    internal IEnumerable<Trigger> GetTriggers()
    {
      if (this.Character != null)
      {
        var PlayerSquare = this.Character.Square;

        if (PlayerSquare != null)
        {
          var PlayerMap = PlayerSquare.Map;

          if (PlayerMap != null)
          {
            if (PlayerMap.Trigger != null)
              yield return PlayerMap.Trigger;
          }

          var PlayerZone = PlayerSquare.Zone;

          if (PlayerZone != null)
          {
            var PlayerArea = PlayerZone.Area;

            if (PlayerArea != null)
            {
              if (PlayerArea.Trigger != null)
                yield return PlayerArea.Trigger;
            }

            if (PlayerZone.Trigger != null)
              yield return PlayerZone.Trigger;
          }

          if (PlayerSquare.Trigger != null)
            yield return PlayerSquare.Trigger;
        }
      }
    }

    internal string Describe(Item Item)
    {
      // A known item shows its real name; otherwise the name of its appearance is shown.
      if (this.Character.IsKnown(Item))
        return Translation.GetName(Item);
      else
        return Translation.GetName(Item.Appearance);
    }
    internal string DescribeMaybeNull(Item Item)
    {
      return Item == null ? null : Describe(Item);
    }
    /// <summary>
    /// Container state picks a storage glyph in a fixed priority: broken, then locked with a
    /// revealed trap, then locked, then empty. The first state with a glyph defined wins, so a
    /// broken, locked container shows the broken glyph. Without a match, or for a plain item, the
    /// item glyph is used.
    /// </summary>
    internal Glyph Visualise(Asset Asset)
    {
      if (Asset == null)
        return null;

      var Item = Asset.Item;
      var Container = Asset.Container;

      if (Container != null)
      {
        var Storage = Item.Storage;

        if (Container.Broken && Storage.BrokenGlyph != null)
          return Storage.BrokenGlyph;

        // All three conditions are required, so an unrevealed trap shows only the locked glyph.
        if (Container.Locked && Container.Trapped && Container.Trap.Revealed && Storage.TrappedGlyph != null)
          return Storage.TrappedGlyph;

        if (Container.Locked && Storage.LockedGlyph != null)
          return Storage.LockedGlyph;

        if (Container.Stash.Count == 0 && Storage.EmptyGlyph != null)
          return Storage.EmptyGlyph;
      }

      return Visualise(Asset.Item);
    }
    internal Glyph Visualise(Item Item)
    {
      if (Item == null)
        return null;

      // The appearance glyph is shown while the character is ignorant or has not discovered the
      // item, falling back to the item glyph if the appearance has none; items without an
      // appearance always show their real glyph.
      if (Item.Appearance != null && (this.Character.IsIgnorant() || !this.Character.Knowledge.IsDiscoveredItem(Item)))
        return Item.Appearance.Glyph ?? Item.Glyph;
      else
        return Item.Glyph;
    }
    internal string Describe(Character Character)
    {
      return Character.GetName(this);
    }
    internal MeasurementSystem GetMeasurementSystem()
    {
      // Defaults to Imperial when the player has no profile.
      return Player.Profile?.MeasurementSystem ?? MeasurementSystem.Imperial;
    }
    internal IEnumerable<Item> GetStockItems(IEnumerable<Item> Items)
    {
      // Keeps only items that have an appearance; when the adventure's Abolition flag is on,
      // abolition candidates are dropped too. The result is lazily evaluated.
      return Items.Where(I => I.Appearance != null && (!Player.Adventure.Abolition || !I.IsAbolitionCandidate()));
    }
    internal string FormatEndReason(EndReason EndReason)
    {
      // Two formats: with a cause, the cause phrase is added after the end type.
      if (EndReason.Cause == null)
        return Format.CharacterName_EndType.Get(Describe(this.Character), EndReason.Type);
      else
        return Format.CharacterName_EndType_by_EndCause.Get(Describe(this.Character), EndReason.Type, EndReason.Cause);
    }
    /// <summary>
    /// Avoids repeating the site name. Equal names give one name; a map name that already starts
    /// with the site name is used alone, so site "Mines" and map "Mines 3" give "Mines 3";
    /// otherwise the result reads "Site (Map)".
    /// </summary>
    internal string FormatLocation()
    {
      var SiteText = Translation.GetName(Site);
      var MapText = Translation.GetName(Map);

      if (SiteText == MapText)
        return SiteText;
      else if (MapText.StartsWith(SiteText))
        return MapText;
      else
        return SiteText + " (" + MapText + ")"; // NOTE: open-coded due to parentheses around map text.
    }
    public override string ToString()
    {
      return $"{Character}";
    }

    private readonly EnumArray<QuickOrientation, QuickSelect> QuickSelectArray;
  }

  /// <summary>
  /// Keeps an actor's recent events with the newest at index 0.
  /// </summary>
  public sealed class Log
  {
    private Log() { }
    internal Log(Actor Actor)
    {
      this.Actor = Actor;
      this.EventList = new DistinctList<Event>(Limit);
    }

    public IEnumerable<Event> GetEvents()
    {
      return EventList;
    }

    /// <summary>
    /// Null glyphs are dropped, so the event carries zero, one or two glyphs in argument order.
    /// </summary>
    internal void WriteEvent(Glyph FirstGlyph, Glyph SecondGlyph, string Message)
    {
      if (FirstGlyph == null && SecondGlyph == null)
        WriteEvent(new Event { GlyphArray = System.Array.Empty<Glyph>(), Message = Message });
      else if (FirstGlyph == null)
        WriteEvent(new Event { GlyphArray = new[] { SecondGlyph }, Message = Message });
      else if (SecondGlyph == null)
        WriteEvent(new Event { GlyphArray = new[] { FirstGlyph }, Message = Message });
      else
        WriteEvent(new Event { GlyphArray = new[] { FirstGlyph, SecondGlyph }, Message = Message });
    }
    internal void WriteEvent(Glyph Glyph, string Message)
    {
      WriteEvent(new Event { GlyphArray = new[] { Glyph }, Message = Message });
    }
    internal void WriteEvent(Event Event)
    {
      // The adventure's current clock overwrites any clock already on the event. Inserting at the
      // front then trimming the last entry caps the list: an 11th event makes the count 11 and the
      // oldest is removed, leaving 10.
      Event.Clock = this.Actor.Player.Adventure.Clock;

      this.EventList.Insert(0, Event);
      if (this.EventList.Count > Log.Limit)
        this.EventList.RemoveAt(this.EventList.Count - 1);
    }
    internal void AddEvent(Clock Clock, string Message, Glyph[] GlyphArray)
    {
      // Appends at the end, keeping the caller's clock, with no Limit check, so these entries rank
      // as older than anything written later.
      this.EventList.Add(new Event { Clock = Clock, Message = Message, GlyphArray = GlyphArray });
    }

    private readonly Actor Actor;
    private readonly DistinctList<Event> EventList;

    public const int Limit = 10;
  }

  public sealed class Event
  {
    internal Event()
    {
    }

    public Clock Clock { get; internal set; }
    public Glyph[] GlyphArray { get; internal set; }
    public string Message { get; internal set; }
  }
}
