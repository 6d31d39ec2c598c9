namespace Pathos
{
    /// <summary>
    /// Register of recruitments for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestRecruitments : ManifestRegister<RecruitmentEditor, Recruitment>
    {
        private ManifestRecruitments()
        {
        }
        private ManifestRecruitments(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
