/*
 * Defines a property record as a large set of switches, chances, multipliers and modifiers. Many
 * capabilities are not stored as flags but derived on each read from a companion value. A Chance
 * other than Chance.Never, a multiplier above zero, a Modifier other than Modifier.Zero, or a
 * non-null text, glyph or property turns the matching capability on. Each record also gets a
 * BitmixFlag built from its index, an immunity list and an optional Symptom. Vision pairs an
 * anatomy with a tint colour.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed partial class Property : ManifestRecord
  {
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public Glyph Glyph { get; internal set; }
    public Element ParityElement { get; internal set; }

    public bool Unwanted { get; internal set; }

    /// <summary>
    /// Being unconscious is implied by having indication text, so clearing
    /// UnconsciousIndicationText to null turns it off.
    /// </summary>
    public bool Unconscious => UnconsciousIndicationText != null;
    public string UnconsciousIndicationText { get; internal set; }

    public Glyph MotionlessIndicationGlyph { get; internal set; }
    /// <summary>
    /// Motionless is likewise true exactly when a motionless indication glyph is assigned.
    /// </summary>
    public bool Motionless => MotionlessIndicationGlyph != null;

    public int AtWillNutritionCostMultiplier { get; internal set; }
    /// <summary>
    /// Only a multiplier above zero enables this. For example, 3 turns it on, while 0 or any
    /// negative value leaves it off.
    /// </summary>
    public bool AtWillNutritionCostMultiplying => AtWillNutritionCostMultiplier > 0;
    public bool CompromisedMetabolism { get; internal set; }

    public int TradePriceMultiplier { get; internal set; }
    /// <summary>
    /// Same rule for trade prices: TradePriceMultiplying needs a multiplier above zero.
    /// </summary>
    public bool TradePriceMultiplying => TradePriceMultiplier > 0;

    public bool IncreasedMetabolism { get; internal set; }
    public bool DecreasedMetabolism { get; internal set; }
    public bool Incompatible { get; internal set; }
    public bool Revival { get; internal set; }
    public bool Reflective { get; internal set; }
    public bool FreezeAbilities { get; internal set; }
    public bool VisionPrevented { get; internal set; }
    public bool HearingPrevented { get; internal set; }
    public bool PickupInterfering { get; internal set; }
    public bool PreventCasting { get; internal set; }
    public bool ComplicateUntrapping { get; internal set; }
    public bool MovementQuieting { get; internal set; }

    public Chance TeleportChance { get; internal set; }
    /// <summary>
    /// Every Chance-backed flag in this class follows this pattern. The flag is on for any chance
    /// except Chance.Never, however small that chance is.
    /// </summary>
    public bool SpatialTeleporting => TeleportChance != Chance.Never;
    public bool SpatialAnchoring { get; internal set; }

    public Chance PolymorphChance { get; internal set; }
    public bool CorporealPolymorphing => PolymorphChance != Chance.Never;
    public bool CorporealStabilising { get; internal set; }
    public bool CorporealShifting { get; internal set; }

    public Chance LifeRecoveryChance { get; internal set; }
    public bool LifeRecovering => LifeRecoveryChance != Chance.Never;
    public Chance ManaRecoveryChance { get; internal set; }
    public bool ManaRecovering => ManaRecoveryChance != Chance.Never;
    public bool LifeRecoveryDoubling { get; internal set; }
    public bool ManaRecoveryDoubling { get; internal set; }

    public Chance SearchChance { get; internal set; }
    public bool PassiveSearching => SearchChance != Chance.Never;

    public float SpeedMultiplier { get; internal set; }
    /// <summary>
    /// Float multipliers enable their flag only above 0.0. For example, 0.5 enables speed
    /// multiplying, while 0 does not. DamageMultiplying uses the same test.
    /// </summary>
    public bool SpeedMultiplying => SpeedMultiplier > 0.0F;
    public float DamageMultiplier { get; internal set; }
    public bool DamageMultiplying => DamageMultiplier > 0.0F;

    public Property UnseenNegationProperty { get; internal set; }
    /// <summary>
    /// Unseen depends entirely on UnseenNegationProperty being assigned.
    /// </summary>
    public bool Unseen => UnseenNegationProperty != null;

    public bool AvoidGrappling { get; internal set; }
    public bool AvoidCapturing { get; internal set; }
    public bool AvoidEngulfing { get; internal set; }

    public Chance DodgeChance { get; internal set; }
    public bool MissileDodging => DodgeChance != Chance.Never;

    public Modifier DefenceModifier { get; internal set; }
    /// <summary>
    /// Modifier-backed flags compare against Modifier.Zero, so any other modifier switches
    /// DefenceModifying on; IllusionAttackModifying follows the same rule.
    /// </summary>
    public bool DefenceModifying => DefenceModifier != Modifier.Zero;

    public bool HandleAppraising { get; internal set; }
    public bool HandleDivining { get; internal set; }
    public bool VisionImpairing { get; internal set; }
    public bool VoiceImpairing { get; internal set; }
    public bool ConcentrationImpairing { get; internal set; }
    public bool UncontrolledFury { get; internal set; }

    /// <summary>
    /// Staggering is declared before its chance but reads it on every access, so the declaration
    /// order has no effect.
    /// </summary>
    public bool Staggering => StaggerChance != Chance.Never;
    public Chance StaggerChance { get; internal set; }

    public bool AttackPrevented { get; internal set; }
    public bool IncarcerationPrevented { get; internal set; }
    public bool AmnesiaPrevented { get; internal set; }
    public bool DeathPrevented { get; internal set; }
    public bool InspireHostility { get; internal set; }
    public bool InspireAggression { get; internal set; }

    public bool DistortPerception { get; internal set; }
    public Chance IllusionBeamDodgeChance { get; internal set; }
    public bool IllusionBeamDodging => IllusionBeamDodgeChance != Chance.Never;
    public Modifier IllusionAttackModifier { get; internal set; }
    public bool IllusionAttackModifying => IllusionAttackModifier != Modifier.Zero;
    public bool IllusionNegation { get; internal set; }

    /// <summary>
    /// NightVision and BlindVision stay null unless configured; each pairs an anatomy with a tint.
    /// </summary>
    public Vision NightVision { get; internal set; }
    public Vision BlindVision { get; internal set; }
    public bool AlertingVision { get; internal set; }
    public bool WarningVision { get; internal set; }

    public Chance AttackFailChance { get; internal set; }
    public bool AttackFailing => AttackFailChance != Chance.Never;

    public Chance MountFailChance { get; internal set; }
    public bool MountFailing => MountFailChance != Chance.Never;

    public Chance TraverseFailChance { get; internal set; }
    public bool TraverseFailing => TraverseFailChance != Chance.Never;

    public bool Passthrough { get; internal set; }
    public bool AirborneLifting { get; internal set; }
    public bool AirborneSteering { get; internal set; }

    public bool IgnoreAffinity { get; internal set; }
    public bool TransientInterrupting { get; internal set; }

    public Symptom Symptom { get; internal set; }
    public IReadOnlyList<Property> Immunities => ImmunityArray;
    internal Property[] ImmunityArray { get; set; }

    public override string ToString() => Name;

    /// <summary>
    /// Built from the record index in the indexed constructor and get-only, so each property's flag
    /// is tied to its index and cannot change afterwards.
    /// </summary>
    internal Inv.BitmixFlag Flag { get; }

    private Property()
    {
    }
    private Property(int Index) : base(Index)
    {
      // Immunities starts empty here, while Symptom is not created and stays null until assigned.
      Flag = new Inv.BitmixFlag(Index);
      ImmunityArray = Array.Empty<Property>();
    }
  }

  public sealed class Vision
  {
    public Anatomy Anatomy { get; internal set; }
    public Inv.Colour Tint { get; internal set; }

    /// <summary>
    /// Unlike the records above, Vision has a public constructor; both values can still be replaced
    /// internally after construction.
    /// </summary>
    public Vision(Anatomy Anatomy, Inv.Colour Tint)
    {
      this.Anatomy = Anatomy;
      this.Tint = Tint;
    }

    private Vision()
    {
    }
  }
}
