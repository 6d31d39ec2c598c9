/*
 * Pairs an integer Factor with a reference-type Candidate, both fixed when code in the same
 * assembly constructs it.
 */
using Inv;

namespace Pathos
{
    public sealed class ProbabilityCheck<T>
         where T : class
    {
        internal ProbabilityCheck(int Factor, T Candidate)
        {
            this.Factor = Factor;
            this.Candidate = Candidate;
        }

        public int Factor { get; }
        public T Candidate { get; }

        public override string ToString()
        {
            // Factor 3 with a null Candidate gives "3 = ", since concatenation treats null as
            // empty.
            return Factor + " = " + Candidate;
        }
    }
}
