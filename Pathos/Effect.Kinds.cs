namespace Pathos;

public sealed class GrowEntityEffect : Effect
{
    internal GrowEntityEffect()
    {
    }
}

public sealed class MobiliseBlockEffect : Effect
{
    internal MobiliseBlockEffect()
    {
    }
}

public sealed class ReplicateItemEffect : Effect
{
    internal ReplicateItemEffect()
    {
    }
}

public sealed class SacrificeItemEffect : Effect
{
    internal SacrificeItemEffect()
    {
    }
}

public sealed class LoseSkillEffect : Effect
{
    internal LoseSkillEffect()
    {
    }

    public Skill Skill { get; internal set; }
    public bool RandomPoints { get; internal set; }
}

/// <summary>
/// With no property, a random acquired talent is lost.
/// </summary>
public sealed class LoseTalentEffect : Effect
{
    internal LoseTalentEffect()
    {
    }

    public Property Property { get; internal set; }
}

public sealed class GainNutritionEffect : Effect
{
    internal GainNutritionEffect()
    {
    }

    public Dice Change { get; internal set; }
}

public sealed class LoseNutritionEffect : Effect
{
    internal LoseNutritionEffect()
    {
    }

    public Dice Change { get; internal set; }
}

public sealed class PunishEntityEffect : Effect
{
    internal PunishEntityEffect()
    {
    }

    public Punishment[] PunishmentArray { get; internal set; }
}

public sealed class RemoveTransientEffect : Effect
{
    internal RemoveTransientEffect()
    {
    }

    public Property[] PropertyArray { get; internal set; }
}

/// <summary>
/// Grants the property for the rolled number of the target's own actions.
/// </summary>
public sealed class IntentionalTransientEffect : Effect
{
    internal IntentionalTransientEffect()
    {
    }

    public Property Property { get; internal set; }
    public Dice Duration { get; internal set; }
}

/// <summary>
/// Reads a random true rumour when Truth is set, a false one when Lies is set, and improves the skill.
/// </summary>
public sealed class RumourEffect : Effect
{
    internal RumourEffect()
    {
    }

    public bool Truth { get; internal set; }
    public bool Lies { get; internal set; }
    public Skill Skill { get; internal set; }
    public Attribute Attribute { get; internal set; }
}

/// <summary>
/// With no item, any item can be sanctified.
/// </summary>
public sealed class SanctifyItemEffect : Effect
{
    internal SanctifyItemEffect()
    {
    }

    public Item Item { get; internal set; }
    public Sanctity Sanctity { get; internal set; }
}

public sealed partial class StealItemEffect
{
    /// <summary>
    /// How many of a bundled stack are taken at most and at least.
    /// </summary>
    public Potential Bundling { get; internal set; } = new Potential(1, 1);
    /// <summary>
    /// A fresh filter for one theft.
    /// </summary>
    internal StealIntent Intent => new StealIntent(StockArray, ItemArray);
}

/// <summary>
/// What a theft is after: any item of the stocks or items (anything when neither is given).
/// Satisfied once one such item has been retained.
/// </summary>
internal sealed class StealIntent(Stock[] StockArray, Item[] ItemArray)
{
    public bool Satisfied() => RetainCount > 0;
    public bool Supports(Item Item, bool? Equipment, int Quantity, int Bundling) => Equipment != false && Matches(Item) && Quantity + Bundling > 0;
    public (int Quantity, int Bundling) Quantify(Item Item, int Quantity, int Bundling) => Matches(Item) ? (Quantity, Bundling) : (0, 0);
    public void Retain(Item Item, int Quantity, int Bundling) => RetainCount += Quantity + Bundling;

    private bool Matches(Item Item) => (StockArray == null && ItemArray == null) || (StockArray?.Contains(Item.Stock) ?? false) || (ItemArray?.Contains(Item) ?? false);

    private int RetainCount;
}
