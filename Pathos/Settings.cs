namespace Pathos
{
    /// <summary>
    /// Game rules and choices of this install, kept in settings.json (personal preferences are in Profile).
    /// </summary>
    public sealed class Settings
    {
        public string Language { get; set; } = "en-British";
        public string QuestHandle { get; set; }
        public string TileAtlas { get; set; }
        public bool AutoSave { get; set; } = true;
        public bool PreventRevenantLevels { get; set; }
        public bool AbolitionOfFirearms { get; set; }
        public bool AcceleratedAnimations { get; set; }
        public bool AcceleratedResting { get; set; }
        public bool DeceleratedRealtime { get; set; }
    }
}
