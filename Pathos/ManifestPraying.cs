/*
 * Holds the prayer settings and one optional Prayer per Standing, stored in an array indexed by
 * Standing.Index. Set sizes that array from the current standings count, so it must run after all
 * standings are registered and before any AddPrayer or GetPrayer. Every write throws once the
 * manifest is final.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
    public sealed class ManifestPraying
    {
        private ManifestPraying()
        {
        }
        private ManifestPraying(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Motion Motion { get; private set; }
        public Sonic GainKarmaSonic { get; private set; }
        public Sonic LoseKarmaSonic { get; private set; }
        public int PrayKarmaCost { get; private set; }
        public IReadOnlyList<Anatomy> PrayAnatomies => PrayAnatomyArray;
        public IReadOnlyList<Prayer> Prayers => PrayerArray;

        public void Set(Motion Motion, Sonic GainKarmaSonic, Sonic LoseKarmaSonic, int PrayKarmaCost, Anatomy[] PrayAnatomyArray)
        {
            Manifest.CheckFinal();

            this.Motion = Motion;
            this.GainKarmaSonic = GainKarmaSonic;
            this.LoseKarmaSonic = LoseKarmaSonic;
            this.PrayKarmaCost = PrayKarmaCost;
            this.PrayAnatomyArray = PrayAnatomyArray;
            // Calling Set again replaces the array and drops every prayer added so far.
            this.PrayerArray = new Prayer[Manifest.Standings.List.Count];
        }

        public Prayer GetPrayer(Standing Standing)
        {
            // Returns null for a standing that never had AddPrayer called.
            return PrayerArray[Standing.Index];
        }
        public void AddPrayer(Standing Standing, Action<ApplyEditor> EditorAction)
        {
            Manifest.CheckFinal();

            ref var Prayer = ref PrayerArray[Standing.Index];

            // The ref local writes the new Prayer into the array slot. Later calls for the same
            // standing reuse that Prayer, so editor actions accumulate on one Apply.
            if (Prayer == null)
                Prayer = new Prayer(Standing);

            // A null action only ensures that the prayer exists.
            if (EditorAction != null)
                EditorAction(new ApplyEditor(Manifest, PrayerArray[Standing.Index].Apply));
        }

        private readonly Manifest Manifest;
        private Prayer[] PrayerArray;
        private Anatomy[] PrayAnatomyArray;
    }
}
