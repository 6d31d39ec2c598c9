/*
 * Register of Platform entries, adding only the constructors that Manifest reaches through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestPlatforms : ManifestRegister<PlatformEditor, Platform>
    {
        private ManifestPlatforms()
        {
        }
        private ManifestPlatforms(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
