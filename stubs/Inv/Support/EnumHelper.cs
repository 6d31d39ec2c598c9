// Stands in for Inv.Support.EnumHelper of the Inv framework: enumerating enum members and naming them.
namespace Inv.Support
{
    public static class EnumHelper
    {
        // Each distinct value once (aliased names share one value).
        public static IEnumerable<T> GetEnumerable<T>() where T : struct, Enum => Enum.GetValues<T>().Distinct();
        public static Exception UnexpectedValueException<T>(T Value) where T : struct, Enum => new InvalidOperationException("Unexpected " + typeof(T).Name + " value: " + Value + ".");
        // The name of the value (for an aliased value, the name Enum.ToString gives).
        public static string Name<T>(this T Value) where T : struct, Enum => Value.ToString();
    }
}
