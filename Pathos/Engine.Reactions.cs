using Inv;

namespace Pathos
{
  internal sealed partial class Engine
  {
    /// <summary>
    /// A character on the square resisted the effect: the 'resists' caption and the fizzle sound.
    /// </summary>
    internal void ResistSquare(Square Square)
    {
      Story.Caption(Square, Colour.White, Literal.RESISTS);
      Story.Emitting(Square, Manifest.Sonics.Fizzle, 5);
    }
  }
}
