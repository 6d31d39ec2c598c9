namespace Pathos
{
    public sealed class PunishmentEditor : ManifestEditor<Punishment>
    {
        public Punishment Add(string Name, string Description, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
            });
        }
    }
}
