namespace Pathos
{
    /// <summary>
    /// Register of companions for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestCompanions : ManifestRegister<CompanionEditor, Companion>
    {
        private ManifestCompanions()
        {
        }
        private ManifestCompanions(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// The eggs a companion may hatch from when a hero's pet names no entity.
        /// </summary>
        public IReadOnlyList<Egg> Eggs { get; private set; } = Array.Empty<Egg>();

        public void SetEggs(params Egg[] EggArray)
        {
            Manifest.CheckFinal();

            this.Eggs = EggArray;
        }
    }
}
