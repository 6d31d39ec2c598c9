namespace Pathos
{
    /// <summary>
    /// The ambience of a map, such as dungeon or forest.
    /// </summary>
    public sealed class Atmosphere : ManifestRecord
    {
        private Atmosphere()
        {
        }
        private Atmosphere(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
