// Stands in for Inv.Support.IListHelper of the Inv framework, with the framework's small helpers for lists, sets and dictionaries.
namespace Inv.Support
{
    public static class IListHelper
    {
        // True when no item occurs twice.
        public static bool IsDistinct<T>(IList<T> List) => List.Distinct().Count() == List.Count;
        public static int IndexOf<T>(this IReadOnlyList<T> List, T Item)
        {
            for (var Index = 0; Index < List.Count; Index++)
            {
                if (EqualityComparer<T>.Default.Equals(List[Index], Item))
                    return Index;
            }
            return -1;
        }
        public static T RemoveLast<T>(this List<T> List)
        {
            var Result = List[List.Count - 1];
            List.RemoveAt(List.Count - 1);
            return Result;
        }
        // Keeps the first Count items and removes the rest.
        public static void Truncate<T>(this List<T> List, int Count)
        {
            if (Count < List.Count)
                List.RemoveRange(Count, List.Count - Count);
        }
        public static void RemoveRange<T>(this HashSet<T> Set, IEnumerable<T> Items) => Set.ExceptWith(Items);
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> Dictionary, TKey Key, Func<TKey, TValue> ValueFunc)
        {
            if (!Dictionary.TryGetValue(Key, out var Result))
            {
                Result = ValueFunc(Key);
                Dictionary.Add(Key, Result);
            }
            return Result;
        }
    }
}
