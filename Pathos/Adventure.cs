/*
 * Holds the state of one run: the manifest it is built from, its world, players, seed, clock and
 * module handle, and the chapters whose spans add up to past play time. Item appearances within
 * each series are scrambled in two steps. PrepareShuffle records random swap pairs, and
 * CommitShuffle applies them in order. ReverseShuffle undoes them by replaying the same pairs
 * backwards, so ShuffleList must not be rebuilt between a commit and its reversal.
 */
using System;
using System.Linq;

namespace Pathos
{
  public sealed class Adventure
  {
    internal Adventure()
    {
    }
    internal Adventure(Manifest Manifest)
    {
      this.Manifest = Manifest;
      this.World = new World();
      this.PlayerList = new Inv.DistinctList<Player>();
      this.ShuffleList = new Inv.DistinctList<Shuffle>();
      this.ChapterList = new Inv.DistinctList<Chapter>();
    }

    public Manifest Manifest { get; }
    public bool MasterMode { get; private set; }
    public bool Abolition { get; private set; }
    public Seed Seed { get; private set; }
    public string ModuleHandle { get; private set; }
    public Clock Clock { get; private set; }
    public World World { get; private set; }
    public Inv.DistinctList<Player> PlayerList { get; }
    public Inv.DistinctList<Chapter> ChapterList { get; }
    public DateTimeOffset CommencementTime { get; internal set; }
    internal Engine Engine { get; set; }

    /// <summary>
    /// Swap pairs from the latest PrepareShuffle, kept so that CommitShuffle and ReverseShuffle
    /// apply and undo exactly the same swaps.
    /// </summary>
    internal Inv.DistinctList<Shuffle> ShuffleList { get; }

    internal void SetWorld(World World)
    {
      this.World = World;
    }
    internal void SetMasterMode(bool MasterMode)
    {
      this.MasterMode = MasterMode;
    }
    internal void SetAbolition(bool SetAbolition)
    {
      Abolition = SetAbolition;
    }
    internal void SetSeed(Seed Seed)
    {
      this.Seed = Seed;
    }
    internal void SetModule(string Handle)
    {
      ModuleHandle = Handle;
    }
    internal void SetClock(Clock Clock)
    {
      this.Clock = Clock;
    }
    internal Player AddPlayer(string Identity, string Handle)
    {
      var Result = new Player(this, Identity, Handle);
      PlayerList.Add(Result);
      return Result;
    }
    internal System.Collections.Generic.IEnumerable<Actor> GetActors()
    {
      return PlayerList.SelectMany(P => P.GetActors());
    }
    internal System.Collections.Generic.IEnumerable<Actor> GetPrimeActors()
    {
      return PlayerList.Select(P => P.Prime);
    }
    internal Map[] GetActiveMapArray()
    {
      // Maps holding each player's prime actor; a map shared by several players is listed once.
      return GetPrimeActors().Select(A => A.Map).Distinct().ToArray();
    }
    internal DateTimeOffset? BeginTime()
    {
      return ChapterList.OrderBy(C => C.BeginTime).FirstOrDefault()?.BeginTime;
    }
    internal DateTimeOffset? EndTime()
    {
      // Null when there are no chapters; otherwise the latest chapter end, taken as the last item
      // after an ascending sort.
      return ChapterList.OrderBy(C => C.EndTime).LastOrDefault()?.EndTime;
    }
    internal TimeSpan TotalDuration()
    {
      return Inv.Support.IEnumerableHelper.Sum(ChapterList, C => C.EndTime - C.BeginTime);
    }
    internal TimeSpan RunningDuration()
    {
      var Result = this.TotalDuration();
      // CommencementTime keeps its default of DateTimeOffset.MinValue until a session starts, so
      // only a started session adds live time; e.g. chapters totalling 1h, with play commenced 10
      // minutes ago, give 1h10m.
      if (this.CommencementTime > DateTimeOffset.MinValue)
        Result += DateTimeOffset.Now - this.CommencementTime;

      return Result;
    }

    internal void NextTurn()
    {
      Clock++;
    }

    /// <summary>
    /// Clears the old pairs, then runs a Fisher–Yates style pass over each series, leaving out
    /// items with no series. Position i - 1 is paired with a position from
    /// RandomSupport.NextNumber(i). The array itself is not permuted; the pairs take effect only
    /// when CommitShuffle swaps them in order. A series A, B, C gives two pairs, (C, x) then (B,
    /// y), and a one-item series gives none.
    /// </summary>
    internal void PrepareShuffle()
    {
      ShuffleList.Clear();

      var SeriesItemList = Manifest.Items.List.Where(I => I.Series != null).GroupBy(I => I.Series);
      foreach (var SeriesItemGroup in SeriesItemList)
      {
        var SeriesItemArray = SeriesItemGroup.ToArray();

        var SeriesLength = SeriesItemArray.Length;
        for (var i = SeriesLength; i > 1; --i)
        {
          var Item1 = SeriesItemArray[i - 1];
          var Item2 = SeriesItemArray[RandomSupport.NextNumber(i)];

          ShuffleList.Add(new Shuffle(Item1, Item2));
        }
      }
    }
    internal void CommitShuffle()
    {
      foreach (var Shuffle in ShuffleList)
        SwapAppearance(Shuffle.LeftItem, Shuffle.RightItem);
    }
    internal void ReverseShuffle()
    {
      // Replays the pairs last to first; since each swap is its own inverse, this restores every
      // appearance that CommitShuffle moved.
      foreach (var Shuffle in ShuffleList.Reverse())
      {
        SwapAppearance(Shuffle.RightItem, Shuffle.LeftItem);
      }
    }

    /// <summary>
    /// Exchanges appearance, glyph, material, weight, armour and grade between two items and leaves
    /// everything else alone; the result does not depend on argument order.
    /// </summary>
    private void SwapAppearance(Item CurrentItem, Item SwapItem)
    {
      var Appearance = SwapItem.Appearance;
      var Glyph = SwapItem.Glyph;
      var Material = SwapItem.Material;
      var Weight = SwapItem.Weight;
      var Armour = SwapItem.Armour;
      var Grade = SwapItem.Grade;

      SwapItem.Appearance = CurrentItem.Appearance;
      SwapItem.Glyph = CurrentItem.Glyph;
      SwapItem.Material = CurrentItem.Material;
      SwapItem.Weight = CurrentItem.Weight;
      SwapItem.Armour = CurrentItem.Armour;
      SwapItem.Grade = CurrentItem.Grade;

      CurrentItem.Appearance = Appearance;
      CurrentItem.Glyph = Glyph;
      CurrentItem.Material = Material;
      CurrentItem.Weight = Weight;
      CurrentItem.Armour = Armour;
      CurrentItem.Grade = Grade;
    }
  }

  public sealed class Seed
  {
    private Seed()
    {
    }
    internal Seed(string Text, int Code)
    {
      this.Text = Text;
      this.Code = Code;
    }

    public string Text { get; }
    public int Code { get; }

    /// <summary>
    /// A text seed shows as typed; a code-only seed shows as '#' plus eight upper-case hex digits,
    /// e.g. 255 gives "#000000FF".
    /// </summary>
    public string AsText() => Text ?? ("#" + Code.ToString("X8", System.Globalization.CultureInfo.InvariantCulture));

    public override string ToString() => this.AsText();

    internal static Seed FromText(string Text)
    {
      if (Text == null)
        return null;

      int Code;
      // A '#' followed by hex digits is read as the code itself and the text is kept, so the
      // AsText of a code-only seed parses back to the same code; "#FFFFFFFF" gives -1.
      if (Text.StartsWith("#", true, System.Globalization.CultureInfo.InvariantCulture) && int.TryParse(Text.Substring(1), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out Code))
        return new Seed(Text, Code);
      else
        return new Seed(Text, Text.Aggregate(17, (Hash, Character) => unchecked(Hash * 31 + Character)));
    }
    internal static Seed FromCode(int? Code)
    {
      if (Code == null)
        return null;
      else
        return new Seed(null, Code.Value);
    }
  }

  public sealed class Shuffle
  {
    private Shuffle()
    {
    }
    internal Shuffle(Item LeftItem, Item RightItem)
    {
      this.LeftItem = LeftItem;
      this.RightItem = RightItem;
    }

    public Item LeftItem { get; internal set; }
    public Item RightItem { get; internal set; }
  }

  public sealed class Chapter
  {
    private Chapter()
    {
    }
    internal Chapter(DateTimeOffset BeginTime, DateTimeOffset EndTime)
    {
      this.BeginTime = BeginTime;
      this.EndTime = EndTime;
    }

    public DateTimeOffset BeginTime { get; }
    public DateTimeOffset EndTime { get; }

    public override string ToString() => $"{BeginTime} - {EndTime} ({EndTime - BeginTime})";
  }
}
