/*
 * Extension methods on int that build a Dice with no bonus, so 3.d6() means three six-sided dice.
 * Every sized helper forwards to d, which is the only method here that calls the Dice constructor.
 */
namespace Pathos
{
    using Inv;
    
    public static class DiceExtension
    {
        /// <summary>
        /// Bonus is always 0; add a bonus afterwards with the Dice + operator, as in 2.d(6) + 1,
        /// which prints "2d6+1". A negative Number or Base trips the constructor asserts when they
        /// are enabled. 1.d(1) equals Dice.One and 0.d(0) equals Dice.Zero, so ToString prints them
        /// as "+1" and "0" rather than in dice notation.
        /// </summary>
        public static Dice d(this int Number, int Base)
        {
            return new Dice(Number, Base, 0);
        }

        /// <summary>
        /// The sized helpers cover every side count from 2 to 20 and then selected larger counts up
        /// to 1000; any other count, such as 21 or 35, has to go through d directly. Dice.ToCode
        /// writes Base values as calls such as 2.d6(), so it relies on these method names.
        /// </summary>
        public static Dice d2(this int Number)
        {
            return Number.d(2);
        }

        public static Dice d3(this int Number)
        {
            return Number.d(3);
        }

        public static Dice d4(this int Number)
        {
            return Number.d(4);
        }

        public static Dice d5(this int Number)
        {
            return Number.d(5);
        }

        public static Dice d6(this int Number)
        {
            return Number.d(6);
        }

        public static Dice d7(this int Number)
        {
            return Number.d(7);
        }

        public static Dice d8(this int Number)
        {
            return Number.d(8);
        }

        public static Dice d9(this int Number)
        {
            return Number.d(9);
        }

        public static Dice d10(this int Number)
        {
            return Number.d(10);
        }

        public static Dice d11(this int Number)
        {
            return Number.d(11);
        }

        public static Dice d12(this int Number)
        {
            return Number.d(12);
        }

        public static Dice d13(this int Number)
        {
            return Number.d(13);
        }

        public static Dice d14(this int Number)
        {
            return Number.d(14);
        }

        public static Dice d15(this int Number)
        {
            return Number.d(15);
        }

        public static Dice d16(this int Number)
        {
            return Number.d(16);
        }

        public static Dice d17(this int Number)
        {
            return Number.d(17);
        }

        public static Dice d18(this int Number)
        {
            return Number.d(18);
        }

        public static Dice d19(this int Number)
        {
            return Number.d(19);
        }

        /// <summary>
        /// A twenty-sided die; 1.d20() averages 10.5 in Dice.Average and spans 1 to 20 in
        /// AsPotential.
        /// </summary>
        public static Dice d20(this int Number)
        {
            return Number.d(20);
        }

        public static Dice d25(this int Number)
        {
            return Number.d(25);
        }

        public static Dice d30(this int Number)
        {
            return Number.d(30);
        }

        public static Dice d40(this int Number)
        {
            return Number.d(40);
        }

        public static Dice d45(this int Number)
        {
            return Number.d(45);
        }

        public static Dice d50(this int Number)
        {
            return Number.d(50);
        }

        public static Dice d51(this int Number)
        {
            return Number.d(51);
        }

        public static Dice d60(this int Number)
        {
            return Number.d(60);
        }

        public static Dice d70(this int Number)
        {
            return Number.d(70);
        }

        public static Dice d80(this int Number)
        {
            return Number.d(80);
        }

        public static Dice d90(this int Number)
        {
            return Number.d(90);
        }

        /// <summary>
        /// Percentile die; 1.d100() averages 50.5 and spans 1 to 100.
        /// </summary>
        public static Dice d100(this int Number)
        {
            return Number.d(100);
        }

        public static Dice d120(this int Number)
        {
            return Number.d(120);
        }

        public static Dice d140(this int Number)
        {
            return Number.d(140);
        }

        public static Dice d200(this int Number)
        {
            return Number.d(200);
        }

        public static Dice d250(this int Number)
        {
            return Number.d(250);
        }

        public static Dice d300(this int Number)
        {
            return Number.d(300);
        }

        public static Dice d400(this int Number)
        {
            return Number.d(400);
        }

        public static Dice d500(this int Number)
        {
            return Number.d(500);
        }

        public static Dice d600(this int Number)
        {
            return Number.d(600);
        }

        public static Dice d700(this int Number)
        {
            return Number.d(700);
        }

        /// <summary>
        /// The largest side count with a named helper; 2.d1000() spans 2 to 2000.
        /// </summary>
        public static Dice d1000(this int Number)
        {
            return Number.d(1000);
        }
    }
}
