/*
 * Unit tests pin down the game's value types: dice formulas and their text and code forms, random
 * rolls and chance hits, and the measures for range, gold, weight, essence, entropy and modifiers.
 * Each test builds values directly and compares the results, the display text or the code text.
 * The roll and hit tests draw many random samples and check bounds or a band around the expected
 * rate.
 */
using Pathos;
using Xunit;

namespace Pathos.Tests
{
    public class DiceTests
    {
        [Fact]
        public void TextFormsOfFixedPlainAndBonusFormulas()
        {
            Assert.Equal("0", Dice.Zero.ToString());
            Assert.Equal("+3", Dice.Fixed(3).ToString());
            Assert.Equal("+5", new Dice(0, 0, 5).ToString());
            Assert.Equal("-2", new Dice(0, 0, -2).ToString());
            Assert.Equal("2d6", 2.d6().ToString());
            Assert.Equal("2d6+1", (2.d6() + 1).ToString());
            Assert.Equal("1d8-2", (1.d8() - 2).ToString());
            Assert.Equal("Dice.Zero", Dice.Zero.ToCode());
            Assert.Equal("Dice.One", Dice.One.ToCode());
            // ToCode gives the C# expression that rebuilds the formula, while ToString gives the
            // short dice text.
            Assert.Equal("2.d6() + 1", (2.d6() + 1).ToCode());
            Assert.Equal("1.d8() - 2", (1.d8() - 2).ToCode());
        }

        [Fact]
        public void OperatorsScaleAndShift()
        {
            // Multiplying scales both the die count and the fixed bonus: (1d6+2)*3 gives 3d6 and
            // 2*3 = 6.
            Assert.Equal(3.d6() + 6, (1.d6() + 2) * 3);
            Assert.Equal(Dice.Three, Dice.Fixed(3));
            // Equality compares the formula's parts, so one two-sided die is not the same value as
            // two one-sided dice.
            Assert.NotEqual(1.d2(), 2.d(1));
            // The average of 2d6+1 is 2 * 3.5 + 1 = 8.
            Assert.Equal(8.0f, (2.d6() + 1).Average());
        }

        [Fact]
        public void NegatedFormulaKeepsNumberAndFlipsBase()
        {
            // Negation keeps the die count at 2 but flips the sides and the bonus to -6 and -1.
            var Negated = -(2.d6() + 1);
            Assert.Equal(2, Negated.Number);
            Assert.Equal(-6, Negated.Base);
            Assert.Equal("-2d6-1", Negated.ToString());
            Assert.Equal("-2.d6() - 1", Negated.ToCode());
            var Potential = Negated.AsPotential();
            // The bounds flip as well: 2d6+1 spans 3 to 13, so its negation spans -13 to -3.
            Assert.Equal(-13, Potential.Minimum);
            Assert.Equal(-3, Potential.Maximum);
            Assert.Equal(3, (2.d6() + 1).AsPotential().Minimum);
            Assert.Equal(13, (2.d6() + 1).AsPotential().Maximum);
        }
    }

    public class RollTests
    {
        [Fact]
        public void RollsStayWithinTheirPotential()
        {
            // 2000 rolls are expected to reach both ends, 3 and 13, of the span of 2d6+1.
            var Rolls = Enumerable.Range(0, 2000).Select(I => (2.d6() + 1).Roll()).ToArray();
            Assert.Equal(3, Rolls.Min());
            Assert.Equal(13, Rolls.Max());
            Assert.Equal(3, Dice.Fixed(3).Roll());
            Assert.Equal(0, Dice.Zero.Roll());
        }

        [Fact]
        public void HitsKeepTheirBoundaries()
        {
            // Never must miss every time and Always must hit every time.
            Assert.DoesNotContain(true, Enumerable.Range(0, 1000).Select(I => Chance.Never.Hit()));
            Assert.DoesNotContain(false, Enumerable.Range(0, 1000).Select(I => Chance.Always.Hit()));
            var Hits = Enumerable.Range(0, 4000).Count(I => Chance.ThreeIn4.Hit());
            // Three in four over 4000 draws expects 3000 hits, and the test allows 200 either way.
            Assert.InRange(Hits, 2800, 3200);
        }
    }

    public class ChanceTests
    {
        [Fact]
        public void OneInAndOfBoundaries()
        {
            Assert.Equal(Chance.OneIn6, Chance.OneIn(6));
            Assert.Equal("Chance.OneIn6", Chance.OneIn(6).ToCode());
            Assert.Equal("Chance.Of(3, 4)", Chance.ThreeIn4.ToCode());
            // A numerator at or above the denominator, and a zero denominator, both give Always.
            Assert.Equal(Chance.Always, Chance.Of(5, 5));
            Assert.Equal(Chance.Always, Chance.Of(9, 0));
            // A zero numerator is raised to a chance of one.
            Assert.Equal(new Chance(1, 4), Chance.Of(0, 4));
            Assert.Equal(0.0f, Chance.Never.GetPercent());
            // GetPercent returns a fraction, 0.25, not 25.
            Assert.Equal(0.25f, Chance.OneIn4.GetPercent());
        }
    }

    public class MeasureTests
    {
        [Fact]
        public void RangeArithmeticAllowsNegativeSquares()
        {
            var Range = Pathos.Range.FromSquares(2);
            // Subtraction may go below zero: 2 - 3 gives -1 squares.
            Assert.Equal(-1, (Range - 3).GetSquares());
            Assert.Equal(3, (++Range).GetSquares());
            Assert.True(Pathos.Range.FromSquares(1) < Pathos.Range.FromSquares(2));
            Assert.Equal("Range.FromSquares(4)", Pathos.Range.FromSquares(4).ToCode());
        }

        [Fact]
        public void GoldArithmeticTruncates()
        {
            // Division truncates: 7 coins / 2 gives 3.
            Assert.Equal(3, (Gold.FromCoins(7) / 2).GetCoins());
            Assert.Equal(Gold.FromCoins(10), Gold.FromCoins(4) + Gold.FromCoins(6));
            Assert.True(Gold.FromCoins(1) < Gold.FromCoins(2));
            Assert.Throws<DivideByZeroException>(() => Gold.One / 0);
        }

        [Fact]
        public void WeightUnitsPoundsAndClamping()
        {
            // One pound is 100 units, so 100 + 50 = 150.
            Assert.Equal(150, Weight.FromPounds(1).GetUnits() + Weight.FromUnits(50).GetUnits());
            Assert.Equal(1.5f, Weight.FromUnits(150).GetPounds());
            // 150 units read as 1.5 pounds and 0.75 kilograms.
            Assert.Equal(0.75f, Weight.FromUnits(150).GetKilograms());
            Assert.Equal(75, (Weight.FromUnits(150) / 2).GetUnits());
            Assert.True(Weight.FromUnits(long.MaxValue).IsMax());
            Assert.True(Weight.FromUnits(long.MinValue).IsMin());
            // Thirty million pounds is enough to reach the maximum weight.
            Assert.True(Weight.FromPounds(30000000).IsMax());
        }

        [Fact]
        public void EssenceTextShowsClamping()
        {
            // The expected text formats 1.5 in the current culture, so the check holds under any
            // decimal separator.
            Assert.Equal((1.5).ToString() + "ɛ", Essence.FromUnits(150).GetText());
            // Clamped extremes show a ">" or "<" prefix in their text.
            Assert.StartsWith(">", Essence.FromUnits(long.MaxValue).GetText());
            Assert.StartsWith("<", Essence.FromUnits(long.MinValue).GetText());
            Assert.Equal(Essence.FromUnits(30), Essence.FromUnits(10) * 3);
        }

        [Fact]
        public void EntropyClampsAtItsLimit()
        {
            Assert.Equal(Entropy.Limit, Entropy.FromUnits(5000));
            // Negating the clamped value gives -1000, so the limit sits at 1000 units, and 600 +
            // 600 clamps to it as well.
            Assert.Equal(-1000, (-Entropy.FromUnits(5000)).GetUnits());
            Assert.Equal(Entropy.Limit, Entropy.FromUnits(600) + Entropy.FromUnits(600));
        }

        [Fact]
        public void ModifierCodeAndText()
        {
            Assert.Equal("Modifier.Zero", Modifier.Zero.ToCode());
            Assert.Equal("Modifier.Minus5", Modifier.Minus5.ToCode());
            Assert.Equal("Modifier.Plus3", Modifier.Plus2.Increase().ToCode());
            // Ranks of ±6 have no named form, so their code text falls back to FromRank.
            Assert.Equal("Modifier.FromRank(6)", Modifier.Plus6.ToCode());
            Assert.Equal("Modifier.FromRank(-6)", Modifier.Minus6.ToCode());
            Assert.Equal("+0", Modifier.Zero.ToString());
            Assert.Equal("-2", (Modifier.Plus1 - Modifier.Plus3).ToString());
        }
    }
}
