/*
 * Holds a character's starting setup: level, gender, a profile, and lists of starting kits and
 * initial skills. AddStartingKit wraps the given items in a new kit, appends it to the kit list,
 * and returns it.
 */
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
    public sealed class Archetype
    {
        public Archetype()
        {
            this.Profile = new Profile();
            StartingKitList = new Inv.DistinctList<Kit>();
            InitialSkillList = new Inv.DistinctList<Skill>();
        }

        public int Level { get; internal set; }
        public Gender Gender { get; internal set; }
        public Profile Profile { get; private set; }
        public Inv.DistinctList<Kit> StartingKitList { get; private set; }
        public Inv.DistinctList<Skill> InitialSkillList { get; private set; }

        /// <summary>
        /// The kit is returned so the caller can set more on it after adding it.
        /// </summary>
        internal Kit AddStartingKit(Chance IssueChance, params Item[] ItemArray)
        {
            // Both dice arguments are Dice.One and the enchantment array is empty, so only
            // IssueChance and the items differ between kits.
            var Kit = new Kit(Dice.One, IssueChance, Dice.One, null, ItemArray, new Enchantment[] { });
            StartingKitList.Add(Kit);
            return Kit;
        }
    }
}
