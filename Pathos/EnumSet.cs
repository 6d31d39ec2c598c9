namespace Pathos
{
    /// <summary>
    /// An unchangeable set of values of an enum whose values lie between 0 and 63.
    /// </summary>
    public readonly struct EnumSet<T>
        where T : struct, Enum
    {
        private EnumSet(ulong Bits)
        {
            this.Bits = Bits;
        }

        public static readonly EnumSet<T> Empty = new EnumSet<T>(0);

        public bool Contains(T Value) => (Bits & Bit(Value)) != 0;
        public EnumSet<T> Union(T Value) => new EnumSet<T>(Bits | Bit(Value));

        public override string ToString() => string.Join(", ", Enum.GetValues<T>().Where(Contains).Distinct());

        private static ulong Bit(T Value) => 1UL << Convert.ToInt32(Value);

        private readonly ulong Bits;
    }
}
