namespace Pathos
{
    public static class LexiconSupport
    {
        /// <summary>
        /// Runs of white space become one space, and none is left at either end, so text built
        /// from optional parts reads cleanly.
        /// </summary>
        public static string MinimiseSpaces(string Text) => Text == null ? null : string.Join(" ", Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }
}
