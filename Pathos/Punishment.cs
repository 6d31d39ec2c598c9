/*
 * Describes a punishment record: display data and a release loot, plus an optional Impediment of
 * speed, attack and defence penalties. It also lists compelled motions, illiteracy and ignorance
 * switches, recurring property bouts, shunned, wanted and contrary switches, a pursuing horde, and
 * a material and sanctity for conversion.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Punishment : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Glyph Glyph { get; internal set; }
    public Sonic Sonic { get; internal set; }

    public Loot ReleaseLoot { get; }

    public Impediment Impediment { get; internal set; }
    public IReadOnlyList<Motion> Compulsions => CompulsionArray;
    internal Motion[] CompulsionArray { get; set; }

    public bool Illiteracy { get; internal set; }
    public bool Ignorance { get; internal set; }
    public IReadOnlyList<Property> Bouts => BoutArray;
    internal Property[] BoutArray { get; set; }

    public bool Shunned { get; internal set; }
    public bool Wanted { get; internal set; }
    public bool Contrary { get; internal set; }
    public Horde PursuitHorde { get; internal set; }
    public Material ConversionMaterial { get; internal set; }
    public Sanctity ConversionSanctity { get; internal set; }

    public override string ToString() => Name;

    private Punishment()
    {
    }
    private Punishment(int Index) : base(Index)
    {
      // Only ReleaseLoot is created here; CompulsionArray, BoutArray and Impediment stay null
      // until assigned.
      ReleaseLoot = new Loot();
    }
  }

  /// <summary>
  /// Groups a speed multiplier with attack and defence modifiers; the internal constructor leaves
  /// all three at their default values.
  /// </summary>
  public sealed class Impediment
  {
    public float SpeedMultiplier { get; internal set; }
    public Modifier AttackModifier { get; internal set; }
    public Modifier DefenceModifier { get; internal set; }

    internal Impediment()
    {
    }
  }
}
