/*
 * Gathers everything one act involves (source and target squares, characters and assets, a source
 * fixture, a direction and a cause) into an immutable object. Every constructor chains down to the
 * full one, filling what it is not given with null or Direction.None. Squares are taken from the
 * characters when not passed, and null characters give null squares.
 */
namespace Pathos
{
    /// <summary>
    /// Who or what acts (the source) on whom or what (the target), from where and why. Effects
    /// read the parts they need.
    /// </summary>
    public sealed class Interaction
    {
        /// <summary>
        /// A character acting on itself.
        /// </summary>
        public Interaction(Character Character)
            : this(Character, Character, (string)null)
        {
        }
        /// <summary>
        /// Same as the self-acting form, but it keeps a cause.
        /// </summary>
        public Interaction(Character Character, string Cause)
            : this(Character, Character, Cause)
        {
        }
        /// <summary>
        /// Each square comes from its character's current square, so the interaction records where
        /// both stood when it was made.
        /// </summary>
        public Interaction(Character SourceCharacter, Character TargetCharacter, string Cause)
            : this(SourceCharacter?.Square, SourceCharacter, null, null, TargetCharacter?.Square, TargetCharacter, null, Cause)
        {
        }
        /// <summary>
        /// A character acting on a square and whoever stands on it.
        /// </summary>
        public Interaction(Character SourceCharacter, Square TargetSquare, string Cause = null)
            : this(SourceCharacter?.Square, SourceCharacter, null, null, TargetSquare, TargetSquare?.Character, null, Cause)
        {
        }
        /// <summary>
        /// A character using an asset on another character, with no cause recorded.
        /// </summary>
        public Interaction(Character SourceCharacter, Asset SourceAsset, Character TargetCharacter)
            : this(SourceCharacter?.Square, SourceCharacter, SourceAsset, null, TargetCharacter?.Square, TargetCharacter, null, null)
        {
        }
        public Interaction(Character SourceCharacter, Asset SourceAsset, Character TargetCharacter, Asset TargetAsset, string Cause = null)
            : this(SourceCharacter?.Square, SourceCharacter, SourceAsset, null, TargetCharacter?.Square, TargetCharacter, TargetAsset, Cause)
        {
        }
        /// <summary>
        /// Defaults the direction to None, so Reverse on such an interaction reverses None.
        /// </summary>
        public Interaction(Square SourceSquare, Character SourceCharacter, Asset SourceAsset, Fixture SourceFixture, Square TargetSquare, Character TargetCharacter, Asset TargetAsset, string Cause = null)
            : this(SourceSquare, SourceCharacter, SourceAsset, SourceFixture, TargetSquare, TargetCharacter, TargetAsset, Direction.None, Cause)
        {
        }
        /// <summary>
        /// The one constructor that stores fields; every other constructor, and Reverse, reaches
        /// here.
        /// </summary>
        public Interaction(Square SourceSquare, Character SourceCharacter, Asset SourceAsset, Fixture SourceFixture, Square TargetSquare, Character TargetCharacter, Asset TargetAsset, Direction Direction, string Cause)
        {
            this.SourceSquare = SourceSquare;
            this.SourceCharacter = SourceCharacter;
            this.SourceAsset = SourceAsset;
            this.SourceFixture = SourceFixture;
            this.TargetSquare = TargetSquare;
            this.TargetCharacter = TargetCharacter;
            this.TargetAsset = TargetAsset;
            this.Direction = Direction;
            this.Cause = Cause;
        }

        public Square SourceSquare { get; }
        public Character SourceCharacter { get; }
        public Asset SourceAsset { get; }
        public Fixture SourceFixture { get; }
        public Square TargetSquare { get; }
        public Character TargetCharacter { get; }
        public Asset TargetAsset { get; }
        public Direction Direction { get; }
        public string Cause { get; }

        /// <summary>
        /// The same interaction seen from the target's side, as when a target strikes back.
        /// </summary>
        public Interaction Reverse() => new Interaction(TargetSquare, TargetCharacter, TargetAsset, null, SourceSquare, SourceCharacter, SourceAsset, Direction.Reverse(), Cause);

        /// <summary>
        /// Each side shows its character when present, else its square, so a character attacking a
        /// bare square prints "Character -&gt; Square".
        /// </summary>
        public override string ToString() => $"{SourceCharacter?.ToString() ?? SourceSquare?.ToString()} -> {TargetCharacter?.ToString() ?? TargetSquare?.ToString()}";
    }
}
