namespace Pathos
{
    public sealed partial class Player
    {
        /// <summary>
        /// The target of the prime actor, the one the player controls now.
        /// </summary>
        public Target Target => Prime.Target;
    }
}
