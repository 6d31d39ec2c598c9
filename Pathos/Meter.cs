namespace Pathos
{
    /// <summary>
    /// Current Points out of a Total, such as life or mana. Points stay between 0 and Total.
    /// </summary>
    public sealed class Meter
    {
        public Meter()
        {
        }

        public int Points { get; private set; }
        public int Total { get; private set; }

        public bool IsFull() => Points >= Total;
        public bool IsEmpty() => Points <= 0;
        public bool IsBelow25Percent() => Points * 4 < Total;
        public bool IsAbove25Percent() => Points * 4 > Total;
        /// <summary>
        /// A fraction: 1.0 is full, and an empty total gives 0.
        /// </summary>
        public float GetPercent() => Total <= 0 ? 0.0F : (float)Points / Total;

        public void Set(int Points) => this.Points = Math.Clamp(Points, 0, Math.Max(0, Total));
        public void Set(int Points, int Total)
        {
            this.Total = Math.Max(0, Total);
            Set(Points);
        }
        /// <summary>
        /// Points become the fraction of the total, but never less than Minimum.
        /// </summary>
        public void SetPercent(float Percent, int Minimum) => Set(Math.Max(Minimum, (int)Math.Round(Total * Percent)));
        public void Assign(Meter Meter) => Set(Meter.Points, Meter.Total);
        /// <summary>
        /// Refills the points to the total.
        /// </summary>
        public void Reset() => Points = Total;
        public void Increment(int Points) => Set(this.Points + Points);
        public void Decrement(int Points) => Set(this.Points - Points);
        /// <summary>
        /// Raises the total; the points follow only through Increment.
        /// </summary>
        public void Advance(int Total) => this.Total = Math.Max(0, this.Total + Total);
        public void Regress(int Total)
        {
            this.Total = Math.Max(0, this.Total - Total);
            if (Points > this.Total)
                Points = this.Total;
        }

        public override string ToString() => $"{Points}/{Total}";
    }
}
