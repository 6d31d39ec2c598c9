namespace Pathos
{
    /// <summary>
    /// A stretch of game time from Start up to End.
    /// </summary>
    public readonly struct Episode
    {
        public Episode(Clock Start, Clock End)
        {
            this.Start = Start;
            this.End = End;
        }

        public Clock Start { get; }
        public Clock End { get; }

        public static Episode FromDelay(Clock Start, Delay Delay) => new Episode(Start, Start + Delay);

        public Delay GetDelay() => End - Start;
        public bool Spans(Clock Clock) => Clock >= Start && Clock <= End;

        public override string ToString() => $"{Start} - {End}";
    }
}
