namespace Pathos
{
    internal static partial class Translation
    {
        // The race's base name, without a gendered override.
        public static string GetName(this Race Race)
        {
            return Map.RaceName.Get(Race.Name);
        }
    }
}
