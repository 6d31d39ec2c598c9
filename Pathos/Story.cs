/*
 * Records what happens in the engine as a list of beats, in the order they are told. Every telling
 * method builds its beat through Tell, naming it after itself with nameof and passing a delay, a
 * square, an optional character and its remaining arguments as Parts. TakeBeats copies the list
 * and then clears it, so each beat is handed over once, while Beats gives a live view of those not
 * yet taken.
 */
namespace Pathos
{
    /// <summary>
    /// What the player sees and hears of the engine's work, told as beats in the order they
    /// happen: captions, sounds, movements, effects. Each beat names what happened, how long it
    /// plays (its delay) and where; the screen takes the beats and plays them.
    /// </summary>
    internal sealed class Story
    {
        internal Story(Engine Engine)
        {
            this.Engine = Engine;
            this.BeatList = new List<Beat>();
        }

        internal Engine Engine { get; }
        /// <summary>
        /// A live view of the list: it grows as beats are told and empties after TakeBeats, so copy
        /// it if it must outlast a take.
        /// </summary>
        internal IReadOnlyList<Beat> Beats => BeatList;

        /// <summary>
        /// Hands over the beats told so far and starts afresh.
        /// </summary>
        internal Beat[] TakeBeats()
        {
            // ToArray copies before Clear, so the returned array keeps the beats while the list
            // starts empty for the next round of telling.
            var Result = BeatList.ToArray();
            BeatList.Clear();
            return Result;
        }

        /// <summary>
        /// Caption, Emitting, Resounding and Cancel always use Delay.Zero; Resounding has no
        /// square, so its beat concerns no place.
        /// </summary>
        internal void Caption(Square Square, Inv.Colour Colour, string Text, bool Prominent = true) => Tell(nameof(Caption), Delay.Zero, Square, null, Colour, Text, Prominent);
        internal void Emitting(Square Square, Sonic Sonic, int Audibility = 10, bool local = false, bool Ambient = false) => Tell(nameof(Emitting), Delay.Zero, Square, null, Sonic, Audibility, local, Ambient);
        internal void Resounding(Sonic Sonic) => Tell(nameof(Resounding), Delay.Zero, null, null, Sonic);
        /// <summary>
        /// A null Actor is accepted: the beat's character becomes null through ?. and the actor
        /// part is null too.
        /// </summary>
        internal void Vibrating(Delay Delay, Actor Actor, bool Strong) => Tell(nameof(Vibrating), Delay, null, Actor?.Character, Actor, Strong);
        /// <summary>
        /// Cancel reads Character.Square, so Character must not be null; its beat carries an empty
        /// Parts array.
        /// </summary>
        internal void Cancel(Character Character) => Tell(nameof(Cancel), Delay.Zero, Character.Square, Character);

        /// <summary>
        /// Square effects pass null as the character; an omitted Colour is still stored as a null
        /// part, so the part count stays fixed for each beat name.
        /// </summary>
        internal void Invoking(Delay Delay, Square Square, Asset Asset, Inv.Colour Colour = null) => Tell(nameof(Invoking), Delay, Square, null, Asset, Colour);
        internal void Holding(Delay Delay, Square Square, Asset Asset, Inv.Colour Colour) => Tell(nameof(Holding), Delay, Square, null, Asset, Colour);
        internal void Revealing(Delay Delay, Square Square, Glyph Glyph, Inv.Colour Colour) => Tell(nameof(Revealing), Delay, Square, null, Glyph, Colour);
        internal void Symbol(Delay Delay, Square Square, Glyph Glyph, Inv.Colour Colour = null) => Tell(nameof(Symbol), Delay, Square, null, Glyph, Colour);
        internal void Signing(Delay Delay, Square Square, Glyph Glyph, Inv.Colour Colour, bool Prominent = false) => Tell(nameof(Signing), Delay, Square, null, Glyph, Colour, Prominent);
        internal void Bubble(Delay Delay, Square Square, Direction Direction, Inv.Colour Colour, string Text) => Tell(nameof(Bubble), Delay, Square, null, Direction, Colour, Text);
        internal void Flashing(Delay Delay, Square Square, Inv.Colour Colour) => Tell(nameof(Flashing), Delay, Square, null, Colour);
        internal void Detecting(Square Square, int Range, Inv.Colour Colour) => Tell(nameof(Detecting), Delay.Zero, Square, null, Range, Colour);
        /// <summary>
        /// Two overloads share the name Polymorphing: this one has no character, zero delay and one
        /// glyph part; the next has a character and before and after glyphs, so Character or the
        /// part count tells them apart.
        /// </summary>
        internal void Polymorphing(Square Square, Glyph Glyph) => Tell(nameof(Polymorphing), Delay.Zero, Square, null, Glyph);
        internal void Polymorphing(Delay Delay, Character Character, Glyph BeforeGlyph, Glyph AfterGlyph) => Tell(nameof(Polymorphing), Delay, Character.Square, Character, BeforeGlyph, AfterGlyph);
        internal void Striking(Delay Delay, Square Square, Strike Strike) => Tell(nameof(Striking), Delay, Square, null, Strike);
        internal void Exploding(Delay Delay, Square Square, Explosion Explosion) => Tell(nameof(Exploding), Delay, Square, null, Explosion);
        internal void Beaming(Delay Delay, Square Square, Direction Direction, Beam Beam) => Tell(nameof(Beaming), Delay, Square, null, Direction, Beam);

        /// <summary>
        /// Character actions take the square the character is on at the moment of telling, not
        /// where it ends up.
        /// </summary>
        internal void Moving(Delay Delay, Character Character, Direction Direction) => Tell(nameof(Moving), Delay, Character.Square, Character, Direction);
        internal void Attacking(Delay Delay, Character Character, Direction Direction) => Tell(nameof(Attacking), Delay, Character.Square, Character, Direction);
        internal void Operating(Delay Delay, Character Character, Direction Direction) => Tell(nameof(Operating), Delay, Character.Square, Character, Direction);
        internal void Consuming(Delay Delay, Character Character, Asset Asset) => Tell(nameof(Consuming), Delay, Character.Square, Character, Asset);
        /// <summary>
        /// Searching, FadingOut and Dying take the beat's square from the argument instead of the
        /// character; for Searching it is the searched square, not a part.
        /// </summary>
        internal void Searching(Delay Delay, Character Character, Square Square) => Tell(nameof(Searching), Delay, Square, Character);
        internal void Resting(Delay Delay, Character Character) => Tell(nameof(Resting), Delay, Character.Square, Character);
        internal void Interrupting(Delay Delay, Character Character) => Tell(nameof(Interrupting), Delay, Character.Square, Character);
        internal void Teleporting(Delay Delay, Character Character) => Tell(nameof(Teleporting), Delay, Character.Square, Character);
        internal void Traversing(Delay Delay, Character Character) => Tell(nameof(Traversing), Delay, Character.Square, Character);
        internal void FadingIn(Delay Delay, Character Character) => Tell(nameof(FadingIn), Delay, Character.Square, Character);
        internal void FadingOut(Delay Delay, Character Character, Square Square) => Tell(nameof(FadingOut), Delay, Square, Character);
        internal void Dying(Delay Delay, Character Character, Square Square) => Tell(nameof(Dying), Delay, Square, Character);
        /// <summary>
        /// For Flinging and Squishing the beat's square is the start and the destination is
        /// Parts[0].
        /// </summary>
        internal void Flinging(Delay Delay, Square FromSquare, Square ToSquare, Character Character) => Tell(nameof(Flinging), Delay, FromSquare, Character, ToSquare);
        internal void Squishing(Delay Delay, Square FromSquare, Square ToSquare, Character Character) => Tell(nameof(Squishing), Delay, FromSquare, Character, ToSquare);
        /// <summary>
        /// Projecting's parts are ToSquare, Asset and Colour in that order; Thrusting has the same
        /// first two without a colour.
        /// </summary>
        internal void Projecting(Delay Delay, Square FromSquare, Square ToSquare, Asset Asset, Inv.Colour Colour = null) => Tell(nameof(Projecting), Delay, FromSquare, null, ToSquare, Asset, Colour);
        internal void Thrusting(Delay Delay, Square FromSquare, Square ToSquare, Asset Asset) => Tell(nameof(Thrusting), Delay, FromSquare, null, ToSquare, Asset);
        /// <summary>
        /// Rolling is placed at ToSquare rather than the character's square; its parts are the
        /// boulder then the direction.
        /// </summary>
        internal void Rolling(Delay Delay, Character Character, Square ToSquare, Boulder Boulder, Direction Direction) => Tell(nameof(Rolling), Delay, ToSquare, Character, Boulder, Direction);

        /// <summary>
        /// params packs the trailing arguments, nulls included, into Parts in call order; consumers
        /// read them by position, so reordering a method's arguments changes what each beat means.
        /// </summary>
        private void Tell(string Name, Delay Delay, Square Square, Character Character, params object[] Parts) => BeatList.Add(new Beat(Name, Delay, Square, Character, Parts));

        private readonly List<Beat> BeatList;

        /// <summary>
        /// One told event: its name (the Story method), the delay over which it plays, the square
        /// and character it concerns, and the other arguments in their order.
        /// </summary>
        internal sealed class Beat
        {
            /// <summary>
            /// Parts is kept as the array passed in, exposed read-only through IReadOnlyList.
            /// </summary>
            internal Beat(string Name, Delay Delay, Square Square, Character Character, object[] Parts)
            {
                this.Name = Name;
                this.Delay = Delay;
                this.Square = Square;
                this.Character = Character;
                this.Parts = Parts;
            }

            public string Name { get; }
            public Delay Delay { get; }
            public Square Square { get; }
            public Character Character { get; }
            public IReadOnlyList<object> Parts { get; }

            /// <summary>
            /// A null square prints nothing thanks to ?., and Trim only removes the spaces at the
            /// ends; gaps left by null fields in the middle remain.
            /// </summary>
            public override string ToString() => $"{Name} {Delay} {Square?.GetAddress()} {Character} {string.Join(" ", Parts)}".Trim();
        }
    }
}
