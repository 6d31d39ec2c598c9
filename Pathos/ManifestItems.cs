namespace Pathos
{
    /// <summary>
    /// Register of items for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestItems : ManifestRegister<ItemEditor, Item>
    {
        private ManifestItems()
        {
        }
        private ManifestItems(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// The items that stand in for others when their skill is abolished.
        /// </summary>
        public IReadOnlyList<AbolitionReplacement> AbolitionReplacements => AbolitionReplacementList;

        private readonly Inv.DistinctList<AbolitionReplacement> AbolitionReplacementList = new Inv.DistinctList<AbolitionReplacement>();
    }
}
