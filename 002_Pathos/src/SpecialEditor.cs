namespace Pathos
{
    public sealed class SpecialEditor : ManifestEditor<Special>
    {
        public Special Add(string Name, string Description)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
            });
        }
    }
}
