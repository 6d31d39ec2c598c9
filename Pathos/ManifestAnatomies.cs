/*
 * Register of Anatomy entries, plus six named references that start null and can be set by any
 * caller without the CheckFinal guard.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestAnatomies : ManifestRegister<AnatomyEditor, Anatomy>
    {
        private ManifestAnatomies()
        {
        }
        private ManifestAnatomies(Manifest Manifest) : base(Manifest)
        {
        }

        public Anatomy mind { get; set; }
        public Anatomy eyes { get; set; }
        public Anatomy ears { get; set; }
        public Anatomy hands { get; set; }
        public Anatomy limbs { get; set; }
        public Anatomy mounted { get; set; }
    }
}
