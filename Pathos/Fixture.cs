/*
 * A fixed map feature, with sanctity, divination and broken state, that can carry a stash-backed
 * container and a scrap surplus. SetType keeps the Container and Surplus in step with whether the
 * current Feature has Storage or a Workbench. The constructor and SetFeature both run SetType,
 * while the other setters change flags only. Glyph, description and weight are worked out from
 * these flags and the feature each time they are asked for.
 */
namespace Pathos
{
  public sealed partial class Fixture
  {
    private Fixture()
    {
    }
    internal Fixture(Feature Feature, Sanctity Sanctity, bool Divined = false, bool Broken = false)
    {
      this.Feature = Feature;
      this.Broken = Broken;
      this.Sanctity = Sanctity;
      this.Divined = Divined;

      // SetType reads Feature.Storage and Feature.Workbench, so it has to run after Feature is
      // assigned.
      SetType();
    }

    public Feature Feature { get; private set; }
    public bool Divined { get; private set; }
    public Sanctity Sanctity { get; private set; }
    public Container Container { get; private set; }
    public Surplus Surplus { get; private set; }
    public bool Broken { get; private set; }
    public Glyph Glyph => this.Broken ? this.Feature.BrokenGlyph : this.Feature.RegularGlyph;
    
    internal void SetFeature(Feature Feature)
    {
      this.Feature = Feature;

      SetType();
    }
    internal void SetDivined(bool Divined) => this.Divined = Divined;
    internal void SetSanctity(Sanctity Sanctity) => this.Sanctity = Sanctity;
    internal void SetBroken(bool Broken) => this.Broken = Broken;

    internal Dice DamageDice() => DiceExtension.d8(1);
    internal Size GetSize() => Size.Huge;
    internal Material GetMaterial() => this.Feature.Material;
    /// <summary>
    /// A fixture without a container adds zero, so the result is then just the feature's own
    /// weight.
    /// </summary>
    internal Weight TotalWeight() => (this.Container?.Stash.TotalWeight() ?? Weight.Zero) + this.Feature.Weight;
    /// <summary>
    /// Broken wins over sanctity, and sanctity is named only once divined; otherwise the qualifier
    /// is an empty string.
    /// </summary>
    internal string GetDescription() => Format.FeatureDescription.Get(this.Broken ? Literal.broken.Get() : this.Divined ? Translation.GetName(this.Sanctity) : "", Translation.GetName(this.Feature));

    /// <summary>
    /// Unlike GetDescription, this shows sanctity whether or not it was divined; TrimStart drops
    /// the leading space when the qualifier is null.
    /// </summary>
    public override string ToString() => ((this.Broken ? Literal.broken.OriginalText : this.Sanctity?.Name) + " " + this.Feature.Name).TrimStart();

    private void SetType()
    {
      // An existing Container is kept when the new feature still has storage, so its contents
      // carry over; it is dropped when storage goes away.
      if (this.Feature == null || this.Feature.Storage == null)
        this.Container = null;
      else if (this.Container == null)
        this.Container = new Container();

      if (this.Feature == null || this.Feature.Workbench == null)
        this.Surplus = null;
      else if (this.Surplus == null)
        this.Surplus = new Surplus();
    }
  }
}
