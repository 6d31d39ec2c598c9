/*
 * Sealed Effect subclass that pairs a Chance with an Apply created by its constructor.
 */
namespace Pathos
{
    public sealed class PossibleEffect : Effect
    {
        public PossibleEffect()
        {
            this.Apply = new Apply();
        }

        public Chance Chance { get; internal set; }
        public Apply Apply { get; private set; }
    }
}
