/*
 * Describes a trap by its device, a trigger count and whether it is revealed, plus optional
 * trigger, press and release sequences created on demand. Size, material, weight and damage all
 * come from the device.
 */
namespace Pathos
{
  public sealed class Trap
  {
    private Trap()
    {
    }
    internal Trap(Device Device, int Triggered, bool Revealed)
    {
      this.Device = Device;
      this.Triggered = Triggered;
      this.Revealed = Revealed;
    }

    public Device Device { get; private set; }
    public int Triggered { get; private set; }
    public bool Revealed { get; private set; }
    public Sequence TriggerSequence { get; private set; }
    /// <summary>
    /// Each Insert call replaces any existing sequence with a new empty one and returns it for
    /// filling.
    /// </summary>
    public Sequence InsertTriggerSequence()
    {
      TriggerSequence = new Sequence();
      return TriggerSequence;
    }
    public Sequence PressSequence { get; private set; }
    public Sequence InsertPressSequence()
    {
      PressSequence = new Sequence();
      return PressSequence;
    }
    public Sequence ReleaseSequence { get; private set; }
    public Sequence InsertReleaseSequence()
    {
      ReleaseSequence = new Sequence();
      return ReleaseSequence;
    }

    internal Size GetSize() => Device.Size;
    internal Material GetMaterial() => Device.Material;
    internal Weight TotalWeight() => Device.Weight;
    /// <summary>
    /// Damage is one die with as many sides as the device's difficulty.
    /// </summary>
    internal Dice DamageDice() => 1.d(Device.Difficulty);

    internal void SetDevice(Device Device)
    {
      this.Device = Device;
    }
    internal void SetTriggered(int Triggered)
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.Check(Triggered >= 0, "Triggered must be zero or more.");

      this.Triggered = Triggered;
    }
    internal void SetRevealed(bool Revealed)
    {
      this.Revealed = Revealed;
    }

    public override string ToString() => $"{Device} ({Triggered})";

    /// <summary>
    /// A count of int.MaxValue is left unchanged, so a trap holding that value never counts down.
    /// Any other count drops by one.
    /// </summary>
    internal void Trigger()
    {
      if (Triggered < int.MaxValue)
        Triggered--;
    }
  }
}
