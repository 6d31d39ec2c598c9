namespace Pathos
{
    public sealed class RecruitmentEditor : ManifestEditor<Recruitment>
    {
        public Recruitment Add(string Name, Gold Cost, int Duration)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Cost = Cost;
                R.Duration = Duration;
            });
        }
    }
}
