namespace Pathos
{
    /// <summary>
    /// The engine's part in conversations between characters.
    /// </summary>
    internal sealed class Chat
    {
        internal Chat(Engine Engine)
        {
            this.Engine = Engine;
        }

        internal Engine Engine { get; }
    }
}
