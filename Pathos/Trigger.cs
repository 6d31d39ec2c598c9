/*
 * A list of schedules attached to one map, area, zone or square, chosen by the constructor. Add
 * appends schedules in firing order. Check moves a clock forward and yields each schedule that has
 * come due, starting from CheckIndex and subtracting each delay, so a delay counts from the
 * previous firing. Once every schedule has fired, the trigger deletes itself from its owner.
 */
using Inv;
using Inv.Support;
namespace Pathos
{
  public sealed class Trigger
  {
    /// <summary>
    /// Public and mutable, while Schedules gives callers a read-only view of the same list.
    /// </summary>
    public readonly DistinctList<Schedule> ScheduleList;
    
    private Trigger()
    {
      this.ScheduleList = new DistinctList<Schedule>();
    }
    internal Trigger(Map Map)
      : this()
    {
      this.Map = Map;
    }
    internal Trigger(Area Area)
      : this()
    {
      this.Area = Area;
    }
    internal Trigger(Zone Zone)
      : this()
    {
      this.Zone = Zone;
    }
    internal Trigger(Square Square)
      : this()
    {
      this.Square = Square;
    }

    public Map Map { get; }
    public Area Area { get; }
    public Zone Zone { get; }
    public Square Square { get; }
    public IReadOnlyList<Schedule> Schedules
    {
      get
      {
        return ScheduleList;
      }
    }

    public Routine Add(Delay Delay, Trick Trick)
    {
      var Schedule = new Schedule(Delay, Trick);

      ScheduleList.Add(Schedule);

      return Schedule.Routine;
    }
    /// <summary>
    /// Each constructor sets just one owner, so only one branch applies.
    /// </summary>
    public void Delete()
    {
      if (Map != null)
        Map.DeleteTrigger(this);
      else if (Area != null)
        Area.DeleteTrigger(this);
      else if (Zone != null)
        Zone.DeleteTrigger(this);
      else if (Square != null)
        Square.DeleteTrigger(this);
    }
    internal string Type()
    {
      if (Map != null)
        return "map";
      else if (Area != null)
        return "area";
      else if (Zone != null)
        return "zone";
      else if (Square != null)
        return "square";
      else
        return "unknown";
    }
    public override string ToString()
    {
      return $"trigger ({ScheduleList.Select(S => S.ToString()).AsSeparatedText(", ")}) on {Type()} {Map?.Name} {Area?.Name} {Zone?.GetBoundary()} {Square?.GetAddress()}";
    }

    internal Clock CheckClock { get; private set; }
    internal int CheckIndex { get; private set; }
    internal void SetCheck(Clock Clock, int CheckIndex)
    {
      this.CheckClock = Clock;
      this.CheckIndex = CheckIndex;
    }
    /// <summary>
    /// This is a lazy iterator, so the clock step, the firing and the deletion happen only as the
    /// caller enumerates it.
    /// </summary>
    internal IEnumerable<Schedule> Check()
    {
      this.CheckClock++;

      for (var Index = this.CheckIndex; Index < this.ScheduleList.Count; Index++)
      {
        var Schedule = this.ScheduleList[Index];

        // With a clock of 5 turns and delays of 2 then 3 turns, both fire in one pass and the
        // clock ends at 0.
        if (this.CheckClock.GetTurns() >= Schedule.Delay.GetTurns())
        {
          this.CheckClock -= Schedule.Delay;
          // Recording the next unfired index makes the next call resume there instead of firing
          // earlier schedules again.
          this.CheckIndex = Index + 1;

          yield return Schedule;
        }
        else
        {
          break;
        }
      }

      // This runs only when enumeration reaches the end; an empty schedule list also deletes the
      // trigger.
      if (this.CheckIndex >= this.ScheduleList.Count)
        this.Delete();
    }
  }
}
