namespace Pathos
{
    /// <summary>
    /// Register of sonics for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestSonics : ManifestRegister<SonicEditor, Sonic>
    {
        private ManifestSonics()
        {
        }
        private ManifestSonics(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Named sounds assigned by content setup and played by the engine.
        /// </summary>
        public Sonic Death { get; set; }
        public Sonic Fizzle { get; set; }
        public Sonic Hit { get; set; }
        public Sonic LowHealth { get; set; }
        public Sonic Miss { get; set; }
        public Sonic Polymorph { get; set; }
        public Sonic Teleport { get; set; }
        public Sonic Warp { get; set; }
    }
}
