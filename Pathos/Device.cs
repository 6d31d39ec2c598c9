/*
 * Defines a device record: physical traits, appearance and sounds, difficulty and frequency, what
 * it fires (weighted missiles or a block), an explosion or strike, effects applied on trigger and
 * on exhaustion, and how long a victim stays stuck. It also names the skill and attribute used to
 * untrap it. Several flags are derived on each read from other settings rather than stored. The
 * Apply and Loot objects are built once in the indexed constructor and cannot be replaced
 * afterwards, only edited.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed partial class Device : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }

    public Material Material { get; internal set; }
    public Size Size { get; internal set; }
    public Weight Weight { get; internal set; }

    public Dice? RepeatDice { get; internal set; }
    public Glyph Glyph { get; internal set; }

    public Sonic TriggerSonic { get; internal set; }
    public int Difficulty { get; internal set; }
    public int Frequency { get; internal set; }
    public int Audibility { get; internal set; }

    public IReadOnlyList<Missile> Missiles => MissileList;
    internal Inv.DistinctList<Missile> MissileList { get; set; }
    public Block MissileBlock { get; internal set; }
    /// <summary>
    /// True when either missile source is set: at least one Missile entry or a MissileBlock.
    /// MissileList must be non-null here, and the indexed constructor ensures it is.
    /// </summary>
    public bool IsMissiles => MissileList.Count > 0 || MissileBlock != null;

    public Explosion Explosion { get; internal set; }
    public Strike Strike { get; internal set; }

    /// <summary>
    /// TriggerApply and ExhaustApply return fixed instances created by the constructor, so
    /// configuration edits them in place.
    /// </summary>
    public Apply TriggerApply { get => __TriggerApply; }
    public Dice? StuckDice { get; internal set; }
    public bool StuckUnderground { get; internal set; }
    public Apply ExhaustApply { get => __ExhaustApply; }

    public bool CrushedByBoulder { get; internal set; }
    public bool BoulderRemoval { get; internal set; }

    /// <summary>
    /// Needs both a skill and an attribute; if either is unset this reports false.
    /// </summary>
    public bool ManualUntrap => UntrapSkill != null && UntrapAttribute != null;
    public Skill UntrapSkill { get; internal set; }
    public Attribute UntrapAttribute { get; internal set; }
    public Loot UntrapLoot { get; }

    public IReadOnlyList<Element> DestroyWithElements => DestroyWithElementArray;
    internal Element[] DestroyWithElementArray { get; set; }

    public IReadOnlyList<Property> EscapeProperties => EscapePropertyArray;
    internal Property[] EscapePropertyArray { get; set; }

    public IReadOnlyList<Element> RevealElements => RevealElementArray;
    internal Element[] RevealElementArray { get; set; }
    public bool Descent { get; internal set; }
    /// <summary>
    /// Derived from Difficulty at five per point, so it is never stored. For example, Difficulty 4
    /// gives 20, and changing Difficulty changes the cost with it.
    /// </summary>
    public int KarmaCost => Difficulty * 5;

    public override string ToString() => Name;

    private Apply __TriggerApply { get; }
    private Apply __ExhaustApply { get; }

    private Device()
    {
    }
    private Device(int Index) : base(Index)
    {
      // Audibility defaults to 10 unless the record assigns another value.
      Audibility = 10;

      __TriggerApply = new Apply();
      __ExhaustApply = new Apply();

      DestroyWithElementArray = Array.Empty<Element>();
      UntrapLoot = new Loot();
      MissileList = new Inv.DistinctList<Missile>();
      EscapePropertyArray = Array.Empty<Property>();
    }
  }
}
