namespace Pathos
{
    /// <summary>
    /// A message that may be read, either true or a lie.
    /// </summary>
    public sealed class Rumour : ManifestRecord
    {
        private Rumour()
        {
        }
        private Rumour(int Index) : base(Index)
        {
        }

        public string Message { get; internal set; }
        public bool Truth { get; internal set; }

        public override string ToString() => Message;
    }
}
