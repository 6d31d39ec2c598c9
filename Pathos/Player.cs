/*
 * Player owns an ordered list of actors and marks one as Prime, the actor currently in control.
 * The list starts with Main as Prime. SwitchActor and RemoveActor move Prime, and
 * GetAlternateActors walks round the list from just after it. Memory records are kept per map and
 * are created on demand by GetMemory. Name falls back to the prime character's name when there is
 * no handle.
 */
using System.Collections.Generic;
using System.Linq;
using Inv;

namespace Pathos
{
  public sealed partial class Player
  {
    private Player() { }
    internal Player(Adventure Adventure, string Identity, string Handle)
    {
      this.Adventure = Adventure;
      this.Identity = Identity;
      this.Handle = Handle;
      this.ActorList = new DistinctList<Actor>();
      this.MemoryList = new DistinctList<Memory>();

      Main = new Actor(this);
      ActorList.Add(Main);
      this.Prime = Main;
    }

    public Adventure Adventure { get; }
    public string Name => Handle ?? Prime.Character.Name;
    public string Identity { get; }
    public string Handle { get; }
    public Actor Main { get; }
    public Actor Prime { get; private set; }
    public IReadOnlyList<Actor> Actors => ActorList;

    internal Profile Profile { get; set; }

    public void SwitchActor(Actor Actor)
    {
      // HasActor tests ownership through the actor's Player reference; membership in the list is
      // checked only by the assertion.
      if (HasActor(Actor))
      {
        if (Assert.IsEnabled)
          Assert.Check(ActorList.Contains(Actor), "Actor must belong to this player.");

        Prime = Actor;
      }
    }
    public Actor AddActor()
    {
      var Actor = new Actor(this);
      ActorList.Add(Actor);
      return Actor;
    }
    public void RemoveActor(Actor Actor)
    {
      var ActorIndex = ActorList.IndexOf(Actor);
      ActorList.Remove(Actor);

      // When Prime is removed, the actor that now sits at its old index becomes Prime, wrapping to
      // the start. Removing index 2 of 3 leaves 2 actors, 2 % 2 = 0, so the first becomes Prime.
      // If the list empties or the actor was not listed, Prime is left as it was.
      if (Actor == Prime && ActorIndex >= 0 && ActorList.Count > 0)
        Prime = ActorList[ActorIndex % ActorList.Count];
    }
    public IEnumerable<Actor> GetActors()
    {
      return ActorList;
    }
    public bool HasActor(Actor Actor)
    {
      return Actor?.Player == this;
    }
    public int GetActorCount()
    {
      return ActorList.Count;
    }
    public bool IsAlternateActor(Actor Actor)
    {
      return HasActor(Actor) && Prime != Actor;
    }
    public IEnumerable<Actor> GetAlternateActors()
    {
      var PrimeIndex = ActorList.IndexOf(Prime);

      // Yields Count-1 actors in circular order, starting just after Prime and never reaching it.
      // With actors A, B, C and Prime B, it yields C then A.
      for (int ActorCount = ActorList.Count - 1, ActorIndex = PrimeIndex; ActorCount > 0; ActorCount--)
      {
        if (++ActorIndex >= ActorList.Count)
          ActorIndex = 0;

        var Actor = ActorList[ActorIndex];

        yield return Actor;
      }
    }
    public Memory GetMemory(Map Map)
    {
      // Asking for a memory creates and stores one, so use HasMemory to test without adding.
      var Memory = MemoryList.Find(M => M.Map == Map);

      if (Memory == null)
      {
        Memory = new Memory(Map);
        MemoryList.Add(Memory);
      }

      return Memory;
    }
    public IEnumerable<Memory> GetMemories()
    {
      return MemoryList;
    }
    public bool HasAnyMemory(Site Site)
    {
      // The maps are materialised once so Contains does not re-run the query for every memory.
      var MapArray = Site.GetMaps().ToArray();

      return MemoryList.Any(M => MapArray.Contains(M.Map));
    }
    public bool HasAnyMemory(Level Level)
    {
      var MapArray = Level.GetMaps().ToArray();

      return MemoryList.Any(M => MapArray.Contains(M.Map));
    }
    public bool HasMemory(Map Map)
    {
      return MemoryList.Exists(M => M.Map == Map);
    }
    public void RemoveMemory(Map Map)
    {
      MemoryList.RemoveAll(M => M.Map == Map);
    }
    public override string ToString()
    {
      return Handle ?? "";
    }

    private readonly DistinctList<Actor> ActorList;
    private readonly DistinctList<Memory> MemoryList;
  }
}
