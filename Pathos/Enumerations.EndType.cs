namespace Pathos
{
    public enum EndType
    {
        /// <summary>
        /// Quit and Escaped are user actions, while Killed and Starved end the avatar.
        /// </summary>
        Quit, // user quits the program
        Escaped, // user finishes the game
        Killed, // kill the avatar
        Starved, // starve the avatar
    }
}
