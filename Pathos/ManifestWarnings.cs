/*
 * Register of Warning entries, chosen by target level in bands of StepLevel levels.
 */
using System;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestWarnings : ManifestRegister<WarningEditor, Warning>
    {
        private ManifestWarnings()
        {
        }
        private ManifestWarnings(Manifest Manifest) : base(Manifest)
        {
        }

        public Warning GetWarning(int TargetLevel)
        {
            // Integer division, then clamping into the list: level 12 gives index 2, level -7
            // gives -1 and clamps to 0, and a level past the end gives the last entry.
            var Index = TargetLevel / StepLevel;

            if (Index < 0)
                Index = 0;
            else if (Index >= List.Count - 1)
                Index = List.Count - 1;

            return List[Index];
        }

        public readonly int StepLevel = 5;
    }
}
