namespace Pathos
{
    /// <summary>
    /// A named tally kept in a character's conduct.
    /// </summary>
    public sealed class Counter
    {
        internal Counter(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; }
        public int Value { get; internal set; }

        internal void Increment() => Value++;
        public override string ToString() => $"{Name} {Value}";
    }
}
