/*
 * Describes a map feature record: material, intact and broken glyphs, sound, weight, a mount flag
 * and a room chance. It also holds optional storage and workbench, effects on dropping and on
 * destruction, and a list of uses looked up by motion.
 */
using Inv.Support;
using System.Collections.Generic;

namespace Pathos
{
  public sealed class Feature : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Material Material { get; internal set; }
    public Glyph RegularGlyph { get; internal set; }
    public Glyph BrokenGlyph { get; internal set; }
    public Sonic Sonic { get; internal set; }
    public bool Mountable { get; internal set; }
    public Weight Weight { get; internal set; }

    public Chance RoomChance { get; internal set; }

    public Storage Storage { get; internal set; }
    public Workbench Workbench { get; internal set; }

    public Apply DropApply { get => __DropApply; }
    public Explosion DestroyExplosion { get; internal set; }
    public Strike DestroyStrike { get; internal set; }
    public Apply DestroyApply { get => __DestroyApply; }

    public IReadOnlyList<Use> Uses => UseList;

    /// <summary>
    /// Returns the first Use whose Motion is the very same instance as the argument. The object
    /// casts force a reference comparison, so any equality operator defined on Motion is bypassed.
    /// </summary>
    public Use GetUse(Motion Motion) => Uses.Find(U => (object)U.Motion == (object)Motion);

    public override string ToString() => Name;

    private Apply __DropApply { get; }
    private Apply __DestroyApply { get; }
    internal Inv.DistinctList<Use> UseList { get; }

    private Feature()
    {
    }
    /// <summary>
    /// The use list and both Apply objects exist from construction; the properties have no setters,
    /// so they are only edited in place.
    /// </summary>
    private Feature(int Index) : base(Index)
    {
      UseList = new Inv.DistinctList<Use>();
      __DropApply = new Apply();
      __DestroyApply = new Apply();
    }
  }
}
