/*
 * Describes a roll of Number dice with Base sides each, plus a flat Bonus. Base 1 means a fixed
 * amount of Number + Bonus, and Number and Base both 0 mean a pure bonus. A negative Base, as made
 * by the unary minus operator in Dice_Operator.cs, means the roll is subtracted. ToString prints
 * dice notation and ToCode prints a C# expression built from the DiceExtension helpers. Average
 * and AsPotential work out the expected total and the bounds of a roll.
 */
namespace Pathos
{
    using Inv;

    public readonly partial struct Dice
    {
        /// <summary>
        /// Number of dice; when Base is 1 it holds the flat part of the value instead.
        /// </summary>
        public readonly int Number;
        public readonly int Base;
        public readonly int Bonus;

        public Dice(int NumberValue, int BaseValue, int BonusValue)
        {
            if (Inv.Assert.IsEnabled)
            {
                Inv.Assert.Check(NumberValue >= 0, "Number must not be a negative value.");
                Inv.Assert.Check(BaseValue >= 0, "Base must not be a negative value.");
            }

            this.Number = NumberValue;
            this.Base = BaseValue;
            this.Bonus = BonusValue;
        }

        /// <summary>
        /// Stores the amount in Number with Base 1, so Fixed(3) equals Dice.Three but not Dice(0,
        /// 0, 3). With assertions enabled, a negative amount fails the Number check.
        /// </summary>
        public static Dice Fixed(int Bonus) => new Dice(Bonus, 1, 0);

        public bool IsEqualTo(Dice Dice) => this.Number == Dice.Number && this.Base == Dice.Base && this.Bonus == Dice.Bonus;

        public override bool Equals(object value) => value is Dice Dice && this.IsEqualTo(Dice);

        public override int GetHashCode() => this.Number.GetHashCode() ^ this.Base.GetHashCode() ^ this.Bonus.GetHashCode();

        /// <summary>
        /// Worked cases: Zero gives "0", Dice(0, 0, -2) gives "-2", Fixed(3) gives "+3", 2d6 with
        /// Bonus 1 gives "2d6+1", and -(2d6-1), which is Dice(2, -6, 1), gives "-2d6+1".
        /// </summary>
        public override string ToString()
        {
            if (this.Number == 0 && this.Base == 0 && this.Bonus == 0)
                return "0";
            else if (this.Number == 0 && this.Base == 0)
                return Bonus >= 0 ? "+" + this.Bonus.ToString() : this.Bonus.ToString();
            else if (this.Base == 1)
                return this.Number + this.Bonus >= 0 ? "+" + (this.Number + this.Bonus).ToString() : (this.Number + this.Bonus).ToString();
            else
            {
                // A negative Base marks a subtracted roll, so the sign is moved in front of Number
                // and the side count is printed as a positive number.
                var isNegative = this.Base < 0;
                var result = (isNegative ? "-" : "") + this.Number.ToString() + "d" + (isNegative ? -this.Base : this.Base).ToString();
                if (this.Bonus > 0)
                    result += "+" + this.Bonus.ToString();
                else if (this.Bonus < 0)
                    result = result + this.Bonus.ToString();
                return result;
            }
        }

        /// <summary>
        /// Worked cases: Dice(0, 0, -3) gives "Dice.Zero - 3", and 2d6+1 gives "2.d6() + 1".
        /// Because unary minus binds looser than member access, "-2.d6() + 1" rebuilds Dice(2, -6,
        /// 1). The generated text needs a DiceExtension method named after each Base.
        /// </summary>
        public string ToCode()
        {
            if (this == Dice.Zero)
                return "Dice.Zero";
            else if (this == Dice.One)
                return "Dice.One";
            else if (this.Number == 0 && this.Base == 0)
                return this.Bonus < 0 ? "Dice.Zero - " + (-this.Bonus).ToString() : "Dice.Fixed(+" + this.Bonus.ToString() + ")";
            else if (this.Base == 1)
                return "Dice.Fixed(" + (this.Number + this.Bonus < 0 ? (this.Number + this.Bonus).ToString() : "+" + (this.Number + this.Bonus).ToString()) + ")";
            else
            {
                var isNegative = this.Base < 0;
                var result = (isNegative ? "-" : "") + this.Number.ToString() + ".d" + (isNegative ? -this.Base : this.Base).ToString() + "()";
                if (this.Bonus > 0)
                    result += " + " + this.Bonus.ToString();
                else if (this.Bonus < 0)
                    result = result + " - " + (-this.Bonus).ToString();
                return result;
            }
        }

        public bool IsZero() => this == Zero;

        /// <summary>
        /// Each die averages (Base + 1) / 2, so 2d6+1 gives 2 * 3.5 + 1 = 8. With Base 1 the result
        /// is Number + Bonus, and with Base -6 each die counts as -3.5.
        /// </summary>
        public float Average()
        {
            return this.IsZero() ? 0.0f : this.Number * ((this.Base + (this.Base < 0 ? -1 : 1)) / 2.0f) + this.Bonus;
        }

        /// <summary>
        /// Passes the lowest possible total and then the highest. 2d6+1 gives (3, 13); Dice(2, -6,
        /// 1) gives (-11, -1); with no dice or no sides, both bounds are Bonus.
        /// </summary>
        public Potential AsPotential()
        {
            if (this.Base == 0 || this.Number == 0)
                return new Potential(this.Bonus, this.Bonus);
            else if (this.Base < 0 && this.Number > 0)
                return new Potential(this.Base * this.Number + this.Bonus, -this.Number + this.Bonus);
            else
                return new Potential(this.Number + this.Bonus, this.Base * this.Number + this.Bonus);
        }
    }
}
