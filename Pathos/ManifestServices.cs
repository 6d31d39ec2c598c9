namespace Pathos
{
    /// <summary>
    /// Register of services for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestServices : ManifestRegister<ServiceEditor, Service>
    {
        private ManifestServices()
        {
        }
        private ManifestServices(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
