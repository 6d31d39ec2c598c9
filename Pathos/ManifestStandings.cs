namespace Pathos
{
    /// <summary>
    /// Register of standings for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestStandings : ManifestRegister<StandingEditor, Standing>
    {
        private ManifestStandings()
        {
        }
        private ManifestStandings(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Assumes thresholds descend in register order; the first threshold met wins, and scores
        /// below all fall to Last.
        /// </summary>
        internal Standing Find(int KarmaScore) => List.FirstOrDefault(S => KarmaScore >= S.Threshold) ?? Last;
    }
}
