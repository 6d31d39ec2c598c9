/*
 * Registers properties with fixed descriptions and glyphs keyed by name, then sets flags on
 * aggravation, life_regeneration, sleeping and flight. Blinking, jumping, telekinesis and
 * tunnelling get only a name and description here. CodexRules binds those four to its ability
 * rules, so this class must be built first.
 */
namespace Pathos
{
    internal sealed class CodexProperties
    {
        internal CodexProperties(Codex Codex)
        {
            Property Add(string Name, string Description) => Codex.Manifest.Properties.Editor.Add(Codex.Title(Name), Description, Codex.GetGlyph(Name));

            aggravation = Add(nameof(aggravation), "Provokes every creature nearby.");
            aggravation.InspireAggression = true;
            // Aggravation and sleeping are the two properties marked unwanted.
            aggravation.Unwanted = true;
            life_regeneration = Add(nameof(life_regeneration), "Recovers life quickly.");
            // With Chance.Always, life regeneration recovers on every chance it is checked.
            life_regeneration.LifeRecoveryChance = Chance.Always;
            sleeping = Add(nameof(sleeping), "Asleep and unaware of the surroundings.");
            sleeping.UnconsciousIndicationText = "asleep";
            // The sleeping property uses two glyphs: its own, keyed "sleeping", and a separate
            // indicator keyed "sleeping_indicator" for motionless display.
            sleeping.MotionlessIndicationGlyph = Codex.GetGlyph("sleeping_indicator");
            sleeping.Unwanted = true;
            blinking = Add(nameof(blinking), "Can blink a short distance at will.");
            jumping = Add(nameof(jumping), "Can jump over a square at will.");
            telekinesis = Add(nameof(telekinesis), "Can move objects with the mind.");
            tunnelling = Add(nameof(tunnelling), "Can dig through walls.");
            flight = Add(nameof(flight), "Flies above the ground.");
            // Flight sets both airborne flags, lifting and steering.
            flight.AirborneLifting = true;
            flight.AirborneSteering = true;
        }

        public readonly Property aggravation, life_regeneration, sleeping, blinking, jumping, telekinesis, tunnelling, flight;
    }
}
