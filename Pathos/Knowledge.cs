/*
 * Records which items a character has discovered, which entities it has encountered and which
 * spells it has mastered, each kept in the order it was learned. Discover and Encounter report
 * whether something was new. LearnSpell adds a mastery or raises an existing one. Assign replaces
 * all three lists with copies of another character's.
 */
namespace Pathos
{
    /// <summary>
    /// What a character has learned, each list in the order it was learned.
    /// </summary>
    public sealed class Knowledge
    {
        internal Knowledge()
        {
            this.ItemList = new List<Item>();
            this.EntityList = new List<Entity>();
            this.MasteryList = new Inv.DistinctList<Mastery>();
        }

        public IEnumerable<Item> GetDiscoveredItems() => ItemList;
        public IEnumerable<Entity> GetEncounteredEntities() => EntityList;
        /// <summary>
        /// Spells come out in the order they were first learned, one for each mastery.
        /// </summary>
        public IEnumerable<Spell> GetLearnedSpells() => MasteryList.Select(M => M.Spell);
        public Inv.DistinctList<Mastery> GetMasteries() => MasteryList;
        public bool HasMasteries() => MasteryList.Count > 0;
        public bool IsDiscoveredItem(Item Item) => ItemList.Contains(Item);
        public bool IsEncounteredEntity(Entity Entity) => EntityList.Contains(Entity);

        /// <summary>
        /// True only the first time.
        /// </summary>
        internal bool DiscoverItem(Item Item)
        {
            // A null or already-known item changes nothing and returns false, so callers can react
            // only to the first discovery.
            if (Item == null || ItemList.Contains(Item))
                return false;

            ItemList.Add(Item);
            return true;
        }
        internal bool EncounterEntity(Entity Entity)
        {
            // A null or already-known entity changes nothing and returns false.
            if (Entity == null || EntityList.Contains(Entity))
                return false;

            EntityList.Add(Entity);
            return true;
        }
        /// <summary>
        /// A spell already known keeps the higher of the two levels.
        /// </summary>
        internal Mastery LearnSpell(Spell Spell, int Level)
        {
            // Finds the existing mastery, if any, so a spell never gets two entries.
            var Result = MasteryList.Find(M => M.Spell == Spell);

            if (Result == null)
            {
                Result = new Mastery(Spell, Level);
                MasteryList.Add(Result);
            }
            else if (Level > Result.Level)
            {
                // Only a higher level is kept: known at 3, learning at 2 leaves 3, while learning
                // at 5 raises it to 5. The same Mastery object is returned either way.
                Result.Level = Level;
            }

            return Result;
        }
        internal void Assign(Knowledge Knowledge)
        {
            // Clearing first makes this a replacement, not a merge, so entries already held are
            // not duplicated.
            Dump();

            ItemList.AddRange(Knowledge.ItemList);
            EntityList.AddRange(Knowledge.EntityList);
            // Masteries are copied into new objects, so raising a level here later leaves the
            // source's mastery unchanged.
            foreach (var Mastery in Knowledge.MasteryList)
                MasteryList.Add(new Mastery(Mastery.Spell, Mastery.Level));
        }
        internal void Dump()
        {
            ItemList.Clear();
            EntityList.Clear();
            MasteryList.Clear();
        }

        private readonly List<Item> ItemList;
        private readonly List<Entity> EntityList;
        private readonly Inv.DistinctList<Mastery> MasteryList;
    }
}
