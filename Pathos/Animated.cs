/*
 * Records which one of four things a character was animated from. Each constructor fills one
 * source and leaves the other three null. The getters ask the asset, then the boulder, then the
 * trap, and fall back to the fixture.
 */
namespace Pathos
{
    /// <summary>
    /// The thing a character has been brought to life from: an asset, boulder, trap or fixture.
    /// </summary>
    public sealed class Animated
    {
        internal Animated(Asset Asset)
        {
            this.Asset = Asset;
        }
        internal Animated(Boulder Boulder)
        {
            this.Boulder = Boulder;
        }
        internal Animated(Trap Trap)
        {
            this.Trap = Trap;
        }
        internal Animated(Fixture Fixture)
        {
            this.Fixture = Fixture;
        }

        public Asset Asset { get; }
        public Boulder Boulder { get; }
        public Trap Trap { get; }
        public Fixture Fixture { get; }

        /// <summary>
        /// The first source that is set answers. The fixture is reached only when the earlier calls
        /// yield null, as for an Animated built from a fixture.
        /// </summary>
        internal Size GetSize() => Asset?.GetSize() ?? Boulder?.GetSize() ?? Trap?.GetSize() ?? Fixture.GetSize();
        internal Material GetMaterial() => Asset?.GetMaterial() ?? Boulder?.GetMaterial() ?? Trap?.GetMaterial() ?? Fixture.GetMaterial();
        internal Weight GetWeight() => Asset?.TotalWeight() ?? Boulder?.TotalWeight() ?? Trap?.TotalWeight() ?? Fixture.TotalWeight();
        internal Dice DamageDice() => Asset?.DamageDice() ?? Boulder?.DamageDice() ?? Trap?.DamageDice() ?? Fixture.DamageDice();

        /// <summary>
        /// The casts to object let ?? pick between the four unrelated types. The first source that
        /// is not null gives the text.
        /// </summary>
        public override string ToString() => $"{(object)Asset ?? (object)Boulder ?? (object)Trap ?? Fixture}";
    }
}
