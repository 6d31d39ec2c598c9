/*
 * Registers every sound effect under its titled name. Eight are also published on the register
 * under the engine's own names: Death, Fizzle, Hit, LowHealth, Miss, Polymorph, Teleport and Warp.
 * The rest are reached through this class's fields by other parts, such as splash and slide for
 * grounds, and the blink, jump, kick, levelling and karma sounds for CodexRules.
 */
namespace Pathos
{
    internal sealed class CodexSonics
    {
        internal CodexSonics(Codex Codex)
        {
            var Register = Codex.Manifest.Sonics;
            Sonic Add(string Name) => Register.Editor.Add(Codex.Title(Name));

            // Introduction and conclusion are kept only in this class, not on the register.
            introduction = Add(nameof(introduction));
            conclusion = Add(nameof(conclusion));
            // Each chained assignment stores the same sonic in the register property and in this
            // class's field.
            Register.Death = death = Add(nameof(death));
            Register.Fizzle = fizzle = Add(nameof(fizzle));
            Register.Hit = hit = Add(nameof(hit));
            Register.LowHealth = low_health = Add(nameof(low_health));
            Register.Miss = miss = Add(nameof(miss));
            Register.Polymorph = polymorph = Add(nameof(polymorph));
            Register.Teleport = teleport = Add(nameof(teleport));
            Register.Warp = warp = Add(nameof(warp));
            blink = Add(nameof(blink));
            jump = Add(nameof(jump));
            kick = Add(nameof(kick));
            slide = Add(nameof(slide));
            gain_level = Add(nameof(gain_level));
            lose_level = Add(nameof(lose_level));
            gain_karma = Add(nameof(gain_karma));
            lose_karma = Add(nameof(lose_karma));
            door_open = Add(nameof(door_open));
            door_close = Add(nameof(door_close));
            door_break = Add(nameof(door_break));
            splash = Add(nameof(splash));
            fire = Add(nameof(fire));
            craft = Add(nameof(craft));
            scrap = Add(nameof(scrap));
        }

        public readonly Sonic introduction, conclusion, death, fizzle, hit, low_health, miss, polymorph, teleport, warp, blink, jump, kick, slide, gain_level, lose_level, gain_karma, lose_karma, door_open, door_close, door_break, splash, fire, craft, scrap;
    }
}
