/*
 * Fills the manifest's ordered ladders and its single-instance rule settings, then assigns glyphs
 * to the built-in icons and quick buttons. It reads attributes, properties, sonics, anatomies,
 * skills, elements, kinds and eggs, so all of those must be registered before it runs. In each
 * ladder the order of the Add calls is the order the engine uses.
 */
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// The rule sets and the ladders the engine reads without naming an entry: encumbrance,
    /// appetite, standing and warning steps, levelling, the actions' properties and requirements,
    /// prayers, companions, and the glyphs of the icons and quick buttons.
    /// </summary>
    internal sealed class CodexRules
    {
        internal CodexRules(Codex Codex)
        {
            var Manifest = Codex.Manifest;
            var A = Codex.Attributes;
            var P = Codex.Properties;
            var Sonics = Codex.Sonics;

            // Ordered lightest first; the engine picks by twice the carried share of capacity.
            foreach (var Name in new[] { "unencumbered", "burdened", "stressed", "strained", "overloaded" })
                Manifest.Encumbrances.Editor.Add(Name, "The character is " + Name + ".", Codex.GetGlyph(Name));

            // Ordered highest threshold first; the first one reached is the appetite.
            Manifest.Appetites.Editor.Add("satiated", Codex.GetGlyph("satiated"), Inv.Colour.Green, 1000);
            // With thresholds of 1000, 150, 50, 0 and int.MinValue, a value of 120 falls below
            // 1000 and 150, reaches 50 first, and is therefore "hungry".
            Manifest.Appetites.Editor.Add("not hungry", Codex.GetGlyph("not_hungry"), Inv.Colour.White, 150);
            Manifest.Appetites.Editor.Add("hungry", Codex.GetGlyph("hungry"), Inv.Colour.Yellow, 50);
            Manifest.Appetites.Editor.Add("weak", Codex.GetGlyph("weak"), Inv.Colour.Orange, 0).Interrupt = true;
            // Only weak and fainting interrupt. Fainting's int.MinValue threshold catches every
            // value below zero, so some appetite always matches.
            Manifest.Appetites.Editor.Add("fainting", Codex.GetGlyph("fainting"), Inv.Colour.Red, int.MinValue).Interrupt = true;

            var Blessed = Manifest.Standings.Editor.Add("blessed", Codex.GetGlyph("blessed"), 100);
            var Neutral = Manifest.Standings.Editor.Add("neutral", Codex.GetGlyph("neutral"), 0);
            // The standings have thresholds of 100, 0 and int.MinValue; the last means no value
            // falls below every step. All three are reused below to register one prayer each.
            var Shunned = Manifest.Standings.Editor.Add("shunned", Codex.GetGlyph("shunned"), int.MinValue);

            // The four warning steps run from green to red and take no threshold here.
            Manifest.Warnings.Editor.Add("harmless", Inv.Colour.Green, Codex.GetGlyph("warning_harmless"));
            Manifest.Warnings.Editor.Add("wary", Inv.Colour.Yellow, Codex.GetGlyph("warning_wary"));
            Manifest.Warnings.Editor.Add("dangerous", Inv.Colour.Orange, Codex.GetGlyph("warning_dangerous"));
            Manifest.Warnings.Editor.Add("deadly", Inv.Colour.Red, Codex.GetGlyph("warning_deadly"));

            // Twenty levels, the experience for each doubling from twenty.
            Manifest.Levelling.Set(Sonics.gain_level, Sonics.lose_level, Enumerable.Range(0, 20).Select(Level => 20 << Level).ToArray());

            // The pray motion is registered here with its present and past forms and used only by
            // the praying rule.
            var Pray = Manifest.Motions.Editor.Add("pray", "prayed");
            Manifest.Praying.Set(Pray, Sonics.gain_karma, Sonics.lose_karma, 50, new[] { Codex.Anatomies.mind });
            foreach (var Standing in new[] { Blessed, Neutral, Shunned })
                Manifest.Praying.AddPrayer(Standing, Editor => { });

            // Blinking, jumping, telekinesis and tunnelling each bind to their property from
            // CodexProperties. Kicking and sliding take no property.
            Manifest.Blinking.Set(P.blinking, new Requirement(A.intelligence, 10), Sonics.blink, 20);
            Manifest.Jumping.Set(P.jumping, new Requirement(A.dexterity, 10), Sonics.jump, 10);
            Manifest.Kicking.Set(new Requirement(A.strength, 3), Codex.Elements.physical, Sonics.kick, 5);
            // Sliding uses the limbs anatomy and slide sound, the same ones as the ice ground's
            // Slippery.
            Manifest.Sliding.Set(Codex.Anatomies.limbs, new Requirement(A.dexterity, 10), Sonics.slide, 5);
            Manifest.Telekinesis.Set(P.telekinesis, new Requirement(A.wisdom, 10), 20);
            // The dig strike is registered inline with the hit sound and used only by tunnelling.
            Manifest.Tunnelling.Set(P.tunnelling, Manifest.Strikes.Editor.Add("dig", Sonics.hit, Codex.GetGlyph("dig")), Codex.Elements.physical);
            Manifest.Casting.Set(A.intelligence, new[] { Codex.Anatomies.hands, Codex.Anatomies.voice });
            Manifest.Searching.Set(A.wisdom, Codex.Skills.searching);
            Manifest.Trading.Set(A.charisma, Codex.Skills.bartering);

            // Only eggs whose layer's kind is livestock count as companion eggs. If none match, an
            // empty array is set.
            Manifest.Companions.SetEggs(Manifest.Eggs.List.Where(E => E.Layer.Kind == Codex.Kinds.livestock).ToArray());

            foreach (var Icon in Manifest.Glyphs.Icons.List)
                Manifest.Glyphs.Icons.Edit(Icon).SetGlyph(Codex.GetGlyph("icon_" + Icon.Name.Replace(' ', '_')));
            foreach (var Quick in Manifest.Glyphs.Quicks.List)
                Manifest.Glyphs.Quicks.Edit(Quick).SetGlyph(Codex.GetGlyph("quick_" + Quick.Name.Replace(' ', '_')));
        }
    }
}
