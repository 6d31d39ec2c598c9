namespace Pathos
{
    public sealed class ServiceEditor : ManifestEditor<Service>
    {
        public Service Add(string Name, string Description, Gold Cost)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Cost = Cost;
            });
        }
    }
}
