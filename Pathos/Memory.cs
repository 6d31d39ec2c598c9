namespace Pathos
{
    /// <summary>
    /// What a player remembers of one map: a location for each square seen, in the order seen.
    /// </summary>
    public sealed class Memory
    {
        internal Memory(Map Map)
        {
            this.Map = Map;
            this.LocationDictionary = new Dictionary<Square, Location>();
            this.LocationList = new List<Location>();
        }

        public Map Map { get; }

        public IEnumerable<Location> GetLocations() => LocationList;
        public bool HasLocation(Square Square) => LocationDictionary.ContainsKey(Square);
        /// <summary>
        /// Gets the square's location, adding an empty one the first time.
        /// </summary>
        public Location ForceLocation(Square Square)
        {
            if (!LocationDictionary.TryGetValue(Square, out var Result))
            {
                Result = new Location(Square);
                LocationDictionary.Add(Square, Result);
                LocationList.Add(Result);
            }

            return Result;
        }
        public void RemoveLocation(Location Location)
        {
            if (LocationDictionary.Remove(Location.Square))
                LocationList.Remove(Location);
        }

        public override string ToString() => $"{Map} ({LocationList.Count})";

        private readonly Dictionary<Square, Location> LocationDictionary;
        private readonly List<Location> LocationList;
    }
}
