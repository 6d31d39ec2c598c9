/*
 * Registers the seven anatomy parts, each with the word used when a creature lacks it, and keeps
 * all seven in fields. Six of them are also stored as named entries on the manifest's anatomy
 * register; voice is held only on this page.
 */
namespace Pathos
{
    internal sealed class CodexAnatomies
    {
        internal CodexAnatomies(Codex Codex)
        {
            var Register = Codex.Manifest.Anatomies;
            Anatomy Add(string Name, string AbsenceText) => Register.Editor.Add(Name, AbsenceText);

            Register.mind = mind = Add(nameof(mind), "mindless");
            Register.eyes = eyes = Add(nameof(eyes), "eyeless");
            Register.ears = ears = Add(nameof(ears), "earless");
            Register.hands = hands = Add(nameof(hands), "handless");
            Register.limbs = limbs = Add(nameof(limbs), "limbless");
            Register.mounted = mounted = Add(nameof(mounted), "not mounted");
            voice = Add(nameof(voice), "voiceless");
        }

        public readonly Anatomy mind, eyes, ears, hands, limbs, mounted, voice;
    }
}
