namespace Pathos
{
    /// <summary>
    /// A character held in place, by a trap on HeldSquare or by a grappling or engulfing
    /// character, until its tries are used up.
    /// </summary>
    public sealed class Stuck
    {
        internal Stuck(Character Character, Square HeldSquare, Character HoldingCharacter, Engulfment Engulfment, int Tries)
        {
            this.Character = Character;
            this.HeldSquare = HeldSquare;
            this.HoldingCharacter = HoldingCharacter;
            this.Engulfment = Engulfment;
            this.Tries = Tries;
        }

        public Character Character { get; }
        public Square HeldSquare { get; }
        public Character HoldingCharacter { get; }
        public Engulfment Engulfment { get; }
        public int Tries { get; private set; }

        /// <summary>
        /// Still held while any tries remain.
        /// </summary>
        public bool IsStill() => Tries > 0;
        public bool IsEngulfment() => Engulfment != null;
        public bool IsHoldingCharacter() => HoldingCharacter != null;
        public bool IsHoldingCharacter(Character Character) => HoldingCharacter != null && HoldingCharacter == Character;

        /// <summary>
        /// Each struggle uses up tries.
        /// </summary>
        internal void Try(int Count = 1) => Tries = Math.Max(0, Tries - Count);

        public override string ToString() => $"{HoldingCharacter?.ToString() ?? HeldSquare?.ToString()} ({Tries})";
    }
}
