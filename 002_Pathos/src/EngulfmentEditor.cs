namespace Pathos
{
    public sealed class EngulfmentEditor : ManifestEditor<Engulfment>
    {
        public Engulfment Add(string Name, Sonic Sonic)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Sonic = Sonic;
            });
        }
    }
}
