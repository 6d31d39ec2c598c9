/*
 * Models every kind of effect as a data object whose settings are filled in after construction,
 * mostly through internal setters. Effect is the abstract root, and each sealed subclass holds the
 * settings for one effect. Branching effects own Apply lists created in their constructors, and
 * those lists nest further effects, so a configured effect becomes a tree.
 * WithSourceSanctityEffect needs Initialise with the full sanctity list before GetApply can be
 * called. WhenProbabilityEffect fills each weighted check's apply through an ApplyEditor built
 * from its Manifest. InstanceTypeArray lists the concrete effect types by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos;

/// <summary>
/// Base of every effect type; each concrete effect derives from it directly.
/// </summary>
public abstract class Effect
{
    /// <summary>
    /// Returns only the types whose immediate base is Effect, so a type derived from a subclass of
    /// Effect would not be listed.
    /// </summary>
    public static Type[] InstanceTypeArray()
    {
        // Only the assembly that defines Effect is searched, so an effect declared in another
        // assembly is not returned. Nothing filters on abstract or sealed, so any direct subclass
        // passes the test; every subclass in this file is sealed.
        return Inv.Support.ReflectionHelper.GetReflectionTypes(Inv.Support.ReflectionHelper.GetReflectionInfo(typeof(Effect)).Assembly).Where(t => Inv.Support.ReflectionHelper.GetReflectionInfo(t).BaseType == typeof(Effect)).ToArray();
    }

    /// <summary>
    /// Protected, so only subclasses can call it; the class is abstract in any case.
    /// </summary>
    protected Effect()
    {
    }
}

/// <summary>
/// Treated by Apply.HasActualEffects as having no effect when it is the only entry.
/// </summary>
public sealed class NothingEffect : Effect
{
    /// <summary>
    /// It holds no settings at all; only its type is looked at.
    /// </summary>
    internal NothingEffect()
    {
    }
}

public sealed class BackfireEffect : Effect
{
    internal BackfireEffect()
    {
        // The nested apply is created here and the property has no setter, so Apply is never null
        // and stays the same instance for the effect's lifetime. Effects are added to this list
        // rather than the list being replaced.
        this.Apply = new Apply();
    }

    public Apply Apply { get; }
}

public sealed class StrikeEffect : Effect
{
    internal StrikeEffect()
    {
    }

    /// <summary>
    /// Unlike most settings in this file, Strike has a public setter, so code outside the assembly
    /// can change it after construction.
    /// </summary>
    public Strike Strike { get; set; }
}

public sealed class DegradeItemEffect : Effect
{
    /// <summary>
    /// DegradeItemEffect has no settings; everything about it comes from its type.
    /// </summary>
    internal DegradeItemEffect()
    {
    }
}

/// <summary>
/// Carries the apply that runs unless the target resists the element.
/// </summary>
public sealed class UnlessTargetHasResistanceEffect : Effect
{
    internal UnlessTargetHasResistanceEffect()
    {
        // As with BackfireEffect, the apply exists from construction, so configuring the effect
        // only adds to it.
        this.Apply = new Apply();
    }

    /// <summary>
    /// Element keeps its default until assigned, and the internal setter limits assignment to this
    /// assembly.
    /// </summary>
    public Element Element { get; internal set; }
    public Apply Apply { get; }
}

/// <summary>
/// When/Then/Else effects carry two applies that start empty; one branch is chosen by the
/// condition.
/// </summary>
public sealed class WhenTargetHasResistanceEffect : Effect
{
    internal WhenTargetHasResistanceEffect()
    {
        // Then and Else get separate Apply instances, so adding an effect to one branch never
        // shows up in the other. Both start empty, and an empty branch reports no actual effects
        // through HasActualEffects.
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Element Element { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetAnimatedEffect : Effect
{
    internal WhenTargetAnimatedEffect()
    {
        // Same shape as the other When effects, but there is no condition setting: the test is
        // given by the type alone.
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

/// <summary>
/// Holds one apply per sanctity, indexed by Sanctity.Index.
/// </summary>
public sealed class WithSourceSanctityEffect : Effect
{
    internal WithSourceSanctityEffect()
    {
        // Starts empty, so GetApply fails until Initialise has sized the array.
        this.ApplyArray = System.Array.Empty<Apply>();
    }

    /// <summary>
    /// The array is exposed as it stands, so a slot that GetApply has not yet filled reads as null
    /// here. The list has zero entries until Initialise runs.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Apply> Applies => ApplyArray;

    /// <summary>
    /// Configuration must initialise the size of the array. If any elements are null at runtime, a default is substituted.
    /// </summary>
    /// <param name="SanctityList">The full list of sanctities.</param>
    public void Initialise(System.Collections.Generic.IReadOnlyList<Sanctity> SanctityList)
    {
        // Sizing to the sanctity count lets every Sanctity.Index fall inside the array; Resize
        // keeps any applies already set.
        Array.Resize(ref ApplyArray, SanctityList.Count);
    }
    /// <summary>
    /// Creates and stores an empty apply on first use of a slot, so the result is never null and
    /// later calls return the same instance.
    /// </summary>
    public Apply GetApply(Sanctity Sanctity)
    {
        // Sanctity.Index must be below the array length. Before Initialise the array is empty, so
        // any index throws IndexOutOfRangeException. With three sanctities, Initialise sizes the
        // array to 3 and indexes 0 to 2 become valid.
        var Result = ApplyArray[Sanctity.Index];

        if (Result == null)
        {
            Result = new Apply();
            // Writing the new apply back into its slot keeps any effects later added to it, and
            // makes them visible through Applies as well.
            ApplyArray[Sanctity.Index] = Result;
        }

        return Result;
    }

    /// <summary>
    /// Not readonly, because Initialise passes it by ref to Array.Resize, which can replace it with
    /// a new array.
    /// </summary>
    private Apply[] ApplyArray;
}

public sealed class ExceptSourceNonReplicaEffect : Effect
{
    internal ExceptSourceNonReplicaEffect()
    {
        // A single apply rather than a Then and Else pair, so there is nothing to run when the
        // condition fails.
        this.Apply = new Apply();
    }

    public Apply Apply { get; }
}

public sealed class WhenSourceReplicaEffect : Effect
{
    internal WhenSourceReplicaEffect()
    {
        // The two branches are independent lists; as with WhenTargetAnimatedEffect, the condition
        // comes only from the type.
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenAfflictedEffect : Effect
{
    internal WhenAfflictedEffect()
    {
        // WhenAfflictedEffect likewise has no condition setting, only its two branch lists.
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetHasMaterialEffect : Effect
{
    internal WhenTargetHasMaterialEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Material is the only condition setting; it keeps its default until set within the assembly.
    /// </summary>
    public Material Material { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetGroundEffect : Effect
{
    internal WhenTargetGroundEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Ground plays the same role here that Material plays in WhenTargetHasMaterialEffect.
    /// </summary>
    public Ground Ground { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenConfusedEffect : Effect
{
    internal WhenConfusedEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenSourceKarmaEffect : Effect
{
    internal WhenSourceKarmaEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Standing is the only condition setting; Then and Else start empty.
    /// </summary>
    public Standing Standing { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenSourceBelowAppetiteEffect : Effect
{
    internal WhenSourceBelowAppetiteEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Appetite has a public setter, unlike the internal setters used by the other condition
    /// settings.
    /// </summary>
    public Appetite Appetite { get; set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenSourceHasPropertyEffect : Effect
{
    internal WhenSourceHasPropertyEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Same fields as WhenTargetHasPropertyEffect below; the two differ only by type.
    /// </summary>
    public Property Property { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetHasPropertyEffect : Effect
{
    internal WhenTargetHasPropertyEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Property Property { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetItemEffect : Effect
{
    internal WhenTargetItemEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    public Item Item { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class WhenTargetEntityEffect : Effect
{
    internal WhenTargetEntityEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// EntityArray and KindArray are separate settings, and either can be left null.
    /// </summary>
    public Entity[] EntityArray { get; internal set; }
    public Kind[] KindArray { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

/// <summary>
/// Weighted choice: each check carries a factor and Total is their sum; with factors 1, 3 and 6,
/// the checks weigh 1/10, 3/10 and 6/10.
/// </summary>
public sealed class WhenProbabilityEffect : Effect
{
    /// <summary>
    /// Leaves Manifest and CheckList unset, so Add cannot be used on an instance built this way.
    /// </summary>
    private WhenProbabilityEffect()
    {
    }
    /// <summary>
    /// This is the only constructor that stores a Manifest and creates CheckList, and Add needs
    /// both, so an instance meant to take checks must come from here.
    /// </summary>
    internal WhenProbabilityEffect(Manifest Manifest)
    {
        this.Manifest = Manifest;
        this.CheckList = new Inv.DistinctList<WhenProbabilityCheck>();
    }

    /// <summary>
    /// Starts at zero and changes only in Add, so it equals the sum of the factors of the listed
    /// checks: after Add(1), Add(3) and Add(6), Total is 10.
    /// </summary>
    public int Total { get; private set; }
    /// <summary>
    /// The candidate fills the check's apply through an editor before the check is listed and its
    /// factor is added to Total.
    /// </summary>
    public void Add(int Factor, Action<ApplyEditor> Candidate)
    {
        // Each call builds a new check object, so adding the same factor twice gives two distinct
        // checks, and the distinct list keeps both.
        var Check = new WhenProbabilityCheck(Factor);
        // The candidate runs before anything is recorded; if it throws, neither CheckList nor
        // Total changes.
        Candidate(new ApplyEditor(Manifest, Check.Apply));

        CheckList.Add(Check);

        // Total only grows; zero or negative factors are added as given.
        Total += Factor;
    }
    /// <summary>
    /// Returns the stored list rather than a copy, so checks added afterwards appear in later
    /// enumerations.
    /// </summary>
    public IEnumerable<WhenProbabilityCheck> GetChecks()
    {
        return CheckList;
    }

    private readonly Manifest Manifest;
    /// <summary>
    /// Readonly and assigned only by the Manifest constructor; the private constructor leaves it
    /// null.
    /// </summary>
    private readonly Inv.DistinctList<WhenProbabilityCheck> CheckList;
}

public sealed class WhenProbabilityCheck
{
    /// <summary>
    /// Leaves Apply null, unlike the constructor that takes a factor.
    /// </summary>
    internal WhenProbabilityCheck()
    {
    }
    internal WhenProbabilityCheck(int Factor)
    {
        this.Factor = Factor;
        // Factor and Apply have no setters, so a check's weight and its apply instance are fixed
        // here. The apply's contents still grow through the editor in Add.
        this.Apply = new Apply();
    }

    public int Factor { get; }
    public Apply Apply { get; }
}

public sealed class WhenChanceEffect : Effect
{
    internal WhenChanceEffect()
    {
        this.ThenApply = new Apply();
        this.ElseApply = new Apply();
    }

    /// <summary>
    /// Chance is the only condition setting, and it keeps its default until assigned.
    /// </summary>
    public Chance Chance { get; internal set; }
    public Apply ThenApply { get; }
    public Apply ElseApply { get; }
}

public sealed class UnlessTargetHasPropertyEffect : Effect
{
    internal UnlessTargetHasPropertyEffect()
    {
        this.Apply = new Apply();
    }

    /// <summary>
    /// Mirrors UnlessTargetHasResistanceEffect, with a Property in place of an Element.
    /// </summary>
    public Property Property { get; internal set; }
    public Apply Apply { get; }
}

public sealed class TransitionEffect : Effect
{
    internal TransitionEffect()
    {
    }

    public Property SpatialProperty { get; internal set; }
    public bool Fixed { get; internal set; }
    /// <summary>
    /// Traversal is nullable, so it can be left unset independently of the other settings.
    /// </summary>
    public Traversal? Traversal { get; internal set; }
    public Dice Adjustment { get; internal set; }
}

public sealed class AlertingEffect : Effect
{
    internal AlertingEffect()
    {
    }

    /// <summary>
    /// Range here is a Dice, not a Range as in AmnesiaEffect and the other range settings below.
    /// </summary>
    public Dice Range { get; internal set; }
}

public sealed class AmnesiaEffect : Effect
{
    internal AmnesiaEffect()
    {
    }

    public Range Range { get; internal set; }
}

public sealed class ChargingItemEffect : Effect
{
    internal ChargingItemEffect()
    {
    }

    public Dice Items { get; internal set; }
    /// <summary>
    /// Items and Charge are separate dice, one for how many items and one for the charge.
    /// </summary>
    public Dice Charge { get; internal set; }
}

public sealed class LightEffect : Effect
{
    internal LightEffect()
    {
    }

    public bool IsLit { get; internal set; }
    public Locality Locality { get; internal set; }
}

public sealed class CancellationEffect : Effect
{
    internal CancellationEffect()
    {
    }

    /// <summary>
    /// Each flag below is independent and false by default, so any combination can be enabled
    /// alongside the Element.
    /// </summary>
    public Element Element { get; internal set; }
    public bool RemoveAllTransients { get; internal set; }
    public bool RemoveRandomTalent { get; internal set; }
    public bool RemoveRandomResistance { get; internal set; }
    public bool Unpolymorphs { get; internal set; }
    public bool Unafflicts { get; internal set; }
    public bool Unpunishes { get; internal set; }
    public bool ResetRandomEquipment { get; internal set; }
    public bool BreakAllyLoyalty { get; internal set; }
}

public sealed class CaptureEntityEffect : Effect
{
    internal CaptureEntityEffect()
    {
    }

    public Property AngerProperty { get; internal set; }
    /// <summary>
    /// AngerProperty and AngerDice are set as a pair; the dice goes with the property.
    /// </summary>
    public Dice AngerDice { get; internal set; }
}

public sealed class ReleaseEntityEffect : Effect
{
    internal ReleaseEntityEffect()
    {
    }
}

public sealed class CloneSourceEntityEffect : Effect
{
    internal CloneSourceEntityEffect()
    {
    }

    public Dice SourceCount { get; internal set; }
}

public sealed class CloneTargetEntityEffect : Effect
{
    internal CloneTargetEntityEffect()
    {
    }

    public Dice TargetCount { get; internal set; }
}

public sealed class ConvertItemEffect : Effect
{
    internal ConvertItemEffect()
    {
    }

    public Stock Stock { get; internal set; }
    public Item[] ItemArray { get; internal set; }
    /// <summary>
    /// WholeStack is false unless set, alongside the Stock and ItemArray choices.
    /// </summary>
    public bool WholeStack { get; internal set; }
}

public sealed class CreateFeatureEffect : Effect
{
    internal CreateFeatureEffect()
    {
    }

    public Feature Feature { get; internal set; }
}

public sealed class ConvertFeatureToDeviceEffect : Effect
{
    internal ConvertFeatureToDeviceEffect()
    {
    }

    public Feature Feature { get; internal set; }
    public Device Device { get; internal set; }
}

public sealed class BreakFeatureEffect : Effect
{
    internal BreakFeatureEffect()
    {
    }

    public Feature Feature { get; internal set; }
}

public sealed class ConvertBlockToBarrierEffect : Effect
{
    internal ConvertBlockToBarrierEffect()
    {
    }
}

public sealed class ConvertGroundEffect : Effect
{
    internal ConvertGroundEffect()
    {
    }

    /// <summary>
    /// From, To and Locality form a three-part shape, which ConvertGateEffect, ConvertBarrierEffect
    /// and ConvertVolatileEffect repeat for their own types.
    /// </summary>
    public Ground FromGround { get; internal set; }
    public Ground ToGround { get; internal set; }
    public Locality Locality { get; internal set; }
}

public sealed class ConvertGateEffect : Effect
{
    internal ConvertGateEffect()
    {
    }

    public Gate FromGate { get; internal set; }
    public Gate ToGate { get; internal set; }
    public Locality Locality { get; internal set; }
}

public sealed class ConvertBarrierEffect : Effect
{
    internal ConvertBarrierEffect()
    {
    }

    public Barrier FromBarrier { get; internal set; }
    public Barrier ToBarrier { get; internal set; }
    public Locality Locality { get; internal set; }
}

public sealed class DeathEffect : Effect
{
    internal DeathEffect()
    {
    }

    /// <summary>
    /// Cause is a plain string, unlike the typed settings beside it.
    /// </summary>
    public string Cause { get; internal set; }
    public Element Element { get; internal set; }
    public Strike Strike { get; internal set; }
    public Kind[] KindArray { get; internal set; }
}

public sealed class DecapitateEntityEffect : Effect
{
    internal DecapitateEntityEffect()
    {
    }

    public Strike Strike { get; internal set; }
    public Anatomy Anatomy { get; internal set; }
}

public sealed class DiggingEffect : Effect
{
    internal DiggingEffect()
    {
    }

    public Element Element { get; internal set; }
}

public sealed class BlinkEntityEffect : Effect
{
    internal BlinkEntityEffect()
    {
    }
}

public sealed class DisarmEntityEffect : Effect
{
    internal DisarmEntityEffect()
    {
    }

    /// <summary>
    /// Attribute has a public setter, unlike the internal setters most effects use.
    /// </summary>
    public Attribute Attribute { get; set; }
}

public sealed class MappingEffect : Effect
{
    internal MappingEffect()
    {
    }

    public bool ThisLevel { get; internal set; }
    /// <summary>
    /// Charted is a Chance and Range a Range; ThisLevel is a plain flag, false by default.
    /// </summary>
    public Chance Charted { get; internal set; }
    public Range Range { get; internal set; }
}

public sealed class RestoreAbilityEffect : Effect
{
    /// <summary>
    /// This constructor is public, unlike the other effects' constructors, which are internal or
    /// private, so code outside the assembly can create this effect.
    /// </summary>
    public RestoreAbilityEffect()
    {
    }
}

public sealed class ConcealingEffect : Effect
{
    internal ConcealingEffect()
    {
    }

    public Range Range { get; internal set; }
}

public sealed class SearchingEffect : Effect
{
    internal SearchingEffect()
    {
    }

    public Range Range { get; internal set; }
}

public sealed class LockingEffect : Effect
{
    internal LockingEffect()
    {
    }

    public Range Range { get; internal set; }
}

public sealed class MurderEntityEffect : Effect
{
    internal MurderEntityEffect()
    {
    }

    /// <summary>
    /// Type, KindArray and Strike are independent settings; KindArray can be left null.
    /// </summary>
    public MurderType Type { get; internal set; }
    public Kind[] KindArray { get; internal set; }
    public Strike Strike { get; internal set; }
}

public sealed class OpeningEffect : Effect
{
    internal OpeningEffect()
    {
    }
}

public sealed class CreateNookEffect : Effect
{
    internal CreateNookEffect()
    {
    }
}

public sealed class AdjustDifficultyEffect : Effect
{
    internal AdjustDifficultyEffect()
    {
    }

    /// <summary>
    /// Adjustment is a plain int rather than dice, so the amount does not vary.
    /// </summary>
    public int Adjustment { get; internal set; }
    public Sonic Sonic { get; internal set; }
}

public sealed class AnimateMountEffect : Effect
{
    internal AnimateMountEffect()
    {
    }

    public Entity Objects { get; internal set; }
}

public sealed class AnimateObjectEffect : Effect
{
    internal AnimateObjectEffect()
    {
    }

    public Entity ObjectEntity { get; internal set; }
    public bool Revenants { get; internal set; }
    public Property CorruptProperty { get; internal set; }
    /// <summary>
    /// CorruptProperty and CorruptDice form the same pair that RaiseDeadEntityEffect uses.
    /// </summary>
    public Dice CorruptDice { get; internal set; }
}

public sealed class RaiseDeadEntityEffect : Effect
{
    internal RaiseDeadEntityEffect()
    {
    }

    /// <summary>
    /// Percent is a plain int, whereas GainResistanceEffect's Percent is a Dice.
    /// </summary>
    public int Percent { get; internal set; }
    public Property CorruptProperty { get; internal set; }
    public Dice CorruptDice { get; internal set; }
    public bool LoyalOnly { get; internal set; }
}

public sealed class DetectEffect : Effect
{
    internal DetectEffect()
    {
    }

    /// <summary>
    /// Each detection kind is enabled by a non-null array; an empty array still enables it.
    /// </summary>
    public bool Items => StockArray != null;
    /// <summary>
    /// Each flag is computed from its array on every read, so setting an array to null turns that
    /// detection off, and the flag can never disagree with the array.
    /// </summary>
    public Stock[] StockArray { get; internal set; }
    public bool Entities => KindArray != null;
    public Kind[] KindArray { get; internal set; }
    public bool Devices => DeviceArray != null;
    public Device[] DeviceArray { get; internal set; }
    public bool Blocks => BlockArray != null;
    public Block[] BlockArray { get; internal set; }
    public bool Gates => GateArray != null;
    public Gate[] GateArray { get; internal set; }
    public bool Materials => MaterialArray != null;
    public Material[] MaterialArray { get; internal set; }
    public Range Range { get; internal set; }
    /// <summary>
    /// RevealTraps is a stored flag with no array, unlike the derived detection flags above.
    /// </summary>
    public bool RevealTraps { get; internal set; }
}

public sealed partial class StealItemEffect : Effect
{
    internal StealItemEffect()
    {
    }

    /// <summary>
    /// Equipment is a nullable bool, so it has three states: true, false, or unset.
    /// </summary>
    public bool? Equipment { get; internal set; }
    public Stock[] StockArray { get; internal set; }
    public Item[] ItemArray { get; internal set; }
    public Property ResponseProperty { get; internal set; }
    public Dice ResponseDice { get; internal set; }
}

public sealed class ShoutEffect : Effect
{
    internal ShoutEffect()
    {
        // Created here and never replaced, so the apply is never null.
        this.Apply = new Apply();
    }

    public Dice RangeDice { get; internal set; }
    public Apply Apply { get; }
}

public sealed class AreaTransientEffect : Effect
{
    internal AreaTransientEffect()
    {
    }

    public Property Property { get; internal set; }
    public Dice Duration { get; internal set; }
    /// <summary>
    /// KindArray can be left null, apart from the Property and Duration settings.
    /// </summary>
    public Kind[] KindArray { get; internal set; }
}

public sealed class CharmEntityEffect : Effect
{
    internal CharmEntityEffect()
    {
    }

    public Element Element { get; internal set; }
    /// <summary>
    /// Duration is a Delay here, not Dice as in AreaTransientEffect.
    /// </summary>
    public Delay Duration { get; internal set; }
    public Kind[] KindArray { get; internal set; }
}

public sealed class DivineItemEffect : Effect
{
    internal DivineItemEffect()
    {
    }
}

public sealed class DrainLifeEffect : Effect
{
    internal DrainLifeEffect()
    {
    }

    public Dice Points { get; internal set; }
    public Element Element { get; internal set; }
}

public sealed class DrainManaEffect : Effect
{
    internal DrainManaEffect()
    {
    }

    public Dice Points { get; internal set; }
    public Element Element { get; internal set; }
}

public sealed class DiscoverItemEffect : Effect
{
    internal DiscoverItemEffect()
    {
    }

    public Item Item { get; internal set; }
}

public sealed class ExchangeEntityEffect : Effect
{
    internal ExchangeEntityEffect()
    {
    }
}

public sealed class PacifyEntityEffect : Effect
{
    internal PacifyEntityEffect()
    {
    }

    public Element Element { get; internal set; }
    public Kind[] KindArray { get; internal set; }
}

public sealed class GatherEffect : Effect
{
    internal GatherEffect()
    {
    }

    public Range Range { get; internal set; }
    /// <summary>
    /// Items, Entities and Blocks are stored flags set one by one, unlike DetectEffect, whose flags
    /// come from arrays.
    /// </summary>
    public bool Items { get; internal set; }
    public bool Entities { get; internal set; }
    public bool Blocks { get; internal set; }
}

public sealed class RepelEffect : Effect
{
    internal RepelEffect()
    {
    }

    public Range Range { get; internal set; }
    public bool Items { get; internal set; }
    public bool Entities { get; internal set; }
    /// <summary>
    /// RepelEffect has exactly the same settings as GatherEffect; the two differ only by type.
    /// </summary>
    public bool Blocks { get; internal set; }
}

public sealed class RecallPartyEffect : Effect
{
    internal RecallPartyEffect()
    {
    }
}

public sealed class IncarcerateEntityEffect : Effect
{
    internal IncarcerateEntityEffect()
    {
    }

    public Element Element { get; internal set; }
    public Block Block { get; internal set; }
}

public sealed class LiberateEntityEffect : Effect
{
    internal LiberateEntityEffect()
    {
    }
}

public sealed class TeleportEntityEffect : Effect
{
    internal TeleportEntityEffect()
    {
    }

    public Property Property { get; internal set; }
}

public sealed class TeleportItemEffect : Effect
{
    internal TeleportItemEffect()
    {
    }

    /// <summary>
    /// Equipped, Carried and Floor are independent flags, each false unless set.
    /// </summary>
    public bool Equipped { get; internal set; }
    public bool Carried { get; internal set; }
    public bool Floor { get; internal set; }
}

public sealed class TeleportItemAwayEffect : Effect
{
    internal TeleportItemAwayEffect()
    {
    }
}

public sealed class RouteEntityEffect : Effect
{
    internal RouteEntityEffect()
    {
    }
}

public sealed class TransportEntityEffect : Effect
{
    internal TransportEntityEffect()
    {
    }
}

public sealed class TinningEffect : Effect
{
    internal TinningEffect()
    {
    }

    public Item Tin { get; internal set; }
}

public sealed class GainResistanceEffect : Effect
{
    internal GainResistanceEffect()
    {
    }

    public Element Element { get; internal set; }
    /// <summary>
    /// Percent is dice, while Cap is a fixed int.
    /// </summary>
    public Dice Percent { get; internal set; }
    public int Cap { get; internal set; }
}

public sealed class UnstuckEntityEffect : Effect
{
    internal UnstuckEntityEffect()
    {
    }
}

public sealed class UnafflictEntityEffect : Effect
{
    internal UnafflictEntityEffect()
    {
    }
}

public sealed class UnpunishEntityEffect : Effect
{
    internal UnpunishEntityEffect()
    {
    }
}

public sealed class UnpolymorphEntityEffect : Effect
{
    internal UnpolymorphEntityEffect()
    {
    }
}

public sealed class RestockShopEffect : Effect
{
    internal RestockShopEffect()
    {
    }
}

public sealed class PlaceCurseEffect : Effect
{
    internal PlaceCurseEffect()
    {
    }

    public Dice Count { get; internal set; }
    /// <summary>
    /// PlaceCurseEffect and RemoveCurseEffect hold the same pair of settings, Count and Sanctity.
    /// </summary>
    public Sanctity Sanctity { get; internal set; }
}

public sealed class RemoveCurseEffect : Effect
{
    internal RemoveCurseEffect()
    {
    }

    public Dice Count { get; internal set; }
    public Sanctity Sanctity { get; internal set; }
}

public sealed class CreateBlockEffect : Effect
{
    internal CreateBlockEffect()
    {
    }

    public Block Block { get; internal set; }
    public Dice Count { get; internal set; }
}

public sealed class CreateBarrierEffect : Effect
{
    internal CreateBarrierEffect()
    {
    }

    public Barrier Barrier { get; internal set; }
    /// <summary>
    /// CreateBarrierEffect and DestroyBarrierEffect hold the same Barrier and Structure settings.
    /// </summary>
    public WallStructure Structure { get; internal set; }
}

public sealed class DestroyBarrierEffect : Effect
{
    internal DestroyBarrierEffect()
    {
    }

    public Barrier Barrier { get; internal set; }
    public WallStructure Structure { get; internal set; }
}

public sealed class SpawnEntityEffect : Effect
{
    internal SpawnEntityEffect()
    {
    }

    public Dice Count { get; internal set; }
}

public sealed class CreateItemEffect : Effect
{
    internal CreateItemEffect()
    {
    }

    /// <summary>
    /// Repeat is a plain Dice, while Quantity below is nullable and can be left unset.
    /// </summary>
    public Dice Repeat { get; internal set; }
    /// <summary>
    /// When this is null, no quantity has been given.
    /// </summary>
    public Dice? Quantity { get; internal set; }
    public Stock[] StockArray { get; internal set; }
    public Item[] ItemArray { get; internal set; }
}

public sealed class CreateEntityEffect : Effect
{
    internal CreateEntityEffect()
    {
    }

    public Dice Count { get; internal set; }
    public Entity[] EntityArray { get; internal set; }
    public Kind[] KindArray { get; internal set; }
    public Sonic Sonic { get; internal set; }
    /// <summary>
    /// Arriving is false unless set; EntityArray and KindArray are separate choices.
    /// </summary>
    public bool Arriving { get; internal set; }
}

public sealed class CreateHordeEffect : Effect
{
    internal CreateHordeEffect()
    {
    }

    public Dice Count { get; internal set; }
    public Horde[] HordeArray { get; internal set; }
    /// <summary>
    /// Targeted is false unless set.
    /// </summary>
    public bool Targeted { get; internal set; }
}

public sealed class SummonEntityEffect : Effect
{
    internal SummonEntityEffect()
    {
    }

    public Dice Count { get; internal set; }
    public Entity[] EntityArray { get; internal set; }
    public bool Constructed { get; internal set; }
}

public sealed class ConnectPortalEffect : Effect
{
    internal ConnectPortalEffect()
    {
    }

    public Portal Portal { get; internal set; }
}

public sealed class CreateGolemEffect : Effect
{
    internal CreateGolemEffect()
    {
    }
}

public sealed class CreateDeviceEffect : Effect
{
    internal CreateDeviceEffect()
    {
    }

    public Device Device { get; internal set; }
    /// <summary>
    /// Demolition is false unless set.
    /// </summary>
    public bool Demolition { get; internal set; }
}

public sealed class CreateVolatileEffect : Effect
{
    internal CreateVolatileEffect()
    {
    }

    public Volatile Volatile { get; internal set; }
    /// <summary>
    /// DurationDice goes with the Volatile chosen above it.
    /// </summary>
    public Dice DurationDice { get; internal set; }
}

public sealed class ConvertVolatileEffect : Effect
{
    internal ConvertVolatileEffect()
    {
    }

    public Volatile FromVolatile { get; internal set; }
    public Volatile ToVolatile { get; internal set; }
    public Locality Locality { get; internal set; }
}

public sealed class DestroyVolatileEffect : Effect
{
    internal DestroyVolatileEffect()
    {
    }

    public Volatile Volatile { get; internal set; }
}

public sealed class ExtinguishVolatileEffect : Effect
{
    internal ExtinguishVolatileEffect()
    {
    }

    public Volatile Volatile { get; internal set; }
}

public sealed class GenocideEntityEffect : Effect
{
    internal GenocideEntityEffect()
    {
    }

    /// <summary>
    /// AllKind is false unless set.
    /// </summary>
    public bool AllKind { get; internal set; }
    public Strike Strike { get; internal set; }
}

public sealed class IdentifyItemEffect : Effect
{
    internal IdentifyItemEffect()
    {
    }

    /// <summary>
    /// All is false unless set, and Sanctity can be left at its default.
    /// </summary>
    public bool All { get; internal set; }
    public Sanctity Sanctity { get; internal set; }
}

public sealed class AssessItemEffect : Effect
{
    internal AssessItemEffect()
    {
    }
}

public sealed class HatchEggEffect : Effect
{
    internal HatchEggEffect()
    {
    }
}

public sealed class ImpersonateEntityEffect : Effect
{
    internal ImpersonateEntityEffect()
    {
    }
}

public sealed class PolymorphEffect : Effect
{
    internal PolymorphEffect()
    {
    }

    /// <summary>
    /// EntityArray drives the derived Entities flag, while Items and Devices below are stored
    /// flags.
    /// </summary>
    public Entity[] EntityArray { get; internal set; }
    /// <summary>
    /// True whenever EntityArray is set, even to an empty array.
    /// </summary>
    public bool Entities => EntityArray != null;
    public bool Items { get; internal set; }
    public bool Devices { get; internal set; }
}

public sealed class LearnSpellEffect : Effect
{
    internal LearnSpellEffect()
    {
    }

    public Spell Spell { get; internal set; }
    public Attribute Attribute { get; internal set; }
    public Skill Skill { get; internal set; }
}

public sealed class GainLevelEffect : Effect
{
    internal GainLevelEffect()
    {
    }

    /// <summary>
    /// Adjustment is dice; RandomExperiencePoints is false unless set.
    /// </summary>
    public Dice Adjustment { get; internal set; }
    public bool RandomExperiencePoints { get; internal set; }
}
