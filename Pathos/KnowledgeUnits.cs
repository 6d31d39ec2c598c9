/*
 * Defines the ordered set of statistics shown in observation records, each pairing an icon and
 * translated name with a function that turns an actor into display text. The constructor registers
 * every unit once, and callers read them through List and get each value by passing an actor to
 * FormatKnowledgeUnit. Values are computed on each call, so they reflect the actor's state at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class KnowledgeUnits
    {
        internal KnowledgeUnits(Shell Shell)
        {
            var Icons = Shell.Manifest.Glyphs.Icons;

            this.KnowledgeUnitList = new Inv.DistinctList<KnowledgeUnit>();

            // The order of these units is the order they are shown in observation records.

            AddKnowledgeUnit(Icons.Fame, Literal.fame, Actor => Shell.Engine.CalculateFame(Actor).ToString("N0"));
            // "N0" formats whole numbers with group separators and no decimals, so 12345 kills
            // becomes "12,345" under an English culture.
            AddKnowledgeUnit(Icons.Tally, Literal.kills, Actor => Actor.Conduct.KillCount().ToString("N0"));
            AddKnowledgeUnit(Icons.Extinction, Literal.extinctions, Actor => Actor.Player.Adventure.World.GetExtinctionCount().ToString("N0"));
            // Progress units show a found count over a total, for example "37 / 120" for
            // encounters.
            AddKnowledgeUnit(Icons.Entity, Literal.encounters, Actor => Actor.Character.Knowledge.GetEncounteredEntities().Count().ToString("N0") + " / " + Shell.Engine.EncounterCount.ToString());
            AddKnowledgeUnit(Icons.Spell, Literal.SPELLS, Actor => Actor.Character.Knowledge.GetLearnedSpells().Count().ToString("N0") + " / " + Actor.Player.Adventure.Manifest.Spells.List.Count.ToString());
            AddKnowledgeUnit(Icons.Artifact, Literal.ARTIFACTS, Actor => Actor.Character.GetPossessedUniques().Count().ToString("N0") + " / " + Actor.Player.Adventure.World.GetUniqueItems().Count().ToString());
            AddKnowledgeUnit(Icons.Reroll, Literal.re_rolls, Actor => Actor.Conduct.Rerolls.ToString("N0"));
            AddKnowledgeUnit(Icons.Resurrection, Literal.resurrections, Actor => Actor.Conduct.Resurrections.ToString("N0"));
            AddKnowledgeUnit(Icons.Depth, Literal.depth, Actor => Actor.Conduct.ExploredDepth().ToString("N0"));
            AddKnowledgeUnit(Icons.Actions, Literal.actions, Actor => Actor.Conduct.ActionTotal().ToString("N0"));
            AddKnowledgeUnit(Icons.Assets, Literal.assets, Actor => "$" + Actor.Conduct.AssetWorth().ToString("N0"));
            // Duration is shown in hours to one decimal place: a run of 90 minutes gives
            // TotalHours 1.5, formatted as "1.5" and passed into the hours format.
            AddKnowledgeUnit(Icons.Duration, Literal.duration, Actor => Format.Duration_hours.Get(Actor.Player.Adventure.RunningDuration().TotalHours.ToString("N1")));
        }

        public IReadOnlyList<KnowledgeUnit> List => this.KnowledgeUnitList;

        /// <summary>
        /// The unit's function is invoked afresh on every call; nothing is cached.
        /// </summary>
        internal string FormatKnowledgeUnit(KnowledgeUnit Unit, Actor Actor) => Unit.Function(Actor);

        private void AddKnowledgeUnit(Icon Icon, TranslationLiteral Name, Func<Actor, string> Function)
        {
            KnowledgeUnitList.Add(new KnowledgeUnit(Icon, Name, Function));
        }

        private readonly Inv.DistinctList<KnowledgeUnit> KnowledgeUnitList;
    }
}
