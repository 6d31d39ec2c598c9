/*
 * A music record in a manifest that carries only a name, which ToString returns.
 */
namespace Pathos
{
    /// <summary>
    /// A piece of music.
    /// </summary>
    public sealed class Track : ManifestRecord
    {
        private Track()
        {
        }
        private Track(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
