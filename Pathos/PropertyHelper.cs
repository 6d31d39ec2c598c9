namespace Pathos
{
    internal static class PropertyHelper
    {
        /// <summary>
        /// True when the properties share any one property with the set.
        /// </summary>
        public static bool Includes(PropertySet Properties, PropertySet Set) => Properties != null && Set != null && Properties.Intersect(Set).Any();
    }
}
