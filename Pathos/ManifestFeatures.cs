/*
 * Register of Feature entries, adding only the constructors that Manifest calls through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestFeatures : ManifestRegister<FeatureEditor, Feature>
    {
        private ManifestFeatures()
        {
        }
        private ManifestFeatures(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
