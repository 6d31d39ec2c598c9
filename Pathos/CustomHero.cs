/*
 * Holds one saved hero setup. Index and portrait are fixed at construction, and the name, gender,
 * race, class and companion choices are plain strings assigned afterwards within the assembly.
 */
namespace Pathos
{
  internal sealed class CustomHero
  {
    internal CustomHero(int Index, CustomPortrait Portrait)
    {
      this.Index = Index;
      this.Portrait = Portrait;
    }

    public int Index { get; }
    public CustomPortrait Portrait { get; }
    public string Name { get; internal set; }
    public string Gender { get; internal set; }
    public string Race { get; internal set; }
    public string Special { get; internal set; }
    public string Class { get; internal set; }
    public string CompanionName { get; internal set; }
    public string CompanionEntity { get; internal set; }
    public string CompanionGender { get; internal set; }

    /// <summary>
    /// Gives null until Name is assigned.
    /// </summary>
    public override string ToString() => Name;
  }
}
