namespace Pathos
{
    /// <summary>
    /// Editor for the motion records in the manifest.
    /// </summary>
    public sealed class MotionEditor : ManifestEditor<Motion>
    {
        /// <summary>
        /// Registers a motion with its present and past names.
        /// </summary>
        public Motion Add(string PresentName, string PastName)
        {
            return New(R =>
            {
                R.PresentName = PresentName;
                R.PastName = PastName;
            });
        }
    }
}
