namespace Pathos
{
    /// <summary>
    /// Register of spells for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestSpells : ManifestRegister<SpellEditor, Spell>
    {
        private ManifestSpells()
        {
        }
        private ManifestSpells(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
