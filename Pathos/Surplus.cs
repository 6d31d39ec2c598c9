/*
 * Per-material scrap weights, with at most one Scrap for each material, plus essence and entropy
 * values. Increase, Decrease and Set find the entry by material and adjust its weight in place,
 * and Decrease and Set drop an entry whose weight falls to zero or below.
 */
using Inv;
using Inv.Support;
namespace Pathos
{
  public sealed class Surplus
  {
    internal Surplus()
    {
      this.ScrapList = new DistinctList<Scrap>();
    }

    public Essence Essence { get; internal set; }
    public Entropy Entropy { get; internal set; }

    internal void Increase(Material Material, Weight Weight)
    {
      // The entry is created on first use, so adding 3 to an absent material leaves a weight of 3.
      var Scrap = ScrapList.Find(S => S.Material == Material);
      if (Scrap == null)
      {
        Scrap = new Scrap(Material);
        this.ScrapList.Add(Scrap);
      }
      Scrap.Weight += Weight;
    }
    internal void Decrease(Material Material, Weight Weight)
    {
      var Scrap = ScrapList.Find(S => S.Material == Material);
      // Decreasing a material with no entry does nothing.
      if (Scrap != null)
      {
        Scrap.Weight -= Weight;
        // With 5 stored, decreasing by 7 gives -2 and the entry is removed rather than kept
        // negative.
        if (Scrap.Weight <= Pathos.Weight.Zero)
          this.ScrapList.Remove(Scrap);
      }
    }
    internal void Set(Material Material, Weight Weight)
    {
      var Scrap = ScrapList.Find(S => S.Material == Material);
      if (Scrap != null)
      {
        // The entry is removed here, but the weight is still written to the detached scrap below.
        if (Weight <= Pathos.Weight.Zero)
          this.ScrapList.Remove(Scrap);
      }
      else
      {
        Scrap = new Scrap(Material);
        this.ScrapList.Add(Scrap);
      }
      Scrap.Weight = Weight;
    }
    internal Weight GetWeight(Material Material)
    {
      var Scrap = ScrapList.Find(S => S.Material == Material);

      // Materials with no entry report zero.
      return Scrap == null ? Weight.Zero : Scrap.Weight;
    }
    internal Scrap GetScrap(Material Material)
    {
      return ScrapList.Find(S => S.Material == Material);
    }
    internal bool HasScraps()
    {
      return ScrapList.Count > 0;
    }
    internal IEnumerable<Scrap> GetScraps()
    {
      // This is the live list, so callers see later changes to it.
      return this.ScrapList;
    }

    internal void RemoveScraps()
    {
      this.ScrapList.Clear();
    }

    private readonly DistinctList<Scrap> ScrapList;
  }
}
