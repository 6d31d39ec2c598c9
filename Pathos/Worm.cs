namespace Pathos
{
    /// <summary>
    /// A head character followed by a chain of tail characters, each of which shares this worm.
    /// </summary>
    public sealed class Worm
    {
        internal Worm(Character Head)
        {
            this.Head = Head;
            this.TailList = new List<Character>();

            Head.SetWorm(this);
        }

        public Character Head { get; }
        public IReadOnlyList<Character> Tails => TailList;

        internal void AddTail(Character Tail)
        {
            TailList.Add(Tail);
            Tail.SetWorm(this);
        }
        /// <summary>
        /// Cuts off every tail.
        /// </summary>
        internal Character[] Truncate() => TailList.Count == 0 ? Array.Empty<Character>() : Truncate(TailList[0]);
        /// <summary>
        /// Cuts off the tail from Tail to the end, returned in order, and frees those characters
        /// from the worm.
        /// </summary>
        internal Character[] Truncate(Character Tail)
        {
            var Index = TailList.IndexOf(Tail);
            if (Index < 0)
                return Array.Empty<Character>();

            var Result = TailList.Skip(Index).ToArray();
            TailList.RemoveRange(Index, Result.Length);

            foreach (var Character in Result)
                Character.SetWorm(null);

            return Result;
        }

        public override string ToString() => $"{Head} + {TailList.Count}";

        private readonly List<Character> TailList;
    }
}
