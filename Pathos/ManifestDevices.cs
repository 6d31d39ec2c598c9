/*
 * Register of Device entries; it adds only the constructors Manifest uses reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestDevices : ManifestRegister<DeviceEditor, Device>
    {
        private ManifestDevices()
        {
        }
        private ManifestDevices(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
