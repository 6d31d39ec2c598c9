namespace Pathos
{
    /// <summary>
    /// A character's karma score and the standing it falls in.
    /// </summary>
    public sealed class Karma
    {
        internal Karma()
        {
            this.Score = Rules.InitialKarmaScore;
        }

        public int Score { get; private set; }
        public Standing Standing { get; private set; }

        internal void Set(Standing Standing, int Score)
        {
            this.Standing = Standing;
            this.Score = Score;
        }
        internal void Assign(Karma Karma) => Set(Karma.Standing, Karma.Score);

        public override string ToString() => $"{Standing} ({Score})";
    }
}
