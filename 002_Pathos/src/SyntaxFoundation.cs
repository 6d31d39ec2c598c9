namespace Pathos
{
    /// <summary>
    /// Reads the quest text that SyntaxWriter writes.
    /// </summary>
    internal static class SyntaxFoundation
    {
        internal static void LoadQuest(Manifest Manifest, Quest Quest, System.IO.Stream Stream)
        {
            // Reading side: issue 11
            throw new NotImplementedException();
        }
    }
}
