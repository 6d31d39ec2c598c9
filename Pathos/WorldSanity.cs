/*
 * Runs consistency checks over a world and records each problem as a text message in a Sanity.
 * Check keeps going after a failure, so one run collects every problem it finds, and
 * GetMessageList returns them afterwards.
 */
namespace Pathos
{
    /// <summary>
    /// Checks that a world holds together: unique names, and squares, passages and levels that
    /// point only at maps of this world.
    /// </summary>
    public sealed class WorldSanity
    {
        public WorldSanity()
        {
            this.Base = new Sanity();
        }

        public void Check(World World)
        {
            // Sites and maps without a name are left out, so any number of them may be unnamed
            // without a message.
            Base.UniqueCheck("Site names", World.Sites.Where(S => S.Name != null), S => S.Name);
            Base.UniqueCheck("Map names", World.Maps.Where(M => M.Name != null), M => M.Name);

            // A world with no start square skips this check.
            if (World.Start != null && !World.HasMap(World.Start.Map))
                Base.Record($"Start square {World.Start.GetAddress()} is not on a map of this world.");

            foreach (var Site in World.Sites)
            {
                foreach (var Level in Site.Levels.Where(L => !World.HasMap(L.Map)))
                    Base.Record($"Site {Site.Name} {Level} is on a map that is not in this world.");
            }

            foreach (var Map in World.Maps)
            {
                foreach (var Square in Map.GetSquares())
                {
                    // Empty squares are skipped. A character counts as elsewhere when its own
                    // Square is not this square.
                    if (Square.Character != null && Square.Character.Square != Square)
                        Base.Record($"Square {Square.GetAddress()} holds character {Square.Character} that is elsewhere.");

                    // Squares with no passage, or with a passage that has no destination, pass
                    // unchecked.
                    var Destination = Square.Passage?.Destination;
                    if (Destination != null && !World.HasMap(Destination.Map))
                        Base.Record($"Passage at {Square.GetAddress()} leads off this world to {Destination.GetAddress()}.");
                }
            }
        }
        /// <summary>
        /// Returns the messages gathered by Sanity; call it after Check.
        /// </summary>
        public List<string> GetMessageList() => Base.GetMessageList();

        private readonly Sanity Base;
    }
}
