/*
 * Holds a recruitment record's name, gold cost and integer duration; the indexed constructor only
 * passes the index to ManifestRecord, so every other value comes from later assignment.
 */
using Inv.Support;
using System;
using Attribute = Pathos.Attribute;

namespace Pathos
{
  public sealed class Recruitment : ManifestRecord
  {
    public string Name { get; internal set; }
    public Gold Cost { get; internal set; }
    public int Duration { get; internal set; }

    public override string ToString() => Name;

    private Recruitment()
    {
    }
    private Recruitment(int Index) : base(Index)
    {
    }
  }
}
