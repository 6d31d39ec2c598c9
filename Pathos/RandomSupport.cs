namespace Pathos
{
    /// <summary>
    /// Every random draw of the engine, all from the one source that dice rolls use. The list
    /// draws are also extension methods, so any sequence can be drawn from.
    /// </summary>
    public static class RandomSupport
    {
        public static bool Hit(Chance Chance) => Chance.Hit();
        public static int Roll(Dice Dice) => Dice.Roll();
        public static int[] Roll(Dice[] DiceArray) => DiceArray.Select(D => D.Roll()).ToArray();
        /// <summary>
        /// From 0 up to but not including Limit.
        /// </summary>
        public static int NextNumber(int Limit) => Limit <= 0 ? 0 : Dice.Source.Next(Limit);
        /// <summary>
        /// From Minimum to Maximum, both included.
        /// </summary>
        public static int NextNumber(int Minimum, int Maximum) => NextRange(Minimum, Maximum);
        public static int NextRange(int Minimum, int Maximum) => Maximum <= Minimum ? Minimum : Dice.Source.Next(Minimum, Maximum + 1);
        public static int Range(int Minimum, int Maximum) => NextRange(Minimum, Maximum);
        /// <summary>
        /// From 1 to 100.
        /// </summary>
        public static int NextPercentile() => Dice.Source.Next(1, 101);
        public static Direction NextDirection() => DirectionSupport.List[Dice.Source.Next(DirectionSupport.List.Length)];

        public static T GetRandom<T>(this IEnumerable<T> Source) => GetRandomOrDefault(Source);
        public static T GetRandom<T>(Probability<T> Probability) where T : class => Probability.GetRandom();
        public static T GetRandomOrNull<T>(this IEnumerable<T> Source) => GetRandomOrDefault(Source);
        public static T GetRandomOrNull<T>(Probability<T> Probability) where T : class => Probability.GetRandomOrNull();
        public static T GetRandomOrDefault<T>(this IEnumerable<T> Source, T Default = default)
        {
            var List = Source as IReadOnlyList<T> ?? Source.ToArray();

            return List.Count == 0 ? Default : List[Dice.Source.Next(List.Count)];
        }
        /// <summary>
        /// Every item once, in a random order.
        /// </summary>
        public static T[] EnumerateRandom<T>(this IEnumerable<T> Source)
        {
            var Result = Source.ToArray();
            Dice.Source.Shuffle(Result);
            return Result;
        }
    }
}
