/*
 * Holds the sonics for gaining and losing a level, plus the experience table, and turns a level
 * into its experience requirement. Set must run before GetExperienceEntry, which reads the table
 * Set stores.
 */
using System.Linq;

namespace Pathos
{
    public sealed class ManifestLevelling
    {
        private ManifestLevelling()
        {
        }
        private ManifestLevelling(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Sonic GainLevelSonic { get; private set; }
        public Sonic LoseLevelSonic { get; private set; }
        public int LevelCap { get; private set; }
        public int ExperienceCap { get; private set; }

        public void Set(Sonic GainLevelSonic, Sonic LoseLevelSonic, int[] Table)
        {
            Manifest.CheckFinal();

            if (Inv.Assert.IsEnabled)
                Inv.Assert.CheckNotNull(Table, nameof(Table));

            this.GainLevelSonic = GainLevelSonic;
            this.LoseLevelSonic = LoseLevelSonic;
            this.ExperienceTable = Table;
            this.LevelCap = Table.Length;
            // Example: a table of 20, 40, 80 gives LevelCap 3 and ExperienceCap 160; an empty
            // table gives 0 for both.
            this.ExperienceCap = Table.Length == 0 ? 0 : Table[Table.Length - 1] * 2;
        }

        /// <summary>
        /// With that table, levels 0 and below need 0, level 2 reads 40, and level 5 gives 80 × (5
        /// − 3) = 160.
        /// </summary>
        internal int GetExperienceEntry(int Level)
        {
            if (Level <= 0)
                return 0;
            else if (Level > LevelCap) // onwards from the level cap, each experience level requires the stated experience for the cap, times the number of levels above the cap.
                return ExperienceTable[LevelCap - 1] * (Level - LevelCap);
            else
                return ExperienceTable[Level - 1];
        }

        private readonly Manifest Manifest;
        private int[] ExperienceTable;
    }
}
