// Stands in for Inv.Translation.Concept of the Inv framework: a catalogue of translated texts looked up by key.
namespace Inv.Translation
{
    // The game's texts are written in its source language and no catalogue holds entries,
    // so a lookup gives back the key (or the fallback) unchanged.
    public sealed class Concept
    {
        public string Get(string Key) => Key;
        public string Get(string Key, string Fallback) => Fallback;
    }
}
