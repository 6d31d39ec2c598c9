namespace Pathos
{
    /// <summary>
    /// Adds effects to an apply while the manifest is being built.
    /// </summary>
    public sealed class ApplyEditor
    {
        internal ApplyEditor(Manifest Manifest, Apply Apply)
        {
            this.Manifest = Manifest;
            this.Apply = Apply;
        }

        internal void Add(Effect Effect)
        {
            Manifest.CheckFinal();

            Apply.AddEffect(Effect);
        }

        private readonly Manifest Manifest;
        private readonly Apply Apply;
    }
}
