namespace Pathos
{
    public readonly partial struct Chance
    {
        /// <summary>
        /// True Base times in Range; Never never hits and Always always does.
        /// </summary>
        public bool Hit() => this.Base > 0 && (this.Base >= this.Range || Dice.Source.Next(this.Range) < this.Base);
    }
}
