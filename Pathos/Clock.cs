/*
 * Wraps a whole count of turns in an immutable value that supports equality, ordering and
 * arithmetic with Delay. New clocks come only from FromTurns and the two static points, Zero and
 * Forever. Forever is int.MaxValue and acts as a sentinel: adding a delay to it leaves it
 * unchanged, and addition to a finite clock never reaches it.
 */
namespace Pathos
{
    /// <summary>
    /// A point in game time, counted in turns from the start of the adventure.
    /// </summary>
    public readonly struct Clock : IEquatable<Clock>, IComparable<Clock>
    {
        private Clock(int Turns)
        {
            this.Turns = Turns;
        }

        public static readonly Clock Zero = new Clock(0);
        /// <summary>
        /// Addition caps a finite clock at int.MaxValue - 1, so MaxValue - 5 plus a 10-turn delay
        /// gives MaxValue - 1 and never becomes Forever.
        /// </summary>
        public static readonly Clock Forever = new Clock(int.MaxValue);

        public static Clock FromTurns(int Turns) => new Clock(Turns);

        public int GetTurns() => Turns;

        public bool Equals(Clock Other) => Turns == Other.Turns;
        public override bool Equals(object Other) => Other is Clock Clock && Equals(Clock);
        public override int GetHashCode() => Turns.GetHashCode();
        public int CompareTo(Clock Other) => Turns.CompareTo(Other.Turns);
        public override string ToString() => Turns.ToString();

        /// <summary>
        /// Forever stays forever when a delay is added.
        /// </summary>
        public static Clock operator +(Clock A, Delay B) => A.Turns == int.MaxValue ? A : new Clock((int)Math.Min((long)A.Turns + B.GetTurns(), int.MaxValue - 1));
        public static Clock operator -(Clock A, Delay B) => new Clock(A.Turns - B.GetTurns());
        /// <summary>
        /// The difference is computed in long and clamped to the int range, so Forever minus
        /// FromTurns(-1) is a delay of int.MaxValue turns rather than a wrapped negative.
        /// </summary>
        public static Delay operator -(Clock A, Clock B) => Delay.FromTurns((int)Math.Clamp((long)A.Turns - B.Turns, int.MinValue, int.MaxValue));
        public static Clock operator ++(Clock A) => new Clock(A.Turns + 1);
        public static bool operator ==(Clock A, Clock B) => A.Turns == B.Turns;
        public static bool operator !=(Clock A, Clock B) => A.Turns != B.Turns;
        public static bool operator <(Clock A, Clock B) => A.Turns < B.Turns;
        public static bool operator >(Clock A, Clock B) => A.Turns > B.Turns;
        public static bool operator <=(Clock A, Clock B) => A.Turns <= B.Turns;
        public static bool operator >=(Clock A, Clock B) => A.Turns >= B.Turns;

        /// <summary>
        /// The only state, and the value every comparison and the hash use.
        /// </summary>
        private readonly int Turns;
    }
}
