// Stands in for Inv.BitmixSet and Inv.BitmixFlag of the Inv framework: a set of numbered flags held as bits.
namespace Inv
{
    public readonly struct BitmixFlag
    {
        public BitmixFlag(int Index)
        {
            this.Index = Index;
        }

        public int Index { get; }
    }

    // A value type: a copy is an independent set, because every change replaces the bit array rather than editing it.
    public struct BitmixSet
    {
        public bool Any() => WordArray != null && WordArray.Any(W => W != 0);
        public int Count() => WordArray == null ? 0 : WordArray.Sum(W => System.Numerics.BitOperations.PopCount(W));
        public int Count(IEnumerable<BitmixFlag> Flags)
        {
            var Set = this;
            return Flags.Count(F => Set.Contains(F));
        }
        public bool Contains(BitmixFlag Flag)
        {
            var Word = Flag.Index >> 6;
            return WordArray != null && Word < WordArray.Length && (WordArray[Word] & (1UL << (Flag.Index & 63))) != 0;
        }
        public bool ContainsAll(IEnumerable<BitmixFlag> Flags)
        {
            var Set = this;
            return Flags.All(F => Set.Contains(F));
        }
        public bool ContainsAny(IEnumerable<BitmixFlag> Flags)
        {
            var Set = this;
            return Flags.Any(F => Set.Contains(F));
        }
        public void Clear() => WordArray = null;
        public void Assign(BitmixSet Set) => WordArray = Set.WordArray;
        public void AddFlag(BitmixFlag Flag) => AddRange([Flag]);
        public void AddRange(IEnumerable<BitmixFlag> Flags)
        {
            var Result = Widen(WordArray, Flags.Select(F => (F.Index >> 6) + 1).DefaultIfEmpty(0).Max());
            foreach (var Flag in Flags)
                Result[Flag.Index >> 6] |= 1UL << (Flag.Index & 63);
            WordArray = Result;
        }
        public void Remove(BitmixFlag Flag) => RemoveRange([Flag]);
        public void RemoveRange(IEnumerable<BitmixFlag> Flags)
        {
            var Result = Widen(WordArray, 0);
            foreach (var Flag in Flags.Where(F => (F.Index >> 6) < Result.Length))
                Result[Flag.Index >> 6] &= ~(1UL << (Flag.Index & 63));
            WordArray = Result;
        }
        public void AddSet(BitmixSet Set) => WordArray = Combine(WordArray, Set.WordArray, (A, B) => A | B);
        public void RemoveSet(BitmixSet Set) => WordArray = Combine(WordArray, Set.WordArray, (A, B) => A & ~B);
        // Keeps only the flags that are also in Set.
        public void MaskSet(BitmixSet Set) => WordArray = Combine(WordArray, Set.WordArray, (A, B) => A & B);
        public BitmixSet Except(BitmixSet Set) => new BitmixSet { WordArray = Combine(WordArray, Set.WordArray, (A, B) => A & ~B) };
        public BitmixSet Intersect(BitmixSet Set) => new BitmixSet { WordArray = Combine(WordArray, Set.WordArray, (A, B) => A & B) };

        private ulong[] WordArray;

        private static ulong[] Widen(ulong[] Source, int Length)
        {
            var Result = new ulong[Math.Max(Length, Source?.Length ?? 0)];
            Source?.CopyTo(Result, 0);
            return Result;
        }
        private static ulong[] Combine(ulong[] Left, ulong[] Right, Func<ulong, ulong, ulong> WordFunc)
        {
            var Result = Widen(Left, Right?.Length ?? 0);
            for (var Index = 0; Index < Result.Length; Index++)
                Result[Index] = WordFunc(Result[Index], Right != null && Index < Right.Length ? Right[Index] : 0);
            return Result;
        }
    }
}
