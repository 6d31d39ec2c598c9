namespace Pathos
{
    public sealed partial class Property
    {
        /// <summary>
        /// Marks the property carried by creatures brought to life by animation.
        /// </summary>
        public bool SummonedAnimated { get; internal set; }
    }
}
