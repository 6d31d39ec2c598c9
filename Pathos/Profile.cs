namespace Pathos
{
    /// <summary>
    /// The player's personal preferences, kept in profile.json.
    /// </summary>
    public sealed class Profile
    {
        public float JournalDelay { get; set; } = Game.DefaultJournalValue; // the default message delay
        /// <summary>
        /// Size of a board square in points; 0 means automatic (Shell.DefaultZoom).
        /// </summary>
        public int Zoom { get; set; }
        public float MusicVolume { get; set; } = 1F;
        public float EffectsVolume { get; set; } = 1F;
        public bool Muted { get; set; }
        public bool DisableAmbientSounds { get; set; }
        public bool DisableHapticFeedback { get; set; }
        public bool FreePanning { get; set; }
        public bool LockedScaling { get; set; }
        public bool IndividualCrafting { get; set; }
        public bool Passive { get; set; }
        public bool StartWithoutCompanion { get; set; }
        public MeasurementSystem MeasurementSystem { get; set; } = MeasurementSystem.Metric;
    }
}
