namespace Pathos
{
    /// <summary>
    /// A named sound; the player's device plays it by name.
    /// </summary>
    public sealed class Sonic : ManifestRecord
    {
        private Sonic()
        {
        }
        private Sonic(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
