/*
 * Tallies are Counter objects kept in one list, which GetCounters exposes and ActionTotal sums.
 * The constructor makes a fixed set, and GetMotionCounter adds more on demand. Kills are counted
 * per entity in a dictionary. Starting records baselines such as worth and discovery counts, and
 * the fame measures subtract them, so Starting belongs before play begins. End, and the KilledBy,
 * Killed and Starved calls that wrap it, set how the game finished.
 */
namespace Pathos
{
    /// <summary>
    /// The record of how an actor has played: tallies of actions, kills, how the game ended, and a
    /// snapshot taken at the start so that fame counts only what was gained since.
    /// </summary>
    public sealed class Conduct
    {
        internal Conduct(Actor Actor)
        {
            this.Actor = Actor;
            this.CounterList = new List<Counter>();
            this.KillDictionary = new Dictionary<Entity, int>();

            // Every counter is appended to CounterList as it is made, so it appears in GetCounters
            // and ActionTotal, in this order.
            Counter NewCounter(string Name)
            {
                var Result = new Counter(Name);
                CounterList.Add(Result);
                return Result;
            }

            this.Animations = NewCounter(nameof(Animations));
            this.Blinks = NewCounter(nameof(Blinks));
            this.Boons = NewCounter(nameof(Boons));
            this.Casts = NewCounter(nameof(Casts));
            this.Crafts = NewCounter(nameof(Crafts));
            this.Hides = NewCounter(nameof(Hides));
            this.Kicks = NewCounter(nameof(Kicks));
            this.Mimics = NewCounter(nameof(Mimics));
            this.Mounts = NewCounter(nameof(Mounts));
            this.Moves = NewCounter(nameof(Moves));
            this.Polymorphs = NewCounter(nameof(Polymorphs));
            this.Replications = NewCounter(nameof(Replications));
            this.Scraps = NewCounter(nameof(Scraps));
            this.Searches = NewCounter(nameof(Searches));
            this.Services = NewCounter(nameof(Services));
            this.Slides = NewCounter(nameof(Slides));
            this.Struggles = NewCounter(nameof(Struggles));
            this.Telekineses = NewCounter(nameof(Telekineses));
            this.Teleports = NewCounter(nameof(Teleports));
            this.Throws = NewCounter(nameof(Throws));
            this.Traps = NewCounter(nameof(Traps));
            this.Traversals = NewCounter(nameof(Traversals));
            this.Tunnels = NewCounter(nameof(Tunnels));
            this.Untraps = NewCounter(nameof(Untraps));
            this.Violations = NewCounter(nameof(Violations));
        }

        public Actor Actor { get; }
        public Counter Animations { get; }
        public Counter Blinks { get; }
        public Counter Boons { get; }
        public Counter Casts { get; }
        public Counter Crafts { get; }
        public Counter Hides { get; }
        public Counter Kicks { get; }
        public Counter Mimics { get; }
        public Counter Mounts { get; }
        public Counter Moves { get; }
        public Counter Polymorphs { get; }
        public Counter Replications { get; }
        public Counter Scraps { get; }
        public Counter Searches { get; }
        public Counter Services { get; }
        public Counter Slides { get; }
        public Counter Struggles { get; }
        public Counter Telekineses { get; }
        public Counter Teleports { get; }
        public Counter Throws { get; }
        public Counter Traps { get; }
        public Counter Traversals { get; }
        public Counter Tunnels { get; }
        public Counter Untraps { get; }
        public Counter Violations { get; }

        /// <summary>
        /// Null until End is called.
        /// </summary>
        public EndType? EndType { get; internal set; }
        public string EndCause { get; internal set; }
        public int Rerolls { get; internal set; }
        public int Resurrections { get; internal set; }
        public int FamePenalty { get; internal set; }
        public int EarnedExperience { get; internal set; }
        public int StartingWorth { get; internal set; }
        public int StartingItemDiscoveries { get; internal set; }
        public int StartingEntityEncounters { get; internal set; }
        public int StartingSpells { get; internal set; }
        public int StartingLife { get; internal set; }
        public int StartingMana { get; internal set; }
        public int StartingAttributes { get; internal set; }
        public int StartingAcquisitions { get; internal set; }
        public int StartingSkills { get; internal set; }

        public IEnumerable<Counter> GetCounters() => CounterList;
        /// <summary>
        /// The tally for using a motion, made on first use.
        /// </summary>
        public Counter GetMotionCounter(Motion Motion)
        {
            // Matches on name, so two motions with the same PresentName share one counter, and a
            // motion whose PresentName equals a fixed counter's name reuses that counter.
            var Result = CounterList.Find(C => C.Name == Motion.PresentName);

            if (Result == null)
            {
                Result = new Counter(Motion.PresentName);
                // New counters join CounterList, so they are reported and summed with the rest.
                CounterList.Add(Result);
            }

            return Result;
        }
        /// <summary>
        /// Sums every counter, motion counters included; for example, Moves at 10, Kicks at 2 and
        /// one motion counter at 3 give 15.
        /// </summary>
        public int ActionTotal() => CounterList.Sum(C => C.Value);
        public IEnumerable<(Entity Entity, int Count)> GetKills() => KillDictionary.Select(K => (K.Key, K.Value));
        public int KillCount() => KillDictionary.Values.Sum();

        /// <summary>
        /// Maps with no level count as depth 0, and DefaultIfEmpty keeps Max from throwing when
        /// there are no memories, giving 0.
        /// </summary>
        public int ExploredDepth() => Actor.Player.GetMemories().Select(M => M.Map.Level?.Index ?? 0).DefaultIfEmpty(0).Max();
        public int ExploredMaps() => Actor.Player.GetMemories().Count();
        public int ExploredLocations() => Actor.Player.GetMemories().Sum(M => M.GetLocations().Count());
        /// <summary>
        /// Each of these subtracts its Starting baseline; before Starting runs the baselines are 0,
        /// so they report full counts.
        /// </summary>
        public int DiscoveredItems() => Actor.Character.Knowledge.GetDiscoveredItems().Count() - StartingItemDiscoveries;
        public int EncounteredEntities() => Actor.Character.Knowledge.GetEncounteredEntities().Count() - StartingEntityEncounters;
        public int LearnedSpells() => Actor.Character.Knowledge.GetLearnedSpells().Count() - StartingSpells;
        public int PractisedSkills() => Actor.Character.Competencies.Count - StartingSkills;
        /// <summary>
        /// The coin value of what the actor owns beyond what it started with.
        /// </summary>
        public int AssetWorth() => Math.Max(0, CurrentWorth() - StartingWorth);

        internal void Reroll() => Rerolls++;
        internal void Revive() => Resurrections++;
        internal void Earn(int Experience) => EarnedExperience += Experience;
        /// <summary>
        /// GetValueOrDefault yields 0 for an entity not yet killed, so the first kill stores 1.
        /// </summary>
        internal void Kill(Entity Entity) => KillDictionary[Entity] = KillDictionary.GetValueOrDefault(Entity) + 1;
        /// <summary>
        /// Attacker is read only when Cause is null, and then it must be non-null; the cause falls
        /// back to its Name, then to its entity's Name.
        /// </summary>
        internal void KilledBy(Character Attacker, string Cause) => End(Pathos.EndType.Killed, Cause ?? Attacker.Name ?? Attacker.Entity?.Name);
        internal void Killed(string Cause) => End(Pathos.EndType.Killed, Cause);
        internal void Starved() => End(Pathos.EndType.Starved, null);
        /// <summary>
        /// Overwrites any earlier end, so the last call decides both the type and the cause.
        /// </summary>
        internal void End(EndType EndType, string EndCause)
        {
            this.EndType = EndType;
            this.EndCause = EndCause;
        }
        /// <summary>
        /// Takes the snapshot that fame is measured from.
        /// </summary>
        internal void Starting()
        {
            // Calling this again resets every baseline to the current values.
            var Character = Actor.Character;

            StartingWorth = CurrentWorth();
            StartingItemDiscoveries = Character.Knowledge.GetDiscoveredItems().Count();
            StartingEntityEncounters = Character.Knowledge.GetEncounteredEntities().Count();
            StartingSpells = Character.Knowledge.GetLearnedSpells().Count();
            StartingLife = Character.Life.Total;
            StartingMana = Character.Mana.Total;
            // Sums the ability scores of the form the character has at this moment.
            StartingAttributes = Character.CurrentForm.Abilities.Sum(A => A.Score);
            StartingAcquisitions = Character.AcquiredTalentSet.Count();
            StartingSkills = Character.Competencies.Count;
        }

        /// <summary>
        /// Trim drops the trailing space when EndCause is null, and a conduct that has not ended
        /// gives an empty string.
        /// </summary>
        public override string ToString() => $"{EndType} {EndCause}".Trim();

        /// <summary>
        /// Adds price in coins times quantity for each owned asset: three assets at 2 coins and one
        /// at 10 give 16.
        /// </summary>
        private int CurrentWorth() => Actor.Character.Inventory.GetOwnedAssets().Sum(A => A.Item.Price.GetCoins() * A.Quantity);

        private readonly List<Counter> CounterList;
        private readonly Dictionary<Entity, int> KillDictionary;
    }
}
