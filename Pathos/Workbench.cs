/*
 * Pairs a crafting skill and a scrapping skill, each with its own sound, with a list of possible
 * accidents. Each accident couples an explosion with an effect to apply.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  /// <summary>
  /// Station where items can be crafted or scrapped.
  /// </summary>
  public sealed class Workbench
  {
    public Skill CraftSkill { get; internal set; }
    public Sonic CraftSonic { get; internal set; }
    public Skill ScrapSkill { get; internal set; }
    public Sonic ScrapSonic { get; internal set; }

    public IReadOnlyList<WorkbenchAccident> Accidents => AccidentList;

    internal Inv.DistinctList<WorkbenchAccident> AccidentList { get; }

    internal Workbench()
    {
      AccidentList = new Inv.DistinctList<WorkbenchAccident>();
    }
  }

  public sealed class WorkbenchAccident
  {
    public Explosion Explosion { get; }
    public Apply Apply { get; }

    /// <summary>
    /// The explosion is stored as given, with no null check. The Apply is always new and has no
    /// setter, so it is filled in place.
    /// </summary>
    internal WorkbenchAccident(Explosion Explosion)
    {
      this.Explosion = Explosion;
      this.Apply = new Apply();
    }

    private WorkbenchAccident() { }
  }
}
