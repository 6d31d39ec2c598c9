namespace Pathos
{
    /// <summary>
    /// A property held by a character until the End clock.
    /// </summary>
    public sealed class Transient
    {
        internal Transient(Property Property, Clock End)
        {
            this.Property = Property;
            this.End = End;
        }

        public Property Property { get; }
        public Clock End { get; private set; }

        /// <summary>
        /// Adds the episode's length to whatever time is left, so repeated doses stack.
        /// </summary>
        internal void Extend(Episode Episode)
        {
            var From = End > Episode.Start ? End : Episode.Start;

            this.End = From + Episode.GetDelay();
        }

        public override string ToString() => $"{Property} until {End}";
    }
}
