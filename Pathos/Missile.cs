/*
 * Immutable pair of an item and an integer frequency. ToString prints, for example, frequency 3 as
 * "3 -> " followed by the item's name, so Item must be non-null there.
 */
using Inv.Support;
using System;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Missile
  {
    public int Frequency { get; }
    public Item Item { get; }

    public override string ToString() => $"{Frequency} -> {Item.Name}";

    internal Missile(int Frequency, Item Item)
    {
      this.Frequency = Frequency;
      this.Item = Item;
    }

    private Missile()
    {
    }
  }
}
