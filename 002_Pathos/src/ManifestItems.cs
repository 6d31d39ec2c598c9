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
    }
}
