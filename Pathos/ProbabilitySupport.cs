/*
 * Builds a Probability table from any sequence by asking each element for a weight and a
 * candidate. Elements whose weight is zero or below are dropped by Probability.Add.
 */
namespace Pathos
{
    public static class ProbabilitySupport
    {
        public static Probability<T> ToProbability<T>(this IEnumerable<T> Source, Func<T, int> FactorFunc)
            where T : class
        {
            // The element itself is used as the candidate, through the identity selector.
            return ToProbability(Source, FactorFunc, S => S);
        }
        public static Probability<T> ToProbability<TSource, T>(this IEnumerable<TSource> Source, Func<TSource, int> FactorFunc, Func<TSource, T> CandidateFunc)
            where T : class
        {
            var Result = new Probability<T>();

            foreach (var Item in Source)
                Result.Add(FactorFunc(Item), CandidateFunc(Item));

            return Result;
        }
    }
}
