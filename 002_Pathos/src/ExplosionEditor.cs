namespace Pathos
{
    public sealed class ExplosionEditor : ManifestEditor<Explosion>
    {
        public Explosion Add(string Name, Sonic Sonic)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Sonic = Sonic;
            });
        }
    }
}
