// Stands in for Inv.Support.NumberHelper of the Inv framework: number sequences.
namespace Inv.Support
{
    public static class NumberHelper
    {
        // 0, 1, ... Count - 1 (nothing when Count is zero or less).
        public static IEnumerable<int> NumberSeries(int Count)
        {
            for (var Index = 0; Index < Count; Index++)
                yield return Index;
        }
    }
}
