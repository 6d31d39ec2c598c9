// Stands in for Inv.Support.RandomHelper of the Inv framework: draws from a given System.Random.
namespace Inv.Support
{
    // The random picks from sequences (GetRandom, GetRandomOrNull, EnumerateRandom ...) are Pathos.RandomSupport's,
    // so that every draw of the game comes from the dice source.
    public static class RandomHelper
    {
        public static bool NextBoolean(Random Random) => Random.Next(2) == 1;
    }
}
