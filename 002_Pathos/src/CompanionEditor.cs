namespace Pathos
{
    public sealed class CompanionEditor : ManifestEditor<Companion>
    {
        public Companion Add(string Name) => New(R => R.Name = Name);
    }
}
