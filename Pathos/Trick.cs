namespace Pathos
{
    /// <summary>
    /// A named bundle of effects that triggers and scripts can fire.
    /// </summary>
    public sealed class Trick : ManifestRecord
    {
        private Trick()
        {
        }
        private Trick(int Index) : base(Index)
        {
            Apply = new Apply();
        }

        public string Name { get; internal set; }
        public Apply Apply { get; }

        public override string ToString() => Name;
    }
}
