/*
 * Registers the six attributes, each with a three-letter code, a name, and adjectives for high and
 * low scores. Each description is built from the high adjective, so strength reads "How strong a
 * character is.". Every attribute is stored both in this page's field and in the register's named
 * entry.
 */
namespace Pathos
{
    internal sealed class CodexAttributes
    {
        internal CodexAttributes(Codex Codex)
        {
            var Register = Codex.Manifest.Attributes;
            Attribute Add(string Code, string Name, string Good, string Bad) => Register.Editor.Add(Code, Name, "How " + Good + " a character is.", Good, Bad);

            Register.strength = strength = Add("STR", nameof(strength), "strong", "weak");
            Register.dexterity = dexterity = Add("DEX", nameof(dexterity), "agile", "clumsy");
            Register.constitution = constitution = Add("CON", nameof(constitution), "tough", "frail");
            Register.intelligence = intelligence = Add("INT", nameof(intelligence), "clever", "dull");
            Register.wisdom = wisdom = Add("WIS", nameof(wisdom), "wise", "foolish");
            Register.charisma = charisma = Add("CHA", nameof(charisma), "charming", "repellent");
        }

        public readonly Attribute strength, dexterity, constitution, intelligence, wisdom, charisma;
    }
}
