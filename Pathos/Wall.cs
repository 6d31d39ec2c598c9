/*
 * Describes a wall tile by its barrier, segment shape and structure kind, and caches its glyph
 * from the barrier's segment artwork. The glyph is recomputed when the barrier or segment changes
 * but not the structure, since structure plays no part in it.
 */
namespace Pathos
{
  public sealed class Wall
  {
    internal Wall()
    {
    }
    internal Wall(Barrier Barrier, WallSegment Segment, WallStructure Structure)
    {
      this.Barrier = Barrier;
      this.Segment = Segment;
      this.Structure = Structure;
      SetGlyph();
    }

    public Barrier Barrier { get; private set; }
    public WallSegment Segment { get; private set; }
    public WallStructure Structure { get; private set; }
    public Glyph Glyph { get; private set; }
    public bool IsCorner() => Segment == WallSegment.TopLeftCorner || Segment == WallSegment.TopRightCorner || Segment == WallSegment.BottomLeftCorner || Segment == WallSegment.BottomRightCorner;
    public bool IsHorizontal() => Segment == WallSegment.Horizontal;
    public bool IsVertical() => Segment == WallSegment.Vertical;
    /// <summary>
    /// Solid and permanent walls count as physical, and illusionary ones do not.
    /// </summary>
    public bool IsPhysical() => Structure == WallStructure.Solid || Structure == WallStructure.Permanent;
    public bool IsSolid() => Structure == WallStructure.Solid;
    public bool IsIllusionary() => Structure == WallStructure.Illusionary;
    public bool IsPermanent() => Structure == WallStructure.Permanent;

    internal void SetBarrier(Barrier Barrier)
    {
      this.Barrier = Barrier;
      SetGlyph();
    }
    internal void SetSegment(WallSegment Segment)
    {
      this.Segment = Segment;
      SetGlyph();
    }
    internal void SetStructure(WallStructure Structure)
    {
      this.Structure = Structure;
    }

    public override string ToString()
    {
      return $"{Barrier} ({Structure})";
    }

    /// <summary>
    /// A wall with no barrier has no glyph; otherwise the barrier supplies the glyph for this
    /// segment.
    /// </summary>
    private void SetGlyph()
    {
      if (Barrier == null)
        Glyph = null;
      else
        Glyph = Barrier.GetSegment(Segment);
    }
  }
}
