/*
 * Resolves what happens when a character dies and how life, mana, knowledge, skills, talents,
 * boons, services, strikes and explosions are applied, as part of the partial Engine class. Damage
 * runs HarmCharacter → DamageCharacter → KillCharacter → VanquishCharacter → ExecuteSequence, and
 * each step reads state the step before it has set, such as the Deceased flag and the cached death
 * square. The dice overloads of HealCharacter, EnergiseCharacter and DiminishCharacter first
 * change a meter's total and then pass a rolled amount to their int overloads, which clamp it and
 * show a bubble. Asset knowledge runs ObserveAsset → DetermineAsset → DiscoverAsset →
 * DiscoverItem/EncounterEntity. GrantBoon and GrantService charge the cost first and then apply
 * effects directly or through ApplyStrike, which, like ApplyExplosion, goes on to ApplyArea.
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
    /// Has three outcomes. A polymorphed defender without corporeal stabilising falls back to its
    /// own form. A defender with a revival property is revived. Any other defender goes through the
    /// full death sequence: journal, conduct, map removal, released animated objects, corpse, loot
    /// and inventory drops. It is reached from DamageCharacter once life is empty, and may also be
    /// called directly with a null Attacker, for example for starvation.
    /// </summary>
    internal void KillCharacter(Character Attacker, Character Defender, string Cause = null)
    {
      // Makes repeated calls harmless: once the death path has set Deceased, or the character is
      // off the map, nothing more happens.
      if (Defender.Deceased || Defender.Square == null)
        return;

      // The square is cached before anything else; every drop below uses this copy, not
      // Defender.Square, because VanquishCharacter hands the defender to Map.TakeCharacter
      // part-way through.
      var DefenderSquare = Defender.Square;
      // Read once, before any transients are removed, and used both for the corporeal stabilising
      // check and for the revival lookup.
      var DefenderPropertySet = GetPropertySet(Defender);

      // motionless properties can only be transient, so they must be stripped before revival.
      foreach (var MotionlessProperty in PropertyLookup.Motionless.List)
        Defender.RemoveTransient(MotionlessProperty);

      // Killing a polymorphed form only ends the polymorph. The character stays alive, goes back
      // to its own form, and loses constitution as the cost of the lost form.
      if (Defender.IsPolymorphed() && !PropertyLookup.CorporealStabilising.Found(DefenderPropertySet))
      {
        Defender.SetDeceased(false);

        // A negative nutrition score is reset to appetite 0 with score 0, so the restored form
        // does not start out below zero.
        if (Defender.Nutrition.Score < 0)
          Defender.Nutrition.Set(Manifest.Appetites.Find(0), 0);

        DefeatCharacter(Attacker, Defender);
        UnpolymorphCharacter(Defender, false);
        ErodeAbility(new Interaction(Attacker, Defender, null), Manifest.Attributes.constitution);
      }
      else
      {
        // Find with a null default gives the first revival property in the set, or null when there
        // is none.
        var RevivalProperty = PropertyLookup.Revival.Find(DefenderPropertySet, null);
        if (RevivalProperty != null)
        {
          Defender.SetDeceased(false);
          Generator.ResetNutrition(Defender);
          ReviveCharacter(Attacker, Defender, RevivalProperty);
        }
        else
        {
          // Deceased is set before any journal, conduct or drop work. If anything below damages
          // this defender again, the guard at the top of the method returns at once.
          Defender.SetDeceased(true);

          // transients have been removed by revival checking.
          Defender.RemoveTransients();

          // cancel all decisions to make sure nothing silly happens.
          Defender.Decision.Cancel();

          // Logged before the conduct update and before any drops, so the death message comes
          // before the drop messages.
          Journal.KillCharacter(Attacker, Defender, Cause);

          // Runs only when the defender is a player actor. The conduct entry is chosen in order:
          // killed by an attacker, starved when nutrition is at or below the starvation threshold
          // with no attacker, and otherwise killed by the given cause.
          IfActor(Defender, Actor =>
          {
            if (Attacker != null)
              Actor.Conduct.KilledBy(Attacker, Cause);
            else if (Defender.Nutrition.Score <= StarvationThreshold(Defender))
              Actor.Conduct.Starved();
            else
              Actor.Conduct.Killed(Cause);

            // A resident attacker that is not yet neutral is made neutral after it kills a player
            // actor.
            if (Attacker != null && Attacker.IsResident() && !Attacker.Neutral)
              NeutraliseCharacter(Attacker, Defender);

            // The death sound plays only if the vibration did not already end the actor, which
            // IsActorEnded checks.
            Story.Vibrating(Delay.HalfSecond, Actor, true);

            if (!IsActorEnded()) // actor could be killed indirectly by the scrolling.
              Story.Resounding(Manifest.Sonics.Death);
          }
          );

          // Defeat is recorded, then the dying animation plays on the cached square, and only then
          // is the defender taken off the map.
          DefeatCharacter(Attacker, Defender);

          Story.Dying(Delay.HalfSecond, Defender, DefenderSquare);

          VanquishCharacter(Attacker, Defender, Delay.HalfSecond, Cause);

          // An animated object that still has a quantity drops the object it was animating, with
          // enchantment reduced by one and the worst sanctity applied.
          if (Defender.IsAnimatedAsset(A => A.Quantity > 0))
          {
            var ReleaseAsset = Defender.Animated.Asset;
            PlaceAsset(Defender, DefenderSquare, ReleaseAsset, false);
            ApplyEnchantment(Attacker, Defender, ReleaseAsset, Modifier.Minus1, false);
            ApplySanctity(Attacker, Delay.HalfSecond, DefenderSquare, ReleaseAsset, Manifest.Sanctities.GetWorst());

            // Only those stash entries that are containers themselves are taken out and placed on
            // the square on their own. Every other entry stays inside the released container.
            var ReleaseContainer = ReleaseAsset.Container;
            if (ReleaseContainer != null)
            {
              foreach (var StashAsset in ReleaseContainer.Stash.GetAssets())
              {
                if (StashAsset.Container != null)
                {
                  ReleaseContainer.Stash.Remove(StashAsset);

                  PlaceAsset(Defender, DefenderSquare, StashAsset, false);
                }
              }
            }
          }

          // If the death square cannot hold the boulder, a concentric search up to 10 squares away
          // finds one that can. If none is found, DropSquare is null and no boulder is set
          // anywhere.
          if (Defender.IsAnimatedBoulder())
          {
            var DropSquare = DefenderSquare;
            if (!CanDropBoulder(DropSquare))
              DropSquare = ConcentricFindSquare(DropSquare, 10, CanDropBoulder);

            DropSquare?.SetBoulder(Defender.Animated.Boulder);
          }

          // Same search as the boulder. When no square within 10 can hold the trap, the trap
          // device's untrap loot drops on the death square in its place.
          if (Defender.IsAnimatedTrap())
          {
            var DropSquare = DefenderSquare;
            if (!CanDropTrap(DropSquare))
              DropSquare = ConcentricFindSquare(DropSquare, 10, CanDropTrap);

            DropSquare?.SetTrap(Defender.Animated.Trap);

            if (DropSquare == null)
              DropLoot(Defender, DefenderSquare, Defender.Animated.Trap.Device.UntrapLoot);
          }

          // Same search for a fixture. If no square is found, any container contents spill onto
          // the death square instead of vanishing with the fixture.
          if (Defender.IsAnimatedFixture())
          {
            var DropSquare = DefenderSquare;
            if (!CanDropFixture(DropSquare))
              DropSquare = ConcentricFindSquare(DropSquare, 10, CanDropFixture);

            DropSquare?.SetFixture(Defender.Animated.Fixture);

            // if the fixture cannot be dropped; disperse any assets it has inside.
            if (DropSquare == null)
            {
              var FixtureContainer = Defender.Animated.Fixture.Container;
              if (FixtureContainer != null)
              {
                foreach (var Asset in FixtureContainer.Stash.GetAssets())
                {
                  FixtureContainer.Stash.Remove(Asset);

                  PlaceAsset(Defender, DefenderSquare, Asset, false);
                }
              }
            }
          }

          // if the character is still an actor, don't continue processing the corpse or loot where we'd need to ask the player about the pickup.
          if (!IsActor(Defender) || !IsActorDeceased())
          {
            // Constructed characters leave no corpse, spill or entity loot.
            if (!Defender.Constructed)
            {
              var Entity = Defender.GetEntity();

              // The corpse needs both the entity's permission and a successful roll against the
              // corpse chance.
              if (Entity.MayDropCorpse() && RandomSupport.Hit(Entity.Corpse.Chance))
                LandAsset(Defender, DefenderSquare, Generator.CreateAsset(DefenderSquare, Entity.Corpse.Item, 1, Defender, null), false);

              // A volatile corpse splashes only on an overkill or a decapitation. For example, a
              // defender on 3 life points hit for 15 drops to -12, which is at or below -10, so it
              // splashes.
              if (Entity.Corpse.Volatile != null)
              {
                if (Defender.GetLife().Points <= -10 || Cause == Literal.decapitation.OriginalText)
                {
                  // A spill already active on the square is replaced only when it is the same
                  // volatile. A different live spill is left as it is.
                  if (DefenderSquare.Spill == null || !DefenderSquare.Spill.IsActive(Adventure.Clock) || DefenderSquare.Spill.Volatile == Entity.Corpse.Volatile)
                  {
                    Generator.PlaceSpill(DefenderSquare, Entity.Corpse.Volatile, Clock.Zero);

                    ApplyEffects(new Interaction(Attacker, DefenderSquare, Entity.Corpse.Volatile.Name), Entity.Corpse.Volatile.Apply.Effects);
                  }
                }
              }

              // Revenants do not drop their entity's loot.
              if (!Defender.Revenant)
                DropLoot(Defender, DefenderSquare, Entity.DropLoot);
            }

            // A non-constructed character with a class gets a backpack on its square. Equipment
            // and loose carried items go inside the backpack, and carried containers are placed
            // beside it.
            if (Defender.Class != null && !Defender.Constructed)
            {
              var Backpack = Generator.CreateAsset(DefenderSquare, Defender.Class.Backpack, 1, Defender, null);
              PlaceAsset(Defender, DefenderSquare, Backpack, false);

              // drop all equipped assets into the backpack.
              foreach (var Equipment in Defender.Inventory.GetEquipments())
              {
                // Every equipment slot is emptied. The removed asset is kept only when its
                // quantity is above zero.
                var Asset = Equipment.RemoveAsset();

                // only add to the backpack if it has a quantity; since player asset equipment can select Empty Hand.
                if (Asset.Quantity > 0)
                  Backpack.Container.Stash.Add(Asset);
              }

              // drop all carried assets into the backpack.
              foreach (var CarriedAsset in Defender.Inventory.GetCarriedAssets())
              {
                // LoseCarriedAsset runs first, so the asset is out of the inventory before it is
                // placed or stashed.
                LoseCarriedAsset(Defender, CarriedAsset);

                if (CarriedAsset.Container != null) // drop any containisers.
                  PlaceAsset(Defender, DefenderSquare, CarriedAsset, false);
                else
                  Backpack.Container.Stash.Add(CarriedAsset);
              }

              // One invoking animation and one sound, heard at range 10, mark the whole backpack
              // drop.
              Story.Invoking(Delay.HalfSecond, DefenderSquare, Backpack);
              Story.Emitting(DefenderSquare, Backpack.Item.Sonic, 10, false, false);
            }
            else
            {
              // Holds the last asset placed in the loop, only so one sound can be emitted for the
              // whole drop. If nothing was placed, it stays null and no sound plays.
              Asset Asset = null;

              foreach (var Equipment in Defender.Inventory.GetEquipments())
              {
                var EquipmentAsset = Equipment.RemoveAsset();

                // only place if it has a quantity; since player asset equipment can select Empty Hand.
                if (EquipmentAsset.Quantity > 0)
                {
                  PlaceAsset(Defender, DefenderSquare, EquipmentAsset, false);
                  Asset = EquipmentAsset;
                }
              }

              foreach (var CarriedAsset in Defender.Inventory.GetCarriedAssets())
              {
                LoseCarriedAsset(Defender, CarriedAsset);

                PlaceAsset(Defender, DefenderSquare, CarriedAsset, false);
                Asset = CarriedAsset;
              }

              if (Asset != null)
                Story.Emitting(DefenderSquare, Asset.Item.Sonic, 10, false, false);
            }
          }

          // Any hold on the defender is released, and punishment gear drops its release loot
          // before the punishment is cleared.
          if (Defender.Stuck != null)
            Defender.Unstuck();

          if (Defender.IsPunished())
          {
            DropLoot(Defender, DefenderSquare, Defender.Punishment.ReleaseLoot);
            Defender.SetPunished(null);
          }
        }
      }
    }
    /// <summary>
    /// Every juncture in the sequence is marked as happened before any routine runs, so effects
    /// applied by the routines already see those junctures. A null sequence does nothing.
    /// </summary>
    internal void ExecuteSequence(Character InteractCharacter, Sequence Sequence)
    {
      if (Sequence != null)
      {
        foreach (var Juncture in Sequence.Junctures)
          Juncture.Happened = true;

        foreach (var Routine in Sequence.Routines)
        {
          // Each routine builds its own interaction from the given character and then applies its
          // trick's effects.
          var EffectInteraction = Routine.NewInteraction(InteractCharacter);

          ApplyEffects(EffectInteraction, Routine.Trick.Apply.Effects);
        }
      }
    }
    /// <summary>
    /// Takes the defender off its map and then handles what it was linked to: its steed or rider,
    /// stomach contents, an engulfing hold, worm segments, and its scripted Killed sequence, which
    /// runs last.
    /// </summary>
    internal void VanquishCharacter(Character Attacker, Character Defender, Delay KillDelay, string Cause)
    {
      // terminate in the defender location.
      Defender.Square.Map.TakeCharacter(Defender);

      // A rider's steed is moved onto the death square, kept busy for the kill delay and faded in
      // before the two are dismounted.
      if (Defender.Steed != null)
      {
        Defender.Steed.Move(Defender.Square);
        SetBusy(Defender.Steed, KillDelay);
        Story.FadingIn(KillDelay, Defender.Steed);
        Defender.Dismount();
      }
      else if (Defender.Rider != null)
      {
        // If the dead steed was held, the rider takes over the same hold: holder, engulfment and
        // tries. When the holder has a stomach, the rider is recorded as consumed, and the steed's
        // own hold is cleared.
        if (Defender.Stuck != null)
        {
          var HoldingCharacter = Defender.Stuck.HoldingCharacter;
          Defender.Rider.SetStuck(new Stuck(Defender.Rider, Defender.Square, HoldingCharacter, Defender.Stuck.Engulfment, Defender.Stuck.Tries));

          if (HoldingCharacter != null && HoldingCharacter.Stomach != null)
            HoldingCharacter.Stomach.SetConsumed(Defender.Rider);

          Defender.SetStuck(null);
        }
        Defender.Rider.Dismount();
      }

      // Whatever the defender had swallowed is expelled, and a defender that was itself engulfed
      // is released.
      if (Defender.Stomach != null)
        ExpelStomachConsumed(Defender, KillDelay);

      if (Defender.IsEngulfed())
        Defender.Unstuck();

      if (Defender.IsWormHead())
      {
        // Killing the head kills every segment that Truncate returns. Each one is marked deceased,
        // shown dying if it is on the map, and moved off it.
        foreach (var WormBodyCharacter in Defender.Worm.Truncate())
        {
          WormBodyCharacter.SetDeceased(true);

          if (WormBodyCharacter.Square != null)
            Story.Dying(KillDelay, WormBodyCharacter, WormBodyCharacter.Square);

          WormBodyCharacter.Move(null);
        }
      }
      else if (Defender.IsWormTail())
      {
        var Worm = Defender.Worm;
        // The tail count is read before Truncate changes the worm, because the fallback damage
        // below divides by it.
        var TailCount = Worm.Tails.Count;
        var CutCharacterArray = Worm.Truncate(Defender);
        // When Truncate cuts off more than the defender itself, the head is copied onto the
        // defender's square facing the second cut segment. The copy leads the segments after the
        // first, which take on its neutrality.
        if (CutCharacterArray.Length > 1)
        {
          var WormSecondSquare = CutCharacterArray[1].Square;
          if (WormSecondSquare != null)
          {
            ReplicateCharacter(Defender.Square, Worm.Head, WormSecondSquare);

            var NewHead = Defender.Square.Character;
            if (NewHead != null)
            {
              // the other tails become the tail of this new head.
              var NewWorm = new Worm(NewHead);
              NewHead.Move(Defender.Square);

              foreach (var CutCharacter in CutCharacterArray.Skip(1))
              {
                CutCharacter.SetNeutral(NewHead.Neutral);

                NewWorm.AddTail(CutCharacter);
              }
            }
            else
            {
              // If no new head appears on the square, every cut segment is moved off the map.
              foreach (var CutCharacter in CutCharacterArray)
                CutCharacter.Move(null);
            }
          }
        }
        else
        {
          // If only the defender itself was cut off, the head loses its life total divided by the
          // tail count plus one, rounded. For example, a total of 40 with 3 tails gives round(40 /
          // 4) = 10 damage, dealt through HarmCharacter with the defender's material element.
          var TailDamagePoints = (int)Math.Round(Worm.Head.GetLife().Total / (TailCount + 1f));

          HarmCharacter(Attacker, Worm.Head, Direction.North, Defender.GetMaterial().Element, Dice.Fixed(TailDamagePoints), Modifier.Zero, Cause);
        }
      }

      if (Defender.Script != null)
        ExecuteSequence(Defender, Defender.Script.Killed.Sequence);
    }
    /// <summary>
    /// Does nothing for a null square. When no difficulty is given, the square's maximum difficulty
    /// is used to generate the loot.
    /// </summary>
    internal void DropLoot(Character Character, Square Square, Loot Loot, int? Difficulty = null)
    {
      if (Square != null)
      {
        foreach (var DropAsset in Generator.GenerateLoot(Character, Square, Loot, false, Difficulty ?? Generator.MaximumDifficulty(Square)))
          PlaceAsset(Character, Square, DropAsset, false);
      }
    }
    /// <summary>
    /// Only reactions tied to the damage element take part, and each one rolls its own chance, so
    /// several can fire from a single hit.
    /// </summary>
    internal void ApplyReactions(Interaction Interaction, IEnumerable<Reaction> Reactions, Element Element)
    {
      foreach (var Reaction in Reactions.Where(R => R.Element == Element && RandomSupport.Hit(R.Chance)))
        ApplyEffects(Interaction, Reaction.Apply.Effects);
    }

    /// <summary>
    /// The heal is limited to the missing life. With a total of 50, 45 points and a heal of 10,
    /// only 5 is added and the bubble reads 5. Zero or negative input, or a full meter, changes
    /// nothing and shows no bubble.
    /// </summary>
    internal void HealCharacter(Character SourceCharacter, Character TargetCharacter, Direction HealDirection, int LifePoints)
    {
      var LifeMeter = TargetCharacter.GetLife();
      var HealPoints = Math.Min(LifePoints, LifeMeter.Total - LifeMeter.Points);

      if (HealPoints > 0)
      {
        LifeMeter.Increment(HealPoints);

        Story.Bubble(GetActionDelay(TargetCharacter), TargetCharacter.Square, DirectionSupport.Reverse(HealDirection), Colour.Green, HealPoints.ToString());
      }
    }
    /// <summary>
    /// Raises the life total first, capped at the hard life limit, and then heals the rolled amount
    /// plus that rise. For example, with a total of 40, a limit of 45 and a modifier rank of 10,
    /// the rise is capped at 5, the total becomes 45, and the heal is the roll plus 5.
    /// </summary>
    internal void HealCharacter(Character SourceCharacter, Character TargetCharacter, Direction HealDirection, Dice LifeDice, Modifier IncreaseTotal)
    {
      var LifeMeter = TargetCharacter.GetLife();

      var IncreaseTotalPoints = IncreaseTotal.GetRank();
      if (IncreaseTotalPoints > 0)
      {
        var LifeLimit = Generator.GetLifeLimit(TargetCharacter, false);

        // don't exceed the hard limit.
        if (LifeMeter.Total + IncreaseTotalPoints > LifeLimit)
          IncreaseTotalPoints = LifeLimit - LifeMeter.Total;

        // When the total is already at or above the limit, the rise is held at 0. A negative value
        // must not eat into the rolled heal.
        if (IncreaseTotalPoints <= 0)
          IncreaseTotalPoints = 0;
        else
        {
          LifeMeter.Advance(IncreaseTotalPoints);

          Journal.AdjustLifeTotal(TargetCharacter, IncreaseTotalPoints);
        }
      }

      var LifePoints = RandomSupport.Roll(LifeDice) + IncreaseTotalPoints;

      HealCharacter(SourceCharacter, TargetCharacter, HealDirection, LifePoints);
    }
    /// <summary>
    /// Does for mana what the dice HealCharacter overload does for life. The total rises, capped at
    /// the mana limit, and then the meter refills by the roll plus the rise.
    /// </summary>
    internal void EnergiseCharacter(Character SourceCharacter, Character TargetCharacter, Dice ManaDice, Modifier IncreaseTotal)
    {
      var ManaMeter = TargetCharacter.GetMana();

      var IncreaseTotalPoints = IncreaseTotal.GetRank();
      if (IncreaseTotalPoints > 0)
      {
        var ManaLimit = Generator.GetManaLimit(TargetCharacter, false);

        // don't exceed the hard limit.
        if (ManaMeter.Total + IncreaseTotalPoints > ManaLimit)
          IncreaseTotalPoints = ManaLimit - ManaMeter.Total;

        if (IncreaseTotalPoints <= 0)
          IncreaseTotalPoints = 0;
        else
        {
          ManaMeter.Advance(IncreaseTotalPoints);

          Journal.AdjustManaTotal(TargetCharacter, IncreaseTotalPoints);
        }
      }

      var ManaPoints = RandomSupport.Roll(ManaDice) + IncreaseTotalPoints;

      EnergiseCharacter(SourceCharacter, TargetCharacter, ManaPoints);
    }
    internal void EnergiseCharacter(Character SourceCharacter, Character TargetCharacter, int ManaPoints)
    {
      var ManaMeter = TargetCharacter.GetMana();
      // Limited to the missing mana, so only points up to the current total are restored.
      var RenewPoints = Math.Min(ManaPoints, ManaMeter.Total - ManaMeter.Points);

      if (RenewPoints > 0)
      {
        ManaMeter.Increment(RenewPoints);

        // The bubble points from the source's square to the target's square. With no source it
        // points north.
        var RenewDirection = SourceCharacter != null ? SourceCharacter.Square.AsDirection(TargetCharacter.Square) : Direction.North;

        Story.Bubble(GetActionDelay(TargetCharacter), TargetCharacter.Square, RenewDirection, Colour.SteelBlue, RenewPoints.ToString());
      }
    }
    /// <summary>
    /// Lowers the mana total by the modifier rank, but never below zero. It then drains the rolled
    /// amount plus that decrease from current mana. For example, with a total of 6 and a rank of
    /// 10, the total falls by 6 and the drain is the roll plus 6.
    /// </summary>
    internal void DiminishCharacter(Character SourceCharacter, Character TargetCharacter, Dice ManaDice, Modifier DecreaseTotal)
    {
      var ManaMeter = TargetCharacter.GetMana();

      var DecreaseTotalPoints = Math.Min(DecreaseTotal.GetRank(), ManaMeter.Total);

      if (DecreaseTotalPoints > 0)
      {
        ManaMeter.Regress(DecreaseTotalPoints);

        Journal.AdjustManaTotal(TargetCharacter, -DecreaseTotalPoints);
      }

      var ManaPoints = RandomSupport.Roll(ManaDice) + DecreaseTotalPoints;

      DiminishCharacter(SourceCharacter, TargetCharacter, ManaPoints);
    }
    internal void DiminishCharacter(Character SourceCharacter, Character TargetCharacter, int ManaPoints)
    {
      var ManaMeter = TargetCharacter.GetMana();
      // The drain is limited to the mana the target currently has, so points cannot go below zero.
      var RottingPoints = Math.Min(ManaPoints, ManaMeter.Points);

      if (RottingPoints > 0)
      {
        ManaMeter.Decrement(RottingPoints);

        var RottingDirection = SourceCharacter != null ? SourceCharacter.Square.AsDirection(TargetCharacter.Square) : Direction.North;
        Story.Bubble(GetActionDelay(TargetCharacter), TargetCharacter.Square, RottingDirection, Colour.Chocolate, RottingPoints.ToString());
      }
    }
    /// <summary>
    /// Target reactions and dousing of the target's light asset happen before any damage is rolled.
    /// They take effect even when the hit is later fully resisted or rolls zero. Negative rolls and
    /// ranks are clamped to zero, and a hit with nothing left returns quietly.
    /// </summary>
    internal void HarmCharacter(Character SourceCharacter, Character TargetCharacter, Direction DamageDirection, Element DamageElement, Dice DamageDice, Modifier DecreaseTotal, string Cause)
    {
      var TargetSquare = TargetCharacter.Square;
      var EffectDelay = GetActionDelay(TargetCharacter);

      var Entity = TargetCharacter.GetEntity();
      if (Entity.Reactions.Count > 0)
        ApplyReactions(new Interaction(SourceCharacter, null, TargetCharacter, null, Cause), Entity.Reactions, DamageElement);

      DouseAsset(TargetCharacter, TargetCharacter.GetLightAsset(), DamageElement);

      var DamagePoints = RandomSupport.Roll(DamageDice);
      if (DamagePoints < 0)
        DamagePoints = 0;

      var DecreasePoints = DecreaseTotal.GetRank();
      if (DecreasePoints < 0)
        DecreasePoints = 0;

      if (DamagePoints <= 0 && DecreasePoints <= 0)
        return;

      // Damage and total decrease each pass through DamageCheck for the element. The RESISTS
      // caption appears only when the raw values were non-zero and both were reduced to zero.
      DamagePoints = DamageCheck(TargetCharacter, DamageElement, DamagePoints);
      DecreasePoints = DamageCheck(TargetCharacter, DamageElement, DecreasePoints);
      if (DamagePoints <= 0 && DecreasePoints <= 0)
      {
        Story.Caption(TargetSquare, Colour.White, Literal.RESISTS);
        return;
      }

      var LifeMeter = TargetCharacter.GetLife();
      // The life total drops by no more than its current size.
      var RegressPoints = Math.Min(DecreasePoints, LifeMeter.Total);

      // decrease the target character's life total.
      if (RegressPoints > 0)
      {
        LifeMeter.Regress(RegressPoints);

        Journal.AdjustLifeTotal(TargetCharacter, -RegressPoints);
      }

      if (DamagePoints > 0)
      {
        // NOTE: this will also decrease the life total if the character is vulnerable to this element.
        DamageCharacter(SourceCharacter, TargetCharacter, DamagePoints, Cause);

        if (TargetCharacter.Deceased)
        {
          // When the hit killed an animated asset and the element can destroy it, either because
          // the element always destroys or because the item is weak to it, that asset is reached,
          // salvaged, shown in black, logged as destroyed and regretted by the source.
          if (TargetCharacter.IsAnimatedAsset(A => CanDestroy(A, DamageElement) && (DamageElement.Destruction || A.Item.HasWeakness(DamageElement))))
          {
            var DummyAsset = TargetCharacter.Animated.Asset;

            TargetCharacter.ReachAsset(DummyAsset);

            SalvageAsset(TargetCharacter, TargetSquare, DummyAsset);
            Story.Invoking(Delay.HalfSecond, TargetSquare, DummyAsset, Colour.Black);

            Journal.DestroyAsset(SourceCharacter, DummyAsset, DamageElement);
            RegretAsset(SourceCharacter, DummyAsset);
          }
        }

        // The bubble appears on the side the blow came from, in black when the target died and
        // dark red when it did not.
        var DamageLocation = DirectionSupport.Reverse(DamageDirection);

        if (TargetCharacter.Deceased)
          Story.Bubble(EffectDelay, TargetSquare, DamageLocation, Colour.Black, DamagePoints.ToString());
        else
          Story.Bubble(EffectDelay, TargetSquare, DamageLocation, Colour.DarkRed, DamagePoints.ToString());
      }

      var RetaliateInteraction = new Interaction(TargetCharacter, null, SourceCharacter, null, Cause); // strange that we swap the source/target for a retaliate interaction.
      RetaliationCharacter(RetaliateInteraction, EffectDelay, false);
    }
    /// <summary>
    /// Makes the defender hostile to the attacker, lowers its life, and kills it when the meter
    /// empties. The above-25% state is read before the decrement, so the low-health sound plays
    /// only on the hit that crosses the line. For example, with a total of 40 and 12 points, a
    /// 4-point hit leaves 8: the sound plays, and later hits only vibrate.
    /// </summary>
    internal void DamageCharacter(Character Attacker, Character Defender, int DamagePoints, string Cause)
    {
      // things that took damage should start acting or fight back, this is usually done with attacking or hostile processing, but making it neutral is still supported.
      MakeHostile(Attacker, Defender, true);

      var DefenderLife = Defender.GetLife();
      var WasAbove25Percent = DefenderLife.IsAbove25Percent();

      DefenderLife.Decrement(DamagePoints);

      if (DefenderLife.IsEmpty())
      {
        // The Deceased check keeps a character that is already dead from going through
        // KillCharacter again.
        if (!Defender.Deceased) // not already dead (e.g. by taking damage with life below zero).
          KillCharacter(Attacker, Defender, Cause);
      }
      else if (DefenderLife.IsBelow25Percent())
      {
        IfActor(Defender, Actor =>
        {
          if (WasAbove25Percent)
            Story.Emitting(Defender.Square, Manifest.Sonics.LowHealth, 40, false, false);

          Story.Vibrating(Delay.HalfSecond, Actor, false);
        }
        );
      }

      // take damage, no matter how small, can interrupt the defender (e.g. acting on decision).
      // NOTE: not PauseCharacterAction because this is an interrupt and should not queue up an unpause request.
      ActorInterrupt(Defender);

      // Interrupt and wake run on every hit, including one that killed. WakeCharacter skips
      // deceased characters.
      WakeCharacter(Defender);
    }
    /// <summary>
    /// Appraising and divining are checked separately, and each needs its handle property. The
    /// character must also have a class or intelligence of at least 10, and be allied with the
    /// player actor, before the asset is marked.
    /// </summary>
    internal void HandleAsset(Character Character, Asset Asset)
    {
      if (Asset.CanAppraise() && PropertyLookup.HandleAppraising.Found(GetPropertySet(Character)))
      {
        if (Character.Class != null || Character.GetActiveForm(false)[Manifest.Attributes.intelligence].Score >= 10)
        {
          if (IsActorAllied(Character))
            Asset.SetAppraised();
        }
      }
      if (Asset.CanDivine() && PropertyLookup.HandleDivining.Found(GetPropertySet(Character)))
      {
        if (Character.Class != null || Character.GetActiveForm(false)[Manifest.Attributes.intelligence].Score >= 10)
        {
          if (IsActorAllied(Character))
            Asset.SetDivined();
        }
      }
    }
    /// <summary>
    /// A null square or range Sq0 alerts nobody. Otherwise every character in range wakes, except
    /// those whose properties prevent hearing.
    /// </summary>
    internal void AlertArea(Square Square, Range Range)
    {
      if (Square != null && Range > Range.Sq0)
      {
        foreach (var AudibleSquare in Square.GetAroundSquares(Range.GetSquares()))
        {
          if (AudibleSquare.Character != null && !PropertyLookup.HearingPrevented.Found(GetPropertySet(AudibleSquare.Character)))
            WakeCharacter(AudibleSquare.Character);
        }
      }
    }
    internal void WakeCharacter(Character Character)
    {
      // Each unconscious property is removed from both transients and acquired talents. Stagger,
      // the AWAKE caption and the journal entry follow only if no unconscious property is left
      // afterwards, for example from a source neither list holds.
      if (!Character.Deceased && PropertyLookup.Unconscious.Found(GetPropertySet(Character)))
      {
        foreach (var UnconsciousProperty in PropertyLookup.Unconscious.List)
        {
          Character.RemoveTransient(UnconsciousProperty);
          Character.AcquiredTalentSet.Remove(UnconsciousProperty);
        }

        if (!PropertyLookup.Unconscious.Found(GetPropertySet(Character)))
        {
          Stagger(Character);

          Story.Caption(Character.Square, Colour.White, Literal.AWAKE);
          Journal.Awake(Character);
        }
      }
    }
    internal void ObserveAsset(Character Character, Asset Asset)
    {
      // Items without an appearance, or whose appearance discriminates, are identified just by
      // being seen. Other items stay unknown.
      if (Asset.Item.Appearance == null || Asset.Item.Appearance.Discriminate)
        DetermineAsset(Character, Asset);
    }
    internal void DetermineAsset(Character Character, Asset Asset)
    {
      // The character discovers the asset first. Every actor able to observe that character then
      // discovers it as well.
      DiscoverAsset(Character, Asset);

      // anything in the journal is known to everyone in the party.
      foreach (var Actor in Adventure.GetActors())
      {
        if (IsObservableCharacter(Actor.Character, Character))
          DiscoverAsset(Actor.Character, Asset);
      }
    }
    internal void DiscoverAsset(Character Character, Asset Asset)
    {
      DiscoverItem(Character, Asset.Item);

      // Eggs also reveal their hatchling entity, and tins reveal the entity they hold.
      if (Asset.IsEgg())
        EncounterEntity(Character, Asset.Egg.Hatchling);

      if (Asset.IsTin())
        EncounterEntity(Character, Asset.Tin);
    }
    internal void EncounterEntity(Character Character, Entity Entity)
    {
      // Ignorant characters gain no entity knowledge.
      if (!Character.IsIgnorant())
        Character.Knowledge.EncounterEntity(Entity);
    }
    internal void DiscoverItem(Character Character, Item Item)
    {
      // For each actor allied with the character, a journal entry is written when the actor is
      // ignorant or when its Knowledge.DiscoverItem call returns true for this item.
      foreach (var Actor in Adventure.GetActors())
      {
        if (Actor.Character.IsAllied(Character))
        {
          if (Actor.Character.IsIgnorant() || Actor.Character.Knowledge.DiscoverItem(Item))
            Journal.DiscoverItem(Character, Item); // NOTE: do this in here as well, otherwise there's amnesia-like bugs.
        }
      }

      // The character's own knowledge is updated last. One entity is picked at random from the
      // item's derivative entities and counted as encountered.
      if (!Character.IsIgnorant())
      {
        Character.Knowledge.DiscoverItem(Item);

        // See the image(s) of entities derived from an item (e.g. scroll/potion).
        if (Item.DerivativeEntities != null)
          Character.Knowledge.EncounterEntity(RandomSupport.GetRandom(Item.DerivativeEntities));
      }
    }
    internal void ShareDiscoveries(Player Player)
    {
      // Needs at least two actors. Each ordered pair of distinct non-motionless actors in the same
      // zone or on adjacent squares copies all discovered items from the revealer to the observer,
      // so sharing runs both ways.
      if (Player.GetActorCount() > 1)
      {
        foreach (var RevealerActor in Player.GetActors().Where(A => !IsMotionless(A.Character)))
        {
          foreach (var ObserverActor in Player.GetActors().Where(A => !IsMotionless(A.Character)))
          {
            if (RevealerActor != ObserverActor)
            {
              if (RevealerActor.Zone == ObserverActor.Zone || RevealerActor.Square.IsAdjacent(ObserverActor.Square, 1))
              {
                foreach (var DiscoveredItem in RevealerActor.Character.Knowledge.GetDiscoveredItems())
                  ObserverActor.Character.Knowledge.DiscoverItem(DiscoveredItem);
              }
            }
          }
        }
      }
    }
    internal void GainSkill(Character Character, bool RandomPoints, Skill[] SkillArray)
    {
      // Picks random candidates and drops each one that cannot be selected or used, until one
      // works or the list is empty, in which case it returns null. The list is copied, so the
      // source stays as it was.
      var TryRandomSkillList = new Func<IEnumerable<Skill>, Skill>(M =>
      {
        Skill Result = null;
        var TryFindSkillList = new List<Skill>(M);
        while (Result == null && TryFindSkillList.Count > 0)
        {
          var TryFindSkill = RandomSupport.GetRandomOrNull(TryFindSkillList);
          if (TryFindSkill.CanBeSelected() && Character.CanUseSkill(TryFindSkill))
            Result = TryFindSkill;
          else
            TryFindSkillList.Remove(TryFindSkill);
        }

        return Result;
      }
      );

      // An empty skill array means any skill in the manifest may be chosen. If none qualifies,
      // nothing changes.
      var SelectSkill = SkillArray.Length == 0 ? TryRandomSkillList(Manifest.Skills.List) : TryRandomSkillList(SkillArray);
      if (SelectSkill == null)
        return;

      var CharacterCompetency = Character.ForceCompetency(SelectSkill, null);
      if (CharacterCompetency != null)
      {
        Qualification PreviousQualification = null;
        // Walks the qualifications in list order and raises the competency into the band past the
        // first rating it has not reached. For example, with ratings 0, 10 and 20 and a competency
        // of 5, it gains 10 - 5 plus 1d(20 - 10), ending between 11 and 20, or exactly 10 without
        // random points.
        foreach (var QualificationItem in Manifest.Qualifications.List)
        {
          if (PreviousQualification != null && CharacterCompetency.Rating < PreviousQualification.Rating)
          {
            AlterCompetency(Character, SelectSkill, PreviousQualification.Rating - CharacterCompetency.Rating + (RandomPoints ? RandomSupport.Roll(1.d(QualificationItem.Rating - PreviousQualification.Rating)) : 0));
            return;
          }

          PreviousQualification = QualificationItem;
        }

        // When the loop ends without a raise and the competency is still below the last rating, it
        // is raised to exactly that rating.
        if (PreviousQualification != null && CharacterCompetency.Rating < PreviousQualification.Rating)
          AlterCompetency(Character, SelectSkill, PreviousQualification.Rating - CharacterCompetency.Rating);
      }
    }
    internal void LoseSkill(Character Character, Skill Skill, bool RandomPoints)
    {
      // With a null skill, a random skill the character has competency in is chosen. If there is
      // none, nothing happens.
      if (Skill == null)
      {
        Skill = RandomSupport.GetRandomOrNull(Manifest.Skills.List.Where(S => Character.HasCompetency(S)));
        if (Skill == null)
          return;
      }

      var CharacterCompetency = Character.GetCompetency(Skill);
      if (CharacterCompetency != null)
      {
        Qualification NextQualification = null;
        // Walks the qualifications in reverse list order and drops the competency into the band
        // below the highest rating it has reached. For example, with ratings 0, 10 and 20 and a
        // competency of 15, it changes by 0 - 15 plus 1d(10 - 0), ending between 1 and 10, or at 0
        // without random points.
        foreach (var QualificationItem in Manifest.Qualifications.List.AsEnumerable().Reverse())
        {
          if (NextQualification != null && CharacterCompetency.Rating >= NextQualification.Rating)
          {
            AlterCompetency(Character, Skill, QualificationItem.Rating - CharacterCompetency.Rating + (RandomPoints ? RandomSupport.Roll(1.d(NextQualification.Rating - QualificationItem.Rating)) : 0));
            return;
          }

          NextQualification = QualificationItem;
        }

        // When no earlier band matched but the competency is at or above the lowest rating, it
        // falls below that rating. With a lowest rating of 0 and a competency of 5, it changes by
        // -1000 - 5 plus 1d(1000), ending between -999 and 0.
        if (NextQualification != null && CharacterCompetency.Rating >= NextQualification.Rating)
          AlterCompetency(Character, Skill, -1000 - CharacterCompetency.Rating + (RandomPoints ? RandomSupport.Roll(1.d(NextQualification.Rating + 1000)) : 0));
      }
    }
    internal void AdjustResistance(Character Pusher, Character Character, Element Element, int DeltaPercent, int CapPercent)
    {
      // The percent is compared before and after, so the journal reports only a visible change. An
      // adjustment fully absorbed by the cap logs nothing.
      var OldPercent = Character.GetResistancePercent(Element);

      Character.AdjustResistance(Element, DeltaPercent, CapPercent);

      var NewPercent = Character.GetResistancePercent(Element);
      if (NewPercent != OldPercent)
        Journal.StateResistance(Character, Element, NewPercent);
    }
    internal void GainTalent(Character Pusher, Character Character, Property Property)
    {
      // A talent already in the talent set is added silently. A new talent is added, journaled,
      // and the properties it removed from the set are passed to CheckLostProperty. A repeat of an
      // acquired talent outside that set does nothing.
      if (GetTalentSet(Character).Contains(Property))
        Character.AcquiredTalentSet.Add(Property);
      else if (!Character.HasAcquiredTalent(Property))
      {
        var OldPropertySet = GetPropertySet(Character);

        Character.AcquiredTalentSet.Add(Property);

        Journal.GainTalent(Character, Property);

        CheckLostProperty(Pusher, Character, OldPropertySet.Except(GetPropertySet(Character)));
      }
    }
    internal void LoseTalent(Character Remover, Character Character, Property Property)
    {
      // A property not in the talent set is just removed. If it is in the set and was acquired,
      // the old acquired talents are copied before removal, so ChangeTalents can compare old and
      // new before abilities are rechecked.
      if (!GetTalentSet(Character).Contains(Property))
        Character.AcquiredTalentSet.Remove(Property);
      else if (Character.HasAcquiredTalent(Property))
      {
        var OldTalentSet = new PropertySet();
        OldTalentSet.Assign(Character.AcquiredTalentSet);

        Character.AcquiredTalentSet.Remove(Property);
        ChangeTalents(Remover, Character, OldTalentSet, Character.AcquiredTalentSet);

        CheckAbilities(Remover, Character);
      }
    }
    internal int GetBoonCost(Character PlayerCharacter, Character VendorCharacter, Boon Boon)
    {
      // The base boon cost doubles for a wanted character, for example 30 karma becomes 60.
      var Result = Boon.Cost;

      // double the karma cost if their character is wanted.
      if (PlayerCharacter.IsWanted())
        Result *= 2;

      return Result;
    }
    internal void GrantBoon(Character PlayerCharacter, Character VendorCharacter, Interaction Interaction, Boon Boon)
    {
      if (PlayerCharacter.Revenant)
        return; // no benefit for revenants because this would disrupt combat (e.g. Restoration splits a target stack).

      var EffectDelay = GetActionDelay(PlayerCharacter);

      var BoonCost = GetBoonCost(PlayerCharacter, VendorCharacter, Boon);

      // Karma is taken before any effect runs, and this method itself makes no balance check.
      KarmaCharacter(PlayerCharacter, -BoonCost);

      Journal.GrantBoon(PlayerCharacter, Boon);

      SetBusy(PlayerCharacter, EffectDelay);
      SetBusy(VendorCharacter, EffectDelay);

      ConductCount(PlayerCharacter, C => C.Boons);

      Asset SplitAsset = null;

      // NOTE: This needs to be performed before ANY effects are applied because the asset might be repaired.
      if (Boon.Cast?.AssetIndividualised == true && Interaction.TargetAsset != null && Interaction.TargetAsset.Quantity > 1 && !Interaction.TargetAsset.Item.IsBundled)
        SplitAsset = Interaction.TargetAsset.Split(Interaction.TargetAsset.Quantity - 1);

      try
      {
        if (Boon.Cast != null && Boon.Cast.Strike != null)
        {
          Story.Emitting(Interaction.TargetSquare, Boon.Cast.Strike.Sonic, Boon.Cast.Audibility, false, false);

          ApplyStrike(Interaction, EffectDelay, Boon.Cast.Strike, Boon.Cast.Audibility, Boon.Apply.Effects, Boon.Cast.Terminates);
        }
        else
          ApplyEffects(Interaction, Boon.Apply.Effects);
      }
      finally
      {
        if (SplitAsset != null)
        {
          if (PlayerCharacter.Inventory.HasAsset(Interaction.TargetAsset))
            GainCarriedAsset(PlayerCharacter, SplitAsset);
          else
            PlayerCharacter.GetReachStash().Add(SplitAsset);
        }
        else
        {
          if (Interaction.TargetAsset != null)
            AdjustAsset(Interaction.TargetCharacter ?? PlayerCharacter, Interaction.TargetAsset);
        }
      }
    }
    internal Gold GetServiceCost(Character PlayerCharacter, Character VendorCharacter, Service Service)
    {
      // The service's gold cost doubles for a wanted character.
      var Result = Service.Cost;

      // double the coin cost if their character is wanted.
      if (PlayerCharacter.IsWanted())
        Result *= 2;

      return Result;
    }
    internal void GrantService(Character PlayerCharacter, Character VendorCharacter, Interaction Interaction, Service Service)
    {
      var EffectDelay = GetActionDelay(PlayerCharacter);

      var ServiceCost = GetServiceCost(PlayerCharacter, VendorCharacter, Service).GetCoins();

      // Effects run only if the coins moved from player to vendor. On failure only the player is
      // kept busy and the denial is journaled, so the vendor stays free.
      if (TransferCoins(PlayerCharacter, VendorCharacter, ServiceCost))
      {
        Journal.GrantService(PlayerCharacter, Service);

        SetBusy(PlayerCharacter, EffectDelay);
        SetBusy(VendorCharacter, EffectDelay);

        ConductCount(PlayerCharacter, C => C.Services);

        if (Service.Cast != null && Service.Cast.Strike != null)
        {
          Story.Emitting(Interaction.TargetSquare, Service.Cast.Strike.Sonic, Service.Cast.Audibility, false, false);

          ApplyStrike(Interaction, EffectDelay, Service.Cast.Strike, Service.Cast.Audibility, Service.Apply.Effects, Service.Cast.Terminates);
        }
        else
          ApplyEffects(Interaction, Service.Apply.Effects);
      }
      else
      {
        SetBusy(PlayerCharacter, EffectDelay);

        Journal.DenyService(PlayerCharacter, Service);
      }
    }
    internal void ApplyStrike(Interaction Interaction, Delay Delay, Strike Strike, int Audibility, IEnumerable<Effect> Effects, bool Terminates = false)
    {
      var TargetSquare = Interaction.TargetSquare;

      // Any positive audibility alerts only the squares at range Sq1, whatever its size. Zero
      // alerts nobody.
      Story.Striking(Delay, TargetSquare, Strike);
      AlertArea(TargetSquare, Audibility > 0 ? Range.Sq1 : Range.Sq0);

      ApplyArea(Interaction, Effects, Terminates);
    }
    internal void ApplyExplosion(Interaction Interaction, Delay Delay, Explosion Explosion, int Audibility, IEnumerable<Effect> Effects, bool Terminates = false)
    {
      var SourceCharacter = Interaction.SourceCharacter;
      var SourceSquare = Interaction.SourceSquare;
      var TargetSquare = Interaction.TargetSquare;
      var SourceAsset = Interaction.SourceAsset;
      var SourceFixture = Interaction.SourceFixture;
      var TargetAsset = Interaction.TargetAsset;
      var TargetCause = Interaction.Cause;

      Story.Emitting(TargetSquare, Explosion.Sonic, Audibility, false, false);
      Story.Exploding(Delay, TargetSquare, Explosion);

      // Unlike ApplyStrike, the alert range here grows with the audibility.
      AlertArea(TargetSquare, Range.FromSquares(Audibility));

      // 9 squares from x - 1,y - 1 to x + 1,y + 1
      Interaction[] DamageArray = new Interaction[9];
      int DamageCount = 0;

      // Builds one interaction for each on-map square of the 3×3 block around the target, each
      // facing away from the centre. An edge or corner target gives fewer than 9.
      for (var SquareX = TargetSquare.X - 1; SquareX <= TargetSquare.X + 1; SquareX++)
      {
        for (var SquareY = TargetSquare.Y - 1; SquareY <= TargetSquare.Y + 1; SquareY++)
        {
          var ValidSquare = (TargetSquare.Map.IsValid(SquareX, SquareY)) ? TargetSquare.Map[SquareX, SquareY] : null;

          if (ValidSquare != null)
          {
            var AreaDirection = TargetSquare.AsDirection(ValidSquare);
            DamageArray[DamageCount++] = new Interaction(SourceSquare, SourceCharacter, SourceAsset, SourceFixture, ValidSquare, ValidSquare.Character, TargetAsset, AreaDirection, TargetCause);
          }
        }
      }

      // Every interaction is built before any effect is applied, so each one holds the character
      // that was on its square when the explosion began.
      for (var EffectIndex = 0; EffectIndex < DamageCount; EffectIndex++)
        ApplyArea(DamageArray[EffectIndex], Effects, Terminates);
    }
  }
}
