/*
 * Editor for Recruitment records, adding nothing to the generic ManifestEditor.
 */
namespace Pathos
{
    public sealed class RecruitmentEditor : ManifestEditor<Recruitment>
    {
    }
}
