/*
 * Adds tracks to a manifest, each created with only its name set.
 */
namespace Pathos
{
    public sealed class TrackEditor : ManifestEditor<Track>
    {
        public Track Add(string Name) => New(R => R.Name = Name);
    }
}
