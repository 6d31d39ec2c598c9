// Stands in for Inv.Support.IEnumerableHelper of the Inv framework: queries over sequences.
namespace Inv.Support
{
    public static class IEnumerableHelper
    {
        public static T Find<T>(this IEnumerable<T> Source, Func<T, bool> Predicate) => Source.FirstOrDefault(Predicate);
        public static TimeSpan Sum<T>(IEnumerable<T> Source, Func<T, TimeSpan> Selector) => Source.Aggregate(TimeSpan.Zero, (Total, Item) => Total + Selector(Item));
        // The items in their natural order.
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> Source) => Source.OrderBy(Item => Item);
        // The first item for each distinct key.
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> Source, Func<T, TKey> KeyFunc) => Source.DistinctBy(KeyFunc);
        // The sequence with Item added at the end unless it is already there.
        public static IEnumerable<T> Union<T>(this IEnumerable<T> Source, T Item) => Source.Union([Item]);
        // The sequence without Item.
        public static IEnumerable<T> Except<T>(this IEnumerable<T> Source, T Item) => Source.Where(Other => !EqualityComparer<T>.Default.Equals(Other, Item));
        public static IEnumerable<T> ExceptNull<T>(this IEnumerable<T> Source) where T : class => Source.Where(Item => Item != null);
        public static bool ContainsAny<T>(this IEnumerable<T> Source, IEnumerable<T> Items) => Items.Any(Source.Contains);
        // Each item that occurs more than once, given once.
        public static IEnumerable<T> Duplicates<T>(this IEnumerable<T> Source) => Source.GroupBy(Item => Item).Where(G => G.Skip(1).Any()).Select(G => G.Key);
        // The item with the lowest key (the first of equals), and the item with the highest key (the last of equals).
        public static T FirstByOrder<T, TKey>(this IEnumerable<T> Source, Func<T, TKey> KeyFunc) => Source.OrderBy(KeyFunc).First();
        public static T LastByOrder<T, TKey>(this IEnumerable<T> Source, Func<T, TKey> KeyFunc) => Source.OrderBy(KeyFunc).Last();
        public static T LastOrDefaultByOrder<T, TKey>(this IEnumerable<T> Source, Func<T, TKey> KeyFunc) => Source.OrderBy(KeyFunc).LastOrDefault();
        // Pairs the items of both sequences in order, as far as the shorter one goes.
        public static IEnumerable<(T1, T2)> ZipX<T1, T2>(this IEnumerable<T1> First, IEnumerable<T2> Second) => First.Zip(Second, (A, B) => (A, B));
        public static DistinctList<T> ToDistinctList<T>(this IEnumerable<T> Source) => new DistinctList<T>(Source);
        public static DistinctList<T> SingleToDistinctList<T>(this T Item) => new DistinctList<T> { Item };
        public static HashSet<T> ToHashSetX<T>(this IEnumerable<T> Source) => new HashSet<T>(Source);
    }
}
