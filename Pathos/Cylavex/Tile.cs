namespace Cylavex
{
    // Unused comes first: a new map and the generator's Unused field both start as the default.
    internal enum Tile
    {
        Unused,
        Floor,
        Corridor,
        Wall,
        Water,
        Bridge,
        Dirt,
        CaveWall,
        Lava
    }
}
