/*
 * A weighted draw table that keeps its checks in insertion order, along with a running Total.
 * GetRandomOrNull picks a number below Total and walks the list, subtracting each factor until the
 * number falls inside one. Add and Remove keep Total equal to the sum of the stored factors, and
 * the draw depends on that.
 */
namespace Pathos
{
    /// <summary>
    /// A weighted table: each candidate is drawn in proportion to its factor. Factors of zero or
    /// less are not added.
    /// </summary>
    public sealed class Probability<T>
        where T : class
    {
        public Probability()
        {
            this.CheckList = new List<ProbabilityCheck<T>>();
        }

        public int Total { get; private set; }

        public void Add(int Factor, T Candidate)
        {
            // Non-positive factors are skipped, so Total is always the exact sum of positive
            // weights.
            if (Factor > 0)
            {
                CheckList.Add(new ProbabilityCheck<T>(Factor, Candidate));
                Total += Factor;
            }
        }
        public void Add(IEnumerable<T> Candidates, Func<T, int> FactorFunc)
        {
            foreach (var Candidate in Candidates)
                Add(FactorFunc(Candidate), Candidate);
        }
        /// <summary>
        /// Takes the candidate out of the table, so it cannot be drawn again.
        /// </summary>
        public void Remove(T Candidate)
        {
            // The matches are copied with ToArray before removal so the list is not changed while
            // it is being walked. A candidate added several times loses every one of its checks.
            foreach (var Check in CheckList.Where(C => Equals(C.Candidate, Candidate)).ToArray())
            {
                CheckList.Remove(Check);
                Total -= Check.Factor;
            }
        }
        public int CheckCount() => CheckList.Count;
        public bool HasChecks() => CheckList.Count > 0;
        public IEnumerable<ProbabilityCheck<T>> GetChecks() => CheckList;
        public T GetRandom()
        {
            // When the table is empty, this assertion is what tells GetRandom apart from
            // GetRandomOrNull. If execution continues past it, the draw below still returns null.
            Inv.Assert.Check(Total > 0, "Probability must have at least one check.");

            return GetRandomOrNull();
        }
        public T GetRandomOrNull()
        {
            if (Total <= 0)
                return null;

            // Example: with factors 3 and 1, Total is 4. Draws 0 to 2 pick the first candidate;
            // draw 3 becomes 0 after subtracting 3 and picks the second.
            var Draw = RandomSupport.NextNumber(Total);
            foreach (var Check in CheckList)
            {
                if (Draw < Check.Factor)
                    return Check.Candidate;

                Draw -= Check.Factor;
            }

            // Reached only if Total were larger than the sum of the factors, which Add and Remove
            // do not allow.
            return null;
        }

        public override string ToString() => $"{CheckList.Count} checks, total {Total}";

        private readonly List<ProbabilityCheck<T>> CheckList;
    }
}
