namespace Pathos
{
    /// <summary>
    /// A character's properties worked out from all their sources at one moment, kept for the
    /// checks that follow within the same action.
    /// </summary>
    internal sealed class ResolvedPropertySet
    {
        internal ResolvedPropertySet(PropertySet PropertySet)
        {
            this.PropertySet = PropertySet;
        }

        public PropertySet PropertySet { get; }

        public static implicit operator PropertySet(ResolvedPropertySet Resolved) => Resolved?.PropertySet;
    }

    internal static class ResolvedPropertySupport
    {
        /// <summary>
        /// A character with no resolved set, one that is not an actor, holds none of them.
        /// </summary>
        public static bool ContainsAny(this ResolvedPropertySet Resolved, IReadOnlyList<Property> PropertyList) => Resolved != null && Resolved.PropertySet.ContainsAny(PropertyList);
    }
}
