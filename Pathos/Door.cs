/*
 * Models a door on a gate through its orientation, state, secrecy, trap, key and reinforcement.
 * Its glyph and sound are derived from those fields on every read rather than cached, so each
 * internal setter shows up at once in Glyph, Sonic and the Is properties. Orientation picks
 * between the gate's paired horizontal and vertical glyphs.
 */
using System;

namespace Pathos
{
  public sealed class Door
  {
    internal Door()
    {
    }
    internal Door(Gate Gate, DoorOrientation Orientation, DoorState State, bool Secret, Barrier SecretBarrier, Trap Trap, Item Key, bool Reinforced)
    {
      this.Gate = Gate;
      this.Orientation = Orientation;
      this.State = State;
      this.Secret = Secret;
      this.SecretBarrier = SecretBarrier;
      this.Trap = Trap;
      this.Key = Key;
      this.Reinforced = Reinforced;
    }

    public Gate Gate { get; private set; }
    public DoorOrientation Orientation { get; private set; }
    public DoorState State { get; private set; }
    public Item Key { get; private set; }
    public Trap Trap { get; private set; }
    public bool Reinforced { get; private set; }
    public bool Secret { get; private set; }
    public Barrier SecretBarrier { get; private set; }
    /// <summary>
    /// Broken beats secret, and a secret door draws as a wall segment of its own barrier, or of the
    /// gate's default barrier when none is set. A closed door shows the trapped glyph only when it
    /// is locked and its trap is revealed, otherwise the locked or closed glyph. Anything else
    /// draws open.
    /// </summary>
    public Glyph Glyph => IsBroken ? Gate.BrokenGlyph : (Secret ? ((SecretBarrier ?? Gate.DefaultSecretBarrier).GetSegment(AsSegment())) : (IsClosed ? (IsLocked && Trap != null && Trap.Revealed ? TrappedGlyph : (IsLocked ? LockedGlyph : ClosedGlyph)) : OpenGlyph));
    /// <summary>
    /// Locked counts as closed here, so a locked door plays the close sound.
    /// </summary>
    public Sonic Sonic => IsBroken ? Gate.BreakSonic : (IsClosed ? Gate.CloseSonic : Gate.OpenSonic);
    public Glyph OpenGlyph => Orientation == DoorOrientation.Horizontal ? Gate.OpenHorizontalGlyph : (Gate.OpenVerticalGlyph);
    public Glyph ClosedGlyph => Orientation == DoorOrientation.Horizontal ? Gate.ClosedHorizontalGlyph : (Gate.ClosedVerticalGlyph);
    public Glyph LockedGlyph => Orientation == DoorOrientation.Horizontal ? Gate.LockedHorizontalGlyph : Gate.LockedVerticalGlyph;
    public Glyph TrappedGlyph => Orientation == DoorOrientation.Horizontal ? Gate.TrappedHorizontalGlyph : Gate.TrappedVerticalGlyph;
    public Glyph BrokenGlyph => Orientation == DoorOrientation.Horizontal ? Gate.BrokenGlyph : Gate.BrokenGlyph;
    public bool IsBroken => State == DoorState.Broken;
    /// <summary>
    /// A trap only counts while the door is closed or locked, so an open or broken door with a trap
    /// set reports false.
    /// </summary>
    public bool IsTrapped => IsClosed && Trap != null;
    public bool IsClosed => State == DoorState.Closed || State == DoorState.Locked;
    public bool IsLocked => State == DoorState.Locked;
    public bool IsHorizontal => Orientation == DoorOrientation.Horizontal;
    public bool IsVertical => Orientation == DoorOrientation.Vertical;

    internal void SetGate(Gate Gate)
    {
      this.Gate = Gate;
    }
    internal void SetOrientation(DoorOrientation Orientation)
    {
      this.Orientation = Orientation;
    }
    internal void SetSecretBarrier(Barrier SecretBarrier)
    {
      this.SecretBarrier = SecretBarrier;
    }
    internal void SetKey(Item Key)
    {
      this.Key = Key;
    }
    internal void SetReinforced(bool Reinforced)
    {
      this.Reinforced = Reinforced;
    }
    internal void SetTrap(Trap Trap)
    {
      this.Trap = Trap;
    }
    internal void SetState(DoorState State)
    {
      this.State = State;
    }
    internal void SetSecret(bool Secret)
    {
      this.Secret = Secret;
    }

    /// <summary>
    /// Maps the orientation to the wall segment used to draw a secret door. An orientation outside
    /// the two handled values throws.
    /// </summary>
    internal WallSegment AsSegment()
    {
      switch (Orientation)
      {
        case DoorOrientation.Horizontal:
          return WallSegment.Horizontal;
        case DoorOrientation.Vertical:
          return WallSegment.Vertical;
        default:
          throw new Exception("GateOrientation not handled: " + Orientation.ToString());
      }
    }

    /// <summary>
    /// A broken secret door is named by its state rather than as secret, which matches the priority
    /// in Glyph.
    /// </summary>
    public override string ToString() => $"{(Secret && !IsBroken ? "secret" : State.ToString().ToLowerInvariant())} {Gate}";
  }
}
