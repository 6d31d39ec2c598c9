/*
 * Registers five qualification levels in the manifest, each with a one-letter code, its own field
 * name as display name and a rating from 0 to 4, and keeps each record in a field for other pages.
 */
namespace Pathos
{
    internal sealed class CodexQualifications
    {
        internal CodexQualifications(Codex Codex)
        {
            Qualification Add(string Code, string Name, int Rating) => Codex.Manifest.Qualifications.Editor.Add(Code, Name, Rating);

            // Ordered by rating, lowest first: the register's First and Last are the ends.
            unskilled = Add("U", nameof(unskilled), 0);
            proficient = Add("P", nameof(proficient), 1);
            specialist = Add("S", nameof(specialist), 2);
            expert = Add("E", nameof(expert), 3);
            master = Add("M", nameof(master), 4);
        }

        /// <summary>
        /// Each field holds the record returned by the register's Add.
        /// </summary>
        public readonly Qualification unskilled, proficient, specialist, expert, master;
    }
}
