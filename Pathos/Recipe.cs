/*
 * A manifest record for a crafting recipe that carries only a name, which is also what ToString
 * returns.
 */
namespace Pathos
{
    /// <summary>
    /// A crafting recipe.
    /// </summary>
    public sealed class Recipe : ManifestRecord
    {
        private Recipe()
        {
        }
        private Recipe(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
