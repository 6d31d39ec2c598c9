namespace Pathos
{
    /// <summary>
    /// Base of every register entry: its position in the register, fixed when it is added.
    /// </summary>
    public abstract class ManifestRecord
    {
        protected ManifestRecord()
        {
        }
        protected ManifestRecord(int Index)
        {
            this.Index = Index;
        }

        public int Index { get; }
    }
}
