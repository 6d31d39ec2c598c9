/*
 * Register of Skill entries, plus a publicly settable dual_wielding reference that starts null.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestSkills : ManifestRegister<SkillEditor, Skill>
    {
        private ManifestSkills()
        {
        }
        private ManifestSkills(Manifest Manifest) : base(Manifest)
        {
        }

        public Skill dual_wielding { get; set; }
    }
}
