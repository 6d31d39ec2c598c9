namespace Pathos
{
    public readonly partial struct Dice
    {
        /// <summary>
        /// The one random source that every draw in the game takes from; an adventure's seed reseeds it.
        /// </summary>
        internal static System.Random Source = new System.Random();

        /// <summary>
        /// Rolls Number dice of Base sides and adds Bonus; a negated formula rolls negative.
        /// One-sided dice count their number without drawing.
        /// </summary>
        public int Roll()
        {
            var Sides = System.Math.Abs(this.Base);
            var Total = 0;

            if (Sides == 1)
                Total = this.Number;
            else if (Sides > 1)
            {
                for (var Index = 0; Index < this.Number; Index++)
                    Total += Source.Next(1, Sides + 1);
            }

            return (this.Base < 0 ? -Total : Total) + this.Bonus;
        }
    }
}
