/*
 * Holds the weight gathered for one material; Surplus keeps one per material and changes Weight in
 * place.
 */
namespace Pathos
{
  public sealed class Scrap
  {
    private Scrap()
    {
    }
    internal Scrap(Material Material)
    {
      this.Material = Material;
    }

    public Material Material { get; }
    public Weight Weight { get; internal set; }

    public override string ToString()
    {
      return $"{Material.Name} = {Weight.GetUnits()}";
    }
  }
}
