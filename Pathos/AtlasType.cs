namespace Pathos
{
    /// <summary>
    /// A tileset the board can be drawn with, chosen by name in Settings.TileAtlas.
    /// </summary>
    internal sealed class AtlasType
    {
        public AtlasType(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
