using System.Collections.Generic;

namespace Pathos;

/// <summary>
/// A method of affecting that can apply.
/// </summary>
public sealed class Apply
{
    internal Apply()
    {
        this.EffectList = new Inv.DistinctList<Effect>();
    }

    /// <summary>
    /// The list of effects that will be applied.
    /// </summary>
    public IReadOnlyList<Effect> Effects => EffectList;

    /// <summary>
    /// An empty list, or a single NothingEffect, counts as having no effect, so callers can skip
    /// work that would do nothing.
    /// </summary>
    internal bool HasActualEffects(Sanctity Sanctity)
    {
        if (EffectList.Count == 0)
            return false;

        if (EffectList.Count == 1)
        {
            var FirstEffect = EffectList[0];

            if (FirstEffect is NothingEffect)
                return false; // "nothing" is equivalent to having no effects.

            // With a sanctity, a lone sanctity branch is judged by the apply chosen for that
            // sanctity; GetApply may create an empty apply for it, which then reports false.
            if (Sanctity != null && FirstEffect is WithSourceSanctityEffect SanctityEffect)
                return SanctityEffect.GetApply(Sanctity).HasActualEffects(Sanctity);
        }

        return true;
    }
    internal void AddEffect(Effect Effect)
    {
        // The null check runs only when assertions are enabled.
        if (Inv.Assert.IsEnabled)
            Inv.Assert.CheckNotNull(Effect, nameof(Effect));

        // The list is distinct, so an effect already present is not held twice.
        EffectList.Add(Effect);
    }

    private readonly Inv.DistinctList<Effect> EffectList;
}
