/*
 * Holds one square's remembered glyphs in separate layers, each null when nothing is remembered
 * there. The Show methods overwrite layers from what the square holds now, each Clear method drops
 * one layer, and Reset drops them all. IsEmpty reports when no layer and no asset glyph remains.
 */
namespace Pathos
{
    /// <summary>
    /// The glyphs a player remembers seeing on one square, layer by layer.
    /// </summary>
    public sealed class Location
    {
        /// <summary>
        /// Only code in this assembly creates locations, as Memory.ForceLocation does, and the
        /// square cannot change afterwards.
        /// </summary>
        internal Location(Square Square)
        {
            this.Square = Square;
        }

        public Square Square { get; }
        public Glyph Wall { get; set; }
        public Glyph Door { get; set; }
        public Glyph Floor { get; set; }
        public Glyph Bridge { get; set; }
        public Glyph Fixture { get; set; }
        public Glyph Passage { get; set; }
        public Glyph Trap { get; set; }
        public Glyph Volatile { get; set; }
        public Glyph Boulder { get; set; }
        public Glyph Character { get; set; }
        public Glyph Prison { get; set; }
        /// <summary>
        /// Glyphs of the assets remembered on the square; IsEmpty treats null and an empty array
        /// alike as none.
        /// </summary>
        public Glyph[] AssetArray { get; set; }

        /// <summary>
        /// True only when every single layer is null and the asset array is null or empty.
        /// </summary>
        public bool IsEmpty() => Wall == null && Door == null && Floor == null && Bridge == null && Fixture == null && Passage == null && Trap == null && Volatile == null && Boulder == null && Character == null && Prison == null && (AssetArray == null || AssetArray.Length == 0);
        public void Reset()
        {
            Wall = null;
            Door = null;
            Floor = null;
            Bridge = null;
            Fixture = null;
            Passage = null;
            Trap = null;
            Volatile = null;
            Boulder = null;
            Character = null;
            Prison = null;
            AssetArray = null;
        }
        public void ClearWall() => Wall = null;
        public void ClearDoor() => Door = null;
        public void ClearTrap() => Trap = null;
        public void ClearBoulder() => Boulder = null;
        public void ClearCharacter() => Character = null;
        public void ClearFixture() => Fixture = null;
        public void ClearVolatile() => Volatile = null;
        /// <summary>
        /// The Show methods copy what is on the square now.
        /// </summary>
        public void ShowFloor()
        {
            // Each layer becomes null when the square lacks that thing, so a stale glyph is not
            // kept; Passage takes the glyph of the passage's portal.
            Floor = Square.Floor?.Ground.Glyph;
            Bridge = Square.Bridge?.Glyph;
            Passage = Square.Passage?.Portal.Glyph;
        }
        public void ShowWall() => Wall = Square.Wall?.Glyph;
        public void ShowDoor() => Door = Square.Door?.Glyph;
        /// <summary>
        /// The spill's glyph is chosen using the clock, so the caller passes it in; a square with
        /// no spill clears the layer.
        /// </summary>
        public void ShowVolatile(Clock Clock) => Volatile = Square.Spill?.GetGlyph(Clock);
        /// <summary>
        /// Trap, boulder and fixture glyphs come from the caller's function, which runs only when
        /// the square holds one; otherwise the layer is cleared.
        /// </summary>
        public void ShowTrap(Func<Trap, Glyph> GlyphFunc) => Trap = Square.Trap != null ? GlyphFunc(Square.Trap) : null;
        public void ShowBoulder(Func<Boulder, Glyph> GlyphFunc) => Boulder = Square.Boulder != null ? GlyphFunc(Square.Boulder) : null;
        public void ShowFixture(Func<Fixture, Glyph> GlyphFunc) => Fixture = Square.Fixture != null ? GlyphFunc(Square.Fixture) : null;

        public override string ToString() => Square.ToString();
    }
}
