/*
 * Names three ways of moving between places, with extension methods that give the present and past
 * words for each.
 */
namespace Pathos
{
    public enum Traversal
    {
        Travel,
        Ascend,
        Descend
    }

    public static class TraversalSupport
    {
        public static string PresentName(this Traversal Traversal) => Traversal.ToString().ToLowerInvariant();
        /// <summary>
        /// Travel has its own past form, and the others just add "ed": Descend gives "descended".
        /// </summary>
        public static string PastName(this Traversal Traversal) => Traversal == Traversal.Travel ? "travelled" : Traversal.ToString().ToLowerInvariant() + "ed";
    }
}
