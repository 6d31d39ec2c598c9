namespace Pathos
{
    /// <summary>
    /// What a use is for (its purpose) and the property or element it bears on.
    /// </summary>
    public sealed class Precept
    {
        internal Precept(Purpose Purpose, Property Property, Element Element, Item[] ItemArray)
        {
            this.Purpose = Purpose;
            this.Property = Property;
            this.Element = Element;
        }

        public Purpose Purpose { get; }
        public Property Property { get; }
        public Element Element { get; }

        public override string ToString() => $"{Purpose} {Property?.Name ?? Element?.Name}".Trim();
    }
}
