namespace Pathos
{
    /// <summary>
    /// A rate of action: 1.0 is normal speed and acts every ten turns, 2.0 twice as often.
    /// </summary>
    public readonly struct Speed
    {
        private Speed(float Rate)
        {
            this.Rate = Rate;
        }

        public static readonly Speed Normal = new Speed(1.0F);

        public static Speed FromRate(float Rate) => new Speed(Rate);

        public float GetRate() => Rate;
        public int GetTurns() => Math.Max(1, (int)Math.Round(TurnsAtNormal / Rate));
        /// <summary>
        /// The rate as a whole number shown to the player: 10 is normal speed.
        /// </summary>
        public string GetClass() => ((int)Math.Round(Rate * TurnsAtNormal)).ToString();

        public override string ToString() => Rate.ToString("0.##");

        private const float TurnsAtNormal = 10.0F;
        private readonly float Rate;
    }
}
