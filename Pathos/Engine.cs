/*
 * Runs the game engine: it sets up the shared subsystems, creates, places and removes player
 * actors, advances the world one turn at a time, and applies level and terrain changes. Every
 * subsystem built in the constructor gets this engine, so they all share one Manifest and
 * Adventure. Process is the turn loop. It handles idle actors, then idle non-actor characters,
 * then every-10-turn ambient effects for busy actors, then upkeep for each character on an active
 * map, then scheduled routines. It ends with Adventure.NextTurn. GainExperience and LoseExperience
 * move a character across level thresholds and keep challenge, talents, attributes and skills
 * consistent when the entity changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv;

namespace Pathos
{
  internal sealed partial class Engine
  {
    /// <summary>
    /// Builds each subsystem with a reference back to this engine. The Adventure is made from the
    /// manifest and then given its Engine link, so it can reach the engine once construction
    /// finishes. Realtime mode starts off.
    /// </summary>
    internal Engine(Manifest Manifest)
    {
      this.Manifest = Manifest;
      this.Story = new Story(this);
      this.Journal = new Journal(this);
      this.Chat = new Chat(this);
      this.Generator = new Generator(this);
      this.Director = new Director(this);
      this.Reactor = new Reactor(this);
      this.Adventure = new Adventure(Manifest);
      Adventure.Engine = this;
      this.IsRealtime = false;
      this.PropertyLookup = new PropertyLookup(Manifest.Properties);
      // Counts the manifest entities flagged as encounters once, at construction.
      this.EncounterCount = Manifest.Entities.List.Count(E => E.IsEncounter);
    }

    internal Manifest Manifest { get; }
    internal Adventure Adventure { get; private set; }

    internal Generator Generator { get; }
    internal Journal Journal { get; }
    internal Chat Chat { get; }
    internal Story Story { get; }
    internal bool SuppressMasterMode { get; set; }
    /// <summary>
    /// When set, Process drains nutrition from idle actors with compromised metabolism. It also
    /// charges one nutrition for each life or mana point an actor recovers, and runs the periodic
    /// checks for idle characters every 60 turns.
    /// </summary>
    internal bool IsRealtime { get; set; }
    internal PropertyLookup PropertyLookup { get; }
    internal int EncounterCount { get; }

    /// <summary>
    /// Rewinds and replays the adventure's shuffle so regeneration is deterministic. It then clears
    /// the actor's inventory, knowledge and skills, rerolls the base attributes and regenerates the
    /// rest of the character. The first carried character egg is captured before the inventory dump
    /// and given back afterwards, so a hatchable pet survives the reroll.
    /// </summary>
    internal void RerollActor(Actor Actor)
    {
      // start from the beginning of the entropy stream.
      this.Adventure.ReverseShuffle();

      // start reprocessing the generation logic.
      this.Adventure.PrepareShuffle();

      // actually commit the generation logic.
      this.Adventure.CommitShuffle();

      // preserve the player eggs.
      var PlayerEgg = Actor.Character.Inventory.GetCarriedAssets().Where(A => A.IsCharacterEgg()).FirstOrDefault();

      // metamagic will destroy the carried assets.
      Actor.Character.Inventory.Dump();

      // reroll needs to reveal the story in chronological order and be deterministic with the shuffle commits.
      Actor.Character.Knowledge.Dump();

      // metamagic might need to preserve the player skills.
      Actor.Character.DumpSkills();

      // roll the basic attributes first.
      Actor.Conduct.Reroll();

      // then roll the rest of the character.
      GenerateActor(Actor);

      // reinstate the player eggs.
      if (PlayerEgg != null)
        GainCarriedAsset(Actor.Character, PlayerEgg);

      // metamagic will recalculate.
      Actor.Conduct.Starting();
    }
    /// <summary>
    /// Takes each of the player's actors, and their active allies, off the maps before the player
    /// is removed from the adventure's player list.
    /// </summary>
    internal void ExitPlayer(Player Player)
    {
      foreach (var Actor in Player.GetActors())
        ExitActor(Actor);

      this.Adventure.PlayerList.Remove(Player);
    }
    /// <summary>
    /// Moving to a null square takes the character off its map. Allies that are not active are left
    /// where they are.
    /// </summary>
    internal void ExitActor(Actor Actor)
    {
      // take player off the maps.
      MoveCharacter(Actor.Character, null);

      if (Actor.Character.Party != null)
      {
        // remove the companions from the maps too.
        foreach (var Ally in Actor.Character.Party.GetAllies().Where(A => A.IsActive()))
          MoveCharacter(Ally.Character, null);
      }
    }
    /// <summary>
    /// Builds the actor's character from the hero's name, gender, entity, special, class and glyph,
    /// then runs the rest of generation. A pet is added only if companions are allowed, the hero
    /// has one and an entity can be resolved for it. Conduct.Starting runs last, after any pet egg
    /// is already in the inventory.
    /// </summary>
    internal void CreateActor(Actor Actor, Hero Hero, bool WithoutCompanions)
    {
      // player character share the same entropy seed.
      var Character = new Character(Actor);
      Actor.SetCharacter(Character);
      Character.SetName(Hero.GetName());
      Character.SetGender(Hero.Gender);
      Character.SetEntity(Hero.Entity);
      Character.SetSpecial(Hero.Special);
      Character.SetClass(Hero.Class);
      Character.SetNeutral(true);
      Character.SetGlyph(Hero.GetGlyph());

      GenerateActor(Actor);

      if (!WithoutCompanions && Hero.Pet != null)
      {
        var PlayerPet = Hero.Pet;

        var PetEgg = Manifest.Companions.Eggs.GetRandomOrNull();
        // The pet's own entity wins. Otherwise the hatchling of a random companion egg is used,
        // and if neither exists no pet is made.
        var PetEntity = PlayerPet.Entity ?? PetEgg?.Hatchling;
        if (PetEntity != null)
        {
          // The ally is not tied to any actor; it is generated with no class and joins a party led
          // by the new character.
          var Ally = new Character((Actor)null);
          Ally.SetName(PlayerPet.GetName());
          Ally.SetEntity(PetEntity);
          Ally.SetClass(null);
          // Gender falls back in order: the pet's set gender, then a random gender of its entity,
          // then a random recognised manifest gender, then the manifest's first gender.
          Ally.SetGender(PlayerPet.Gender ?? RandomSupport.GetRandom(PetEntity.Genders) ?? Manifest.Genders.List.Where(G => G.Recognised).GetRandomOrNull() ?? Manifest.Genders.First);
          Ally.SetNeutral(true);
          Ally.SetGlyph(PlayerPet.CustomGlyph ?? PetEntity?.Glyph ?? PlayerPet.EggItem?.Glyph);

          this.Generator.GenerateCharacter(null, Ally);
          Character.Party = this.Generator.NewParty(Character);
          // The ally joins at Clock.Zero with no delay and the Follow tactic.
          Character.Party.AddAlly(Ally, Clock.Zero, Delay.Zero, Tactic.Follow);

          if (PlayerPet.EggItem != null)
          {
            // A dormant ally is skipped by both character passes in Process, so the pet inside the
            // egg takes no actions and gets no upkeep until it is no longer dormant.
            Ally.SetDormant(true);

            // we do not validate that the start-up assets will fit in the player inventory, because the modder should know what they are doing!
            var Egg = new Asset(PlayerPet.EggItem, Manifest.Sanctities.GetBest(), 1, null);
            Egg.SetEgg(PetEgg);
            Egg.SetDivined();
            Egg.SetCharacter(Ally);

            GainCarriedAsset(Character, Egg);
          }
        }
      }

      Actor.Conduct.Starting();
    }
    /// <summary>
    /// Registers a player under the given identity and the hero's name, then builds only its Prime
    /// actor from the hero.
    /// </summary>
    internal Player CreatePlayer(string Identity, Hero Hero, bool WithoutCompanions)
    {
      var Player = this.Adventure.AddPlayer(Identity, Hero.Name);

      this.CreateActor(Player.Prime, Hero, WithoutCompanions);

      return Player;
    }
    /// <summary>
    /// Places the actor on the given square if it can be entered. Otherwise it runs a concentric
    /// search (extent 20) for an enterable square and throws if none is found.
    /// </summary>
    internal void StartActor(Actor Actor, Square Square)
    {
      // walk the square in an expanding search pattern to find a square that can actually summon and enter.
      var Character = Actor.Character;
      var CharacterPropertySet = GetPropertySet(Character);

      var StartSquare = Square;

      if (!CanEnter(StartSquare, Character, CharacterPropertySet))
      {
        StartSquare = ConcentricFindSquare(Square, 20, S => CanEnter(S, Character, CharacterPropertySet));

        if (StartSquare == null)
          throw new Exception("Could not find start square for all actors.");
      }

      MoveCharacter(Character, StartSquare);

      if (Character.Party != null)
      {
        // manually walk any allies because they are being forcibly teleported.
        foreach (var Ally in Character.Party.GetAllies().Where(A => A.IsActive()))
        {
          // This ally search passes no predicate, so the ally square is not checked with CanEnter.
          // An ally with no square found is removed from the party rather than left off the map.
          var AllySquare = ConcentricFindSquare(Character.Square, 10, null);
          if (AllySquare != null)
            MoveCharacter(Ally.Character, AllySquare);
          else
            Character.Party.RemoveAlly(Ally.Character);
        }
      }
    }
    /// <summary>
    /// Every actor of the player starts from the same requested square; the search in StartActor
    /// spreads them out when that square is taken or cannot be entered.
    /// </summary>
    internal void StartPlayer(Player Player, Square Square)
    {
      foreach (var Actor in Player.GetActors())
        StartActor(Actor, Square);
    }
    /// <summary>
    /// Advances the world by one turn. It returns true if anything happened this turn, such as a
    /// command run, a light going out, a stat change or an effect applied.
    /// </summary>
    internal bool Process()
    {
      var Result = false;

      // Actors act first. The map pass below skips them through IsActor, so no character runs its
      // command twice in a turn.
      foreach (var Actor in this.Adventure.GetActors())
        ProcessCharacter(Actor.Character, ref Result);

      // The same active map array is used by both map passes; its entries may be null.
      var ActiveMapArray = this.Adventure.GetActiveMapArray();

      foreach (var ActiveMap in ActiveMapArray)
      {
        if (ActiveMap != null)
        {
          // iterate the array copy, because actors can transition maps while processing.
          foreach (var MapCharacter in ActiveMap.GetCharacterArray())
          {
            if (!MapCharacter.Dormant && !IsActor(MapCharacter))
              ProcessCharacter(MapCharacter, ref Result);
          }
        }
      }

      // The turn count is read once, before NextTurn at the end, so every modulo check in this
      // call tests the same turn.
      var ClockTurns = this.Adventure.Clock.GetTurns();

      // progressive ambient systems.
      if (ClockTurns % 10 == 0)
      {
        foreach (var Actor in this.Adventure.GetActors())
        {
          var ActorCharacter = Actor.Character;

          if (!ActorCharacter.Deceased && IsBusy(ActorCharacter))
          {
            /// AMBIENT LIGHT PROCESSING
            var Light = ActorCharacter?.GetLightAsset();
            if (Light != null && Light.Light != null && Light.Light.On && Light.Charges != null && Light.Charges.Remaining > 0)
            {
              // A cursed lamp has a 1-in-4 chance to lose 2 charges, or just 1 when only 1 is
              // left, so this step can go no lower than 0. If that roll misses, it falls through
              // to the next branch.
              if (Light.IsCursed() && RandomSupport.Hit(Chance.OneIn4))
              {
                // faster burnout due to cursed lamp.
                Light.Charges.Remaining -= Light.Charges.Remaining > 1 ? 2 : 1;
              }
              else if (!Light.IsBlessed() || !RandomSupport.Hit(Chance.OneIn4))
              {
                // blessed lamps burn out slower.
                Light.Charges.Remaining -= 1;
              }

              // An exhausted light becomes appraised and is switched off.
              if (Light.Charges.Remaining <= 0)
              {
                Light.SetAppraised();

                Light.Light.Set(false);
                Result = true;
              }
            }

            /// SPAWN MONSTERS WANDERING IN FROM THE BORDER
            var ActorMap = Actor.Map;
            // Sealed maps never get wandering spawns.
            if (ActorMap != null && !ActorMap.Sealed)
            {
              var ActorStanding = ActorCharacter.Karma.Standing;

              // Inspire aggression lowers the modifier by 10, and the karma standing adds its own
              // spawn modifier.
              var StandingModifier = (this.PropertyLookup.InspireAggression.Found(GetPropertySet(ActorCharacter)) ? -10 : 0) + (ActorStanding?.SpawnModifier ?? 0);

              var ActorSquare = Actor.Square;
              var MaximumDifficulty = this.Generator.MaximumDifficulty(ActorSquare);
              // The chance is 1 in max(20 − M, 71 − D/2 + M). For example, with M = 0 and D = 40
              // that is max(20, 51), so 1 in 51. With M = −10 it becomes max(30, 41), so 1 in 41.
              if (RandomSupport.Hit(Chance.OneIn(Math.Max(20 - StandingModifier, 71 - MaximumDifficulty / 2 + StandingModifier)))) // if challenge is higher in this map, more likely to spawn something.
              {
                var ActorZone = Actor.Zone;
                // Candidate zones come from the actor zone's area when there is one, otherwise
                // from the whole map.
                var ZoneArray = (ActorZone?.Area?.Zones ?? ActorMap.Zones);

                var SpawnableZones = ZoneArray.Where(Z => Z != ActorZone && !Z.IsSpawnRestricted()).ToList();

                // If no other unrestricted zone exists, this picks a random map zone not near the
                // actor's square, or failing that the actor's own zone.
                var SpawnZone = SpawnableZones.GetRandomOrNull() ?? ActorMap.Zones.Except(ActorSquare.GetVicinityZones(1)).GetRandomOrNull() ?? ActorZone;

                // Tries zones until one has an enterable square. A zone with none is dropped and
                // another is drawn. When the fallback zone fails, the candidate list is already
                // empty, so the loop ends without a spawn.
                while (SpawnZone != null)
                {
                  var SpawnSquare = SpawnZone.Squares.Where(S => CanEnter(S)).GetRandomOrNull();
                  if (SpawnSquare != null)
                  {
                    this.Generator.PlaceRandomCharacter(SpawnSquare);

                    // The placed character is read back from the square, and a null result is
                    // allowed for.
                    var SpawnCharacter = SpawnSquare.Character;

                    // new spawned character has actions to process, but next turn if the spawned character was faster than the active actor or if squares were jammed.
                    if (SpawnCharacter != null && !IsBusy(SpawnCharacter))
                      SetBusy(SpawnCharacter, GetMoveDelay(SpawnCharacter));

                    break;
                  }

                  SpawnableZones.Remove(SpawnZone);

                  SpawnZone = SpawnableZones.GetRandomOrNull();
                }
              }
            }
          }
        }
      }

      // Second pass: upkeep for each non-dormant character on an active map, actors included.
      foreach (var ActiveMap in ActiveMapArray)
      {
        if (ActiveMap != null)
        {
          // iterate the array copy, because actors can transition maps while processing.
          foreach (var MapCharacter in ActiveMap.GetCharacterArray())
          {
            if (!MapCharacter.Dormant)
            {
              // The dead character is taken off the map here and skipped for the rest of this
              // pass.
              if (MapCharacter.Deceased)
              {
                // A dead character that still occupies its square is moved off it. Otherwise it is
                // only dropped from the map's list.
                if (MapCharacter.Square != null && MapCharacter.Square.Character == MapCharacter)
                  MapCharacter.Move(null);
                else
                  ActiveMap.RemoveCharacter(MapCharacter);

                continue;
              }

              // Busy state, property set and action delay are captured once here and used for the
              // rest of this character's upkeep, even if effects below change them.
              var MapCharacterActor = IsActor(MapCharacter);

              var MapCharacterBusy = IsBusy(MapCharacter);

              var PropertySet = GetPropertySet(MapCharacter);

              // The action delay in turns scales the recovery periods and sets how often the
              // periodic checks run.
              var ActionDelay = GetActionDelay(MapCharacter).GetTurns();

              UnstuckCharacter(MapCharacter);

              // The holder strikes the engulfed character on turns divisible by the holder's move
              // delay. For example, a delay of 4 turns strikes on turns 4, 8 and 12. This happens
              // only if the holder's entity has an engulf.
              if (MapCharacter.IsEngulfed())
              {
                var Holder = MapCharacter.GetStuck().HoldingCharacter;

                var HolderLegAgility = GetMoveDelay(Holder);

                if (ClockTurns % HolderLegAgility.GetTurns() == 0)
                {
                  var HolderEntity = Holder.GetEntity();
                  if (HolderEntity.HasEngulf())
                    ApplyStrike(new Interaction(Holder, MapCharacter, null), HolderLegAgility, HolderEntity.Engulf.Strike, 1, HolderEntity.Engulf.Apply.Effects);
                }
              }

              if (MapCharacter.Stomach != null && MapCharacter.Stomach.Consumed != null && !MapCharacter.Stomach.Consumed.IsEngulfedBy(MapCharacter))
              {
                // artifact (or character) was removed from the stomach without the engaging character knowing.
                MapCharacter.Stomach.SetConsumed(null);
              }

              // Transients are removed once the clock is strictly past their end.
              foreach (var Transient in MapCharacter.GetTransients())
              {
                if (this.Adventure.Clock > Transient.End)
                {
                  RemoveTransient(null, MapCharacter, Transient.Property);
                  Result = true;
                }
              }

              /// MOBILE PROCESSING
              if (MapCharacterActor && !MapCharacter.Deceased)
              {
                // Only actors lose nutrition: busy ones, or idle ones in realtime with compromised
                // metabolism, every NutritionConsumptionRate turns.
                if (MapCharacterBusy || (IsRealtime && this.PropertyLookup.CompromisedMetabolism.Found(PropertySet)))
                {
                  if (ClockTurns % NutritionConsumptionRate(MapCharacter) == 0)
                  {
                    // Depletion starts at 1. A busy actor loses 1 more when encumbrance consumes
                    // nutrition, plus 1 for each increased metabolism. For example, encumbered
                    // with two increased metabolisms gives −4.
                    int Deplete = -1;

                    if (MapCharacterBusy)
                    {
                      var MapCharacterEncumbrance = GetEncumbrance(MapCharacter);
                      if (MapCharacterEncumbrance.NutritionConsumption)
                        Deplete--;

                      Deplete -= this.PropertyLookup.IncreasedMetabolism.Count(PropertySet);
                    }

                    NutritionCharacter(MapCharacter, Deplete); // warning: this can trigger starvation with nutrition item transactions.
                    Result = true;

                    if (MapCharacter.Nutrition.Score <= StarvationThreshold(MapCharacter))
                    {
                      KillCharacter(null, MapCharacter, "starvation");
                      // Skipping the rest stops recovery and symptoms from being applied to a
                      // character that has just starved.
                      continue; // warning: critical to this algorithm.
                    }
                  }
                }
              }

              /// LIFE RECOVERY
              var Life = MapCharacter.GetLife();
              if (!Life.IsFull())
              {
                // The period is rate × action delay. For example, rate 5 with delay 2 gives +1
                // life every 10 turns. A zero or negative period turns recovery off.
                var LifeRecovery = LifeRecoveryRate(MapCharacter, PropertySet) * ActionDelay;
                if (LifeRecovery > 0)
                {
                  if (ClockTurns % LifeRecovery == 0)
                  {
                    Life.Increment(1);

                    if (IsRealtime && MapCharacterActor)
                      NutritionCharacter(MapCharacter, -1);

                    // Reaching full life ends any recovery rest.
                    if (Life.IsFull())
                      EndRecoveryRest(MapCharacter);

                    Result = true;
                  }
                }
              }

              /// MANA RECOVERY
              var Mana = MapCharacter.GetMana();
              if (!Mana.IsFull())
              {
                // Mana recovers the same way as life: +1 per period, nutrition cost in realtime,
                // and rest ends when full.
                var ManaRecovery = ManaRecoveryRate(MapCharacter, PropertySet) * ActionDelay;
                if (ManaRecovery > 0)
                {
                  if (ClockTurns % ManaRecovery == 0)
                  {
                    Mana.Increment(1);

                    if (IsRealtime && MapCharacterActor)
                      NutritionCharacter(MapCharacter, -1);

                    if (Mana.IsFull())
                      EndRecoveryRest(MapCharacter);

                    Result = true;
                  }
                }
              }

              // The && binds tighter than ||. Busy characters run these checks every ActionDelay
              // turns; idle ones run them only in realtime, every 60 turns.
              if (MapCharacterBusy && ClockTurns % ActionDelay == 0 || !MapCharacterBusy && (IsRealtime && ClockTurns % 60 == 0))
              {
                /// PLAYER QUARREL AND RECONCILE
                foreach (var ActiveActor in this.Adventure.GetActors())
                {
                  var ActiveCharacter = ActiveActor.Character;

                  // An actor's ally is checked against that actor's party, and may leave once its
                  // term has expired.
                  if (ActiveCharacter != MapCharacter && ActiveCharacter.IsAllied(MapCharacter))
                    ProcessAllyLoyalty(ActiveCharacter, MapCharacter);
                }

                /// KARMA symptomology.
                var CharacterStanding = MapCharacter.Karma.Standing;

                // Karma symptoms need the character to be non-inediate and conscious; appetite
                // symptoms below use the same gates.
                if (CharacterStanding?.Symptom != null && RandomSupport.Hit(CharacterStanding.Symptom.Chance) && !MapCharacter.IsInediate() && !this.PropertyLookup.Unconscious.Found(PropertySet))
                {
                  ApplyEffects(new Interaction(MapCharacter), CharacterStanding.Symptom.Apply.Effects);
                  Result = true;
                }

                /// NUTRITION symptomology.
                var CharacterAppetite = MapCharacter.Nutrition.Appetite;

                if (CharacterAppetite?.Symptom != null && RandomSupport.Hit(CharacterAppetite.Symptom.Chance) && !MapCharacter.IsInediate() && !this.PropertyLookup.Unconscious.Found(PropertySet))
                {
                  ApplyEffects(new Interaction(MapCharacter), CharacterAppetite.Symptom.Apply.Effects);
                  Result = true;
                }

                /// AFFLICTION symptomology.
                var CharacterAffliction = MapCharacter.Affliction;
                if (CharacterAffliction != null)
                {
                  var Symptom = CharacterAffliction.Symptom;
                  // Affliction symptoms skip the inediate and unconscious gates, and their
                  // interaction carries the affliction's name.
                  if (Symptom != null && RandomSupport.Hit(Symptom.Chance))
                    ApplyEffects(new Interaction(MapCharacter, CharacterAffliction.Name), Symptom.Apply.Effects);
                }

                /// PUNISHMENT TRANSIENT PROPERTIES
                var CharacterPunishment = MapCharacter.Punishment;
                if (CharacterPunishment != null && CharacterPunishment.Bouts != null)
                {
                  // On a 1-in-85 roll, a punishment bout the character does not already have is
                  // chosen. The actor is interrupted and it lasts 1d20+5 turns, from 6 to 25.
                  if (RandomSupport.Hit(Chance.OneIn85))
                  {
                    var Bout = CharacterPunishment.Bouts.Except(this.Manifest.Properties.GetProperties(PropertySet)).GetRandomOrNull();

                    if (Bout != null)
                    {
                      ActorInterrupt(MapCharacter);

                      ExtendTransient(null, MapCharacter, Bout, 1.d20() + 5);

                      Result = true;
                    }
                  }
                }

                /// PROPERTY SYMPTOMOLOGY
                foreach (var PropertySymptom in this.PropertyLookup.Symptom.Scan(PropertySet, P => RandomSupport.Hit(P.Symptom.Chance)))
                {
                  ApplyEffects(new Interaction(MapCharacter), PropertySymptom.Symptom.Apply.Effects);
                  Result = true;
                }

                /// PASSIVE SEARCHING
                if (this.PropertyLookup.PassiveSearching.Found(PropertySet, P => RandomSupport.Hit(P.SearchChance)) && !this.PropertyLookup.Motionless.Found(PropertySet))
                {
                  bool Searched = false;

                  foreach (var CharacterSearchSquare in MapCharacter.Square.GetAroundSquares(1))
                  {
                    if (SearchSquare(MapCharacter, CharacterSearchSquare))
                      Searched = true;
                  }

                  if (Searched)
                  {
                    ConductCount(MapCharacter, C => C.Searches);

                    ActorInterrupt(MapCharacter);

                    Result = true;
                  }
                }

                /// SPATIAL TELEPORTING
                if (this.PropertyLookup.SpatialTeleporting.Found(PropertySet, P => RandomSupport.Hit(P.TeleportChance)) && !this.PropertyLookup.SpatialAnchoring.Found(PropertySet) && !this.PropertyLookup.Unconscious.Found(MapCharacter.AcquiredTalentSet))
                {
                  var TeleportSquare = RandomTeleportCharacterSquare(MapCharacter.Square.Map, MapCharacter.Square, MapCharacter);

                  if (TeleportSquare != null)
                  {
                    TeleportCharacter(MapCharacter, TeleportSquare, false);
                    Result = true;
                  }
                }

                /// CORPOREAL POLYMORPHING
                if (this.PropertyLookup.CorporealPolymorphing.Found(PropertySet, P => RandomSupport.Hit(P.PolymorphChance)) && !PolymorphBlocking(PropertySet))
                {
                  // The roll still counts as activity even when an animated character is not
                  // polymorphed.
                  if (!MapCharacter.IsAnimated()) // prevents de-sync of animate effect and substance.
                    PolymorphCharacter(MapCharacter, null);

                  Result = true;
                }
              }
            }
          }
        }
      }

      /// SCHEDULE ROUTINES
      foreach (var Actor in this.Adventure.GetActors())
      {
        foreach (var Trigger in Actor.GetTriggers())
        {
          foreach (var Schedule in Trigger.Check())
          {
            var Interaction = Schedule.Routine.NewInteraction(Actor.Character);
            this.ApplyEffects(Interaction, Schedule.Routine.Trick.Apply.Effects);

            Result = true;
          }
        }
      }

      // Clock needs:
      // - no undo. clock is the nuclear timeline, it keeps rolling.
      // - idempotent. no different in behaviour if on the same turn or after turn processing.
      this.Adventure.NextTurn();

      return Result;
    }

    private readonly Director Director;
    private readonly Reactor Reactor;

    /// <summary>
    /// Acts only for living, idle characters. A motionless one just passes an action delay. If the
    /// ejection check fails, the character is not interrupted. Otherwise an actor's target is
    /// interrupted and its pending decision cancelled. If the character is still alive and idle
    /// afterwards, its queued command runs through the Director.
    /// </summary>
    private void ProcessCharacter(Character Character, ref bool Result)
    {
      bool Processed = true;

      if (!Character.Deceased && !IsBusy(Character))
      {
        var PropertySet = GetPropertySet(Character);

        // can't do anything if motionless.
        if (this.PropertyLookup.Motionless.Found(PropertySet))
          SetBusy(Character, GetActionDelay(Character)); // pass-go.
        else if (!CheckEjection(Character, PropertySet))
          Processed = false;

        if (Processed)
        {
          IfActor(Character, Actor =>
          {
            Actor.Target.Interrupt();
            Actor.Character.Decision.Cancel();
          });
        }

        // command can be busy or non-busy.
        if (!Character.Deceased && !IsBusy(Character))
        {
          var Command = Character.Decision.GetCommand();
          if (Command != null)
          {
            this.Director.Execute(Character, Command);

            Result = true;
          }
        }
      }
    }
    /// <summary>
    /// An expired ally has a 1-in-85 chance on each check to be dismissed.
    /// </summary>
    private void ProcessAllyLoyalty(Character PlayerCharacter, Character OtherCharacter)
    {
      if (PlayerCharacter.Party != null)
      {
        var AlliedNPC = PlayerCharacter.Party.GetAlly(OtherCharacter);
        if (AlliedNPC != null)
        {
          if (AlliedNPC.IsExpired(this.Adventure.Clock))
          {
            if (RandomSupport.Hit(Chance.OneIn85))
              DismissAlly(OtherCharacter);
          }
        }
      }
    }
    /// <summary>
    /// Adds the experience, then levels up as many times as the thresholds allow, up to the level
    /// cap. Before each level gain, challenge grows by challenge / level. For example, challenge 30
    /// at level 3 becomes 40 at level 4. Audible, journal, talent and entity updates run only if
    /// the level changed.
    /// </summary>
    internal void GainExperience(Character Character, int Experience)
    {
      Character.SetExperience(Character.Experience + Experience);

      var CurrentLevel = Character.Level;

      while (Character.Level < this.Manifest.Levelling.LevelCap && Character.Experience >= this.Manifest.Levelling.GetExperienceEntry(Character.Level + 1))
      {
        // higher level begets higher challenge.
        if (Character.Level > 0)
          Character.SetChallenge(Character.Challenge + Character.Challenge / Character.Level);

        // level up!
        Character.SetLevel(Character.Level + 1);

        this.Generator.AdvanceLevel(Character, true);
      }

      if (Character.Level != CurrentLevel)
      {
        if (IsActor(Character))
          this.Story.Emitting(Character.Square, this.Manifest.Levelling.GainLevelSonic, Audibility: 1);

        if (IsActorAllied(Character))
        {
          this.Journal.AdvanceLevel(Character, Character.Level);

          // On characters that level up past 1, they should get both their level 1 talents and their level up talents.
          var ActorClass = Character.GetClass();

          if (ActorClass != null)
          {
            // Feats from just above the old level up to the new level inclusive are granted.
            // Talents and resistances the entity or special already start with are not repeated; a
            // null special counts as not having them.
            foreach (var Feat in ActorClass.Feats.Where(F => F.Level > CurrentLevel && F.Level <= Character.Level))
            {
              foreach (var Talent in Feat.Talents)
              {
                if (!Character.Entity.Startup.Talents.Contains(Talent))
                {
                  if (Character.Special?.Startup.Talents.Contains(Talent) != true)
                    this.Journal.GainTalent(Character, Talent);
                }
              }

              foreach (var Resistance in Feat.Resistances)
              {
                if (!Character.Entity.Startup.Resistances.Contains(Resistance))
                {
                  if (Character.Special?.Startup.Resistances.Contains(Resistance) != true)
                    this.Journal.StateResistance(Character, Resistance, 100);
                }
              }
            }
          }
        }

        var BeforeEntity = Character.Entity;

        // CheckEntity may swap the character's entity for its new level; the changes below apply
        // only when it does.
        CheckEntity(Character);

        var AfterEntity = Character.Entity;

        if (BeforeEntity != AfterEntity)
        {
          // Rescales challenge from the new entity. For example, entity challenge 20 at level 5
          // with the character at level 8 gives 20 + 3 × (20 / 5) = 32.
          Character.SetChallenge(AfterEntity.Challenge + (Character.Level - AfterEntity.Level) * (AfterEntity.Challenge / AfterEntity.Level));

          foreach (var Attribute in this.Manifest.Attributes.List)
          {
            var Score = Character.CurrentForm[Attribute];
            var BeforeDefault = BeforeEntity.DefaultForm[Attribute];
            var AfterDefault = AfterEntity.DefaultForm[Attribute];

            // Only attributes below the new default are shifted, keeping their offset from the old
            // default. For example, old default 10, new default 14 and score 12 becomes 16. The
            // result is capped at the entity's limit, and the maximum is raised to match.
            if (Score.Score < AfterDefault.Score)
            {
              var Limit = AfterEntity.LimitForm[Attribute];

              var Difference = Score.Score - BeforeDefault.Score;

              Score.Score = AfterDefault.Score + Difference;

              if (Score.Score > Limit.Score)
                Score.Score = Limit.Score;

              var MaximumScore = Character.MaximumForm[Attribute];
              if (Score.Score > MaximumScore.Score)
                MaximumScore.Score = Score.Score;
            }
          }

          // Skills that only the new entity starts with are guaranteed at least the first
          // qualification.
          foreach (var Skill in AfterEntity.Startup.GetSkills().Except(BeforeEntity.Startup.GetSkills()))
          {
            var Competency = Character.ForceCompetency(Skill);
            if (Competency.Rating < this.Manifest.Qualifications.First.Rating)
              Competency.Set(this.Manifest.Qualifications.First);
          }
        }
      }
    }
    /// <summary>
    /// Mirrors GainExperience. It drops levels while experience is below the current level's
    /// threshold, never below level 1. Challenge shrinks by challenge / level before each
    /// regression, for example 40 at level 4 becomes 30.
    /// </summary>
    internal void LoseExperience(Character Character, int Experience)
    {
      Character.SetExperience(Character.Experience - Experience);

      var CurrentLevel = Character.Level;

      while (Character.Level > 1 && Character.Experience < this.Manifest.Levelling.GetExperienceEntry(Character.Level))
      {
        // lower level reduces the challenge.
        if (Character.Level > 0)
          Character.SetChallenge(Character.Challenge - Character.Challenge / Character.Level);

        // level down.
        this.Generator.RegressLevel(Character);

        Character.SetLevel(Character.Level - 1);
      }

      if (Character.Level != CurrentLevel)
      {
        if (IsActor(Character))
          this.Story.Emitting(Character.Square, this.Manifest.Levelling.LoseLevelSonic, Audibility: 1);

        if (IsActorAllied(Character))
        {
          this.Journal.RegressLevel(Character, Character.Level);

          var ActorClass = Character.GetClass();

          if (ActorClass != null)
          {
            // Feats above the new level up to the old level inclusive are removed, except talents
            // and resistances the entity or special start with.
            foreach (var Feat in ActorClass.Feats.Where(F => F.Level > Character.Level && F.Level <= CurrentLevel))
            {
              foreach (var Talent in Feat.Talents)
              {
                if (!Character.Entity.Startup.Talents.Contains(Talent))
                {
                  if (Character.Special?.Startup.Talents.Contains(Talent) != true)
                    this.Journal.LoseTalent(Character, Talent);
                }
              }

              foreach (var Resistance in Feat.Resistances)
              {
                if (!Character.Entity.Startup.Resistances.Contains(Resistance))
                {
                  if (Character.Special?.Startup.Resistances.Contains(Resistance) != true)
                    this.Journal.StateResistance(Character, Resistance, 0);
                }
              }
            }
          }
        }

        var BeforeEntity = Character.Entity;

        CheckEntity(Character);

        var AfterEntity = Character.Entity;

        if (BeforeEntity != AfterEntity)
        {
          Character.SetChallenge(AfterEntity.Challenge + (Character.Level - AfterEntity.Level) * (AfterEntity.Challenge / AfterEntity.Level));

          foreach (var Attribute in this.Manifest.Attributes.List)
          {
            var Score = Character.CurrentForm[Attribute];
            var BeforeDefault = BeforeEntity.DefaultForm[Attribute];
            var AfterDefault = AfterEntity.DefaultForm[Attribute];

            // Only attributes above the new default are shifted by their offset from the old
            // default, with a floor of 1. Maximum scores are left alone.
            if (Score.Score > AfterDefault.Score)
            {
              var Difference = Score.Score - BeforeDefault.Score;

              Score.Score = AfterDefault.Score + Difference;
              if (Score.Score < 1)
                Score.Score = 1;
            }
          }

          foreach (var Skill in BeforeEntity.Startup.GetSkills().Except(AfterEntity.Startup.GetSkills()))
          {
            var Competency = Character.GetCompetency(Skill);
            if (Competency != null)
            {
              // Lowers the skill by one qualification. For example, a rating of 1500 drops to 500
              // and takes that qualification. A rating of 0 drops to −1000 and the competency is
              // removed.
              var Rating = Competency.Rating + -1000; // -1000 means reduce by one qual.

              if (Rating <= -1000)
                Character.RemoveCompetency(Skill);
              else
                Competency.Set(this.Manifest.Qualifications.GetQualification(Rating), Rating);
            }
          }
        }
      }
    }
    /// <summary>
    /// Does nothing if the character already sees the asset as identified. Otherwise it marks the
    /// asset identified and then determines it for that character.
    /// </summary>
    internal void IdentityAsset(Character Character, Asset Asset)
    {
      if (!Asset.IsIdentified(Character))
      {
        Asset.SetIdentified();

        DetermineAsset(Character, Asset);
      }
    }
    /// <summary>
    /// Places the wall as a cross segment, then repairs void and walls in the surrounding region of
    /// radius 1 so neighbours join up. The sound and reveal happen only if a wall is still there
    /// after the repairs.
    /// </summary>
    internal void PlaceWall(Square Square, Barrier Barrier, WallStructure Structure, Delay Delay)
    {
      this.Generator.PlaceWall(Square, Barrier, Structure, WallSegment.Cross);
      var Region = Square.SurroundingRegion(1);
      this.Generator.RepairVoid(Square.Map, Region);
      this.Generator.RepairWalls(Square.Map, Region);

      if (Square.Wall != null)
      {
        if (Barrier.CreateSonic != null)
          this.Story.Emitting(Square, Barrier.CreateSonic, 10);

        this.Story.Revealing(Delay, Square, Square.Wall.Glyph, Inv.Colour.Gold);
      }
    }
    /// <summary>
    /// The door starts horizontal in the given state; void, walls and then doors are repaired
    /// around it.
    /// </summary>
    internal void PlaceDoor(Square Square, Gate Gate, DoorState State)
    {
      this.Generator.PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Horizontal, State, false, null, null, null, false));
      var Region = Square.SurroundingRegion(1);
      this.Generator.RepairVoid(Square.Map, Region);
      this.Generator.RepairWalls(Square.Map, Region);
      this.Generator.RepairDoors(Square.Map, Region);
    }
    /// <summary>
    /// Bridges next to the new one are repaired so the segments fit together.
    /// </summary>
    internal void PlaceBridge(Square Square, Platform Platform, BridgeOrientation Orientation)
    {
      this.Generator.PlaceBridge(Square, Platform, Orientation);
      var Region = Square.SurroundingRegion(1);
      this.Generator.RepairBridges(Square.Map, Region);
    }
    /// <summary>
    /// IsAnimated only controls whether a half-second gold reveal is shown.
    /// </summary>
    internal void PlaceBoulder(Square Square, Block Block, bool IsRigid, bool IsAnimated)
    {
      var Boulder = this.Generator.PlaceBoulder(Square, Block, IsRigid, false, null, null);
      if (IsAnimated)
        this.Story.Revealing(Delay.HalfSecond, Square, Boulder.GetGlyph(), Inv.Colour.Gold);
    }
    /// <summary>
    /// The boulder's move sound plays even with no target. A target takes an attack roll against
    /// its bludgeon defence at the first qualification. On a hit, it takes the block's dice damage
    /// of its element, adjusted by DamageCheck, as an impact with a half-second delay.
    /// </summary>
    internal void ImpactBoulder(Square Square, Character SourceCharacter, Character TargetCharacter, int Difficulty, int Audibility, string Cause)
    {
      var Boulder = Square.Boulder;
      if (Boulder != null)
      {
        this.Story.Emitting(Square, Boulder.Block.MoveSonic, Audibility: Audibility);

        if (TargetCharacter != null)
        {
          var AttackResult = AttackRoll(Difficulty, GetDefenceClass(TargetCharacter, DamageType.Bludgeon), this.Manifest.Qualifications.First);
          if (AttackResult.Hit)
          {
            var DamageElement = Boulder.Block.DamageElement;
            var DamageDice = Boulder.Block.DamageDice;

            var Damage = DamageCheck(TargetCharacter, DamageElement, AttackResult.Damage(DamageDice));
            ImpactCharacter(new Interaction(Square, SourceCharacter, null, null, Square, TargetCharacter, null, Cause), Damage, Delay.HalfSecond);
          }
        }
      }
    }
  }
}
