/*
 * Attaches scripted behavior to game events. A Script holds one Condition per ConditionType, and
 * each Condition owns a Sequence. A Sequence lists Routines, each a trick with an optional
 * character, source and target, plus recorded Junctures. Routines are created through Sequence.Add
 * and configured with chaining setters, and a routine turns into an Interaction built from
 * whichever of its squares are set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed class Script
  {
    internal Script()
    {
      // Filling at construction gives every condition type its own Condition, so the indexer and
      // named properties have a value from the start.
      this.ConditionArray = new Inv.EnumArray<ConditionType, Condition>();
      ConditionArray.Fill(T => new Condition(T));
    }

    public Condition this[ConditionType Type] => ConditionArray[Type];
    public Condition Killed => ConditionArray[ConditionType.Killed];
    public Condition TurnedHostile => ConditionArray[ConditionType.TurnedHostile];
    public Condition TurnedFriendly => ConditionArray[ConditionType.TurnedFriendly];

    public IEnumerable<Condition> GetConditions()
    {
      return ConditionArray;
    }

    private readonly Inv.EnumArray<ConditionType, Condition> ConditionArray;
  }

  public sealed class Condition
  {
    private Condition()
    {
    }
    internal Condition(ConditionType Type) : this()
    {
      this.Type = Type;
      this.Sequence = new Sequence();
    }

    public ConditionType Type { get; }
    public Sequence Sequence { get; }

    public override string ToString() => $"{Type} = {Sequence}";
  }

  public sealed class Sequence
  {
    internal Sequence()
    {
      this.RoutineList = new Inv.DistinctList<Routine>();
      this.JunctureList = new Inv.DistinctList<Juncture>();
    }

    public IReadOnlyList<Routine> Routines => RoutineList;
    public IReadOnlyList<Juncture> Junctures => JunctureList;
    public bool IsSet => Routines.Count > 0 || Junctures.Count > 0;
    /// <summary>
    /// Returns the new routine so callers can chain SetCharacter, SetSource and SetTarget on it.
    /// </summary>
    public Routine Add(Trick Trick)
    {
      var Routine = new Routine(Trick);
      RoutineList.Add(Routine);
      return Routine;
    }
    /// <summary>
    /// Under asserts, a null or already recorded juncture is rejected, and Remove asserts the
    /// opposite.
    /// </summary>
    public void Add(Juncture Juncture)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Juncture, nameof(Juncture));
        Inv.Assert.Check(!JunctureList.Contains(Juncture), "Juncture is already recorded.");
      }

      JunctureList.Add(Juncture);
    }
    public void Remove(Juncture Juncture)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Juncture, nameof(Juncture));
        Inv.Assert.Check(JunctureList.Contains(Juncture), "Juncture is not already recorded.");
      }

      JunctureList.Remove(Juncture);
    }

    /// <summary>
    /// Only routines appear in the text, not junctures. The ?? turns a null result from the helper
    /// into empty text.
    /// </summary>
    public override string ToString() => Inv.Support.StringHelper.AsSeparatedText(RoutineList.Select(R => R.ToString()), " | ") ?? "";

    private readonly Inv.DistinctList<Routine> RoutineList;
    private readonly Inv.DistinctList<Juncture> JunctureList;
  }

  public sealed class Routine
  {
    private Routine()
    {
    }
    internal Routine(Trick Trick)
    {
      this.Trick = Trick;
    }

    public Trick Trick { get; }
    public Character Character { get; private set; }
    public Square Source { get; private set; }
    public Square Target { get; private set; }

    public Routine SetCharacter(Character Character)
    {
      this.Character = Character;
      return this;
    }
    public Routine SetSource(Square Source)
    {
      this.Source = Source;
      return this;
    }
    public Routine SetTarget(Square Target)
    {
      this.Target = Target;
      return this;
    }

    public override string ToString()
    {
      return $"{Trick} ({Trick.Name}) {$" = {Character?.ToString()}".Trim()} {$"{Source?.GetAddress()} -> {Target?.GetAddress()}".Trim()}".Trim();
    }

    /// <summary>
    /// Falls back to the interacting character when no character was set. It picks the Interaction
    /// form from the squares: none set, target only, or a source together with the target and the
    /// target's occupant.
    /// </summary>
    internal Interaction NewInteraction(Character InteractCharacter)
    {
      if (Source == null && Target == null)
        return new Interaction(Character ?? InteractCharacter, null);
      else if (Source == null)
        return new Interaction(Character ?? InteractCharacter, Target, null);
      else
        return new Interaction(Source, Character ?? InteractCharacter, null, null, Target, Target.Character, null, null);
    }
  }
}
