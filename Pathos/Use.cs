namespace Pathos
{
    /// <summary>
    /// What a motion does with an item or feature: its time, sound, cast and effects.
    /// </summary>
    public sealed class Use
    {
        internal Use(Motion Motion)
        {
            this.Motion = Motion;
            this.Apply = new Apply();
            this.Audibility = 5;
        }

        public Motion Motion { get; }
        public Apply Apply { get; }
        public Cast Cast { get; internal set; }
        public Delay Delay { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public int Audibility { get; internal set; }
        public bool Consumed { get; internal set; }
        public Utility Utility { get; internal set; }
        /// <summary>
        /// Null applies whether or not the item is known; otherwise only in that state.
        /// </summary>
        public Mode? Mode { get; internal set; }

        public override string ToString() => Motion.ToString();
    }

    public enum Mode
    {
        Identified,
        Unidentified
    }

    /// <summary>
    /// The container part of an item or feature: what it holds, how it locks and is trapped, and
    /// how much it lightens what it carries.
    /// </summary>
    public sealed class Storage
    {
        internal Storage()
        {
            Compression = 1.0F;
        }

        public Dice ContainedDice { get; internal set; }
        public bool Locking { get; internal set; }
        public bool Trapping { get; internal set; }
        /// <summary>
        /// Contents are kept safe (not rotting or breaking) while stored.
        /// </summary>
        public bool Preservation { get; internal set; }
        public float Compression { get; internal set; }
        public Motion DumpMotion { get; internal set; }
        public Sonic LockSonic { get; internal set; }
        public Sonic BreakSonic { get; internal set; }
        public Glyph EmptyGlyph { get; internal set; }
        public Glyph LockedGlyph { get; internal set; }
        public Glyph TrappedGlyph { get; internal set; }
        public Glyph BrokenGlyph { get; internal set; }

        /// <summary>
        /// Each step of sanctity halves (blessed) or doubles (cursed) the weight of the contents.
        /// </summary>
        public float GetCompression(Sanctity Sanctity) => Compression * (float)Math.Pow(2, -Sanctity.Factor);
    }
}
