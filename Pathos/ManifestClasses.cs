namespace Pathos
{
    /// <summary>
    /// Register of classes for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestClasses : ManifestRegister<ClassEditor, Class>
    {
        private ManifestClasses()
        {
        }
        private ManifestClasses(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
