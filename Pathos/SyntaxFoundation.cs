namespace Pathos
{
    /// <summary>
    /// Reads the quest text that SyntaxWriter writes.
    /// </summary>
    internal static class SyntaxFoundation
    {
        internal static void LoadQuest(Manifest Manifest, Quest Quest, System.IO.Stream Stream)
        {
            new SyntaxReader(new Inv.Syntax.Reader(new System.IO.StreamReader(Stream)), Manifest).ReadQuest(Quest);
        }
    }
}
