using System;
using System.Collections.Generic;
using System.Linq;
using Inv;
using Inv.Support;

namespace Pathos
{
  internal sealed partial class Engine
  {
    /// <summary>
    /// Applies the effects once. Unless the cast terminates, it then applies them again to the
    /// other half of a mounted pair, or to the bare square when the interaction's target is not the
    /// square's occupant.
    /// </summary>
    internal void ApplyArea(Interaction Interaction, IEnumerable<Effect> Effects, bool Terminates)
    {
      ApplyEffects(Interaction, Effects);

      if (!Terminates)
      {
        var TargetCharacter = Interaction.TargetSquare.Character;
        // Rider is checked before steed, so whichever half of a pair was hit, the other half gets
        // the second application.
        if (TargetCharacter != null && TargetCharacter.Rider != null)
          ApplyEffects(new Interaction(Interaction.SourceSquare, Interaction.SourceCharacter, Interaction.SourceAsset, Interaction.SourceFixture, Interaction.TargetSquare, TargetCharacter.Rider, Interaction.TargetAsset, Interaction.Cause), Effects);
        else if (TargetCharacter != null && TargetCharacter.Steed != null)
          ApplyEffects(new Interaction(Interaction.SourceSquare, Interaction.SourceCharacter, Interaction.SourceAsset, Interaction.SourceFixture, Interaction.TargetSquare, TargetCharacter.Steed, Interaction.TargetAsset, Interaction.Cause), Effects);
        else if (Interaction.TargetCharacter != null && (TargetCharacter == null || TargetCharacter != Interaction.TargetCharacter))
          ApplyEffects(new Interaction(Interaction.SourceSquare, Interaction.SourceCharacter, Interaction.SourceAsset, Interaction.SourceFixture, Interaction.TargetSquare, null, null, Interaction.Cause), Effects);
      }
    }
    internal void ApplyEffects(Interaction Interaction, IEnumerable<Effect> Effects)
    {
      Reactor.Execute(Interaction, Effects);
    }
    internal void BreakContents(Square Square, Element Element, Container Container)
    {
      // A set, so each distinct sound is emitted once however many items break.
      var Sonics = new HashSet<Sonic>();
      var BreakChance = Chance.OneIn3;

      // ToArray takes a snapshot, because Remove below changes the stash during the loop.
      foreach (var Asset in Container.Stash.GetAssets().ToArray())
      {
        if (Asset.IsDestructible() && Asset.Item.HasWeakness(Element))
        {
          var BreakQuantity = Asset.Quantity;
          // Each unit rolls separately at one in three. The quantity is read once up front,
          // because Split reduces Quantity inside the loop.
          for (var A = 0; A < BreakQuantity; A++)
          {
            if (RandomSupport.Hit(BreakChance))
            {
              // The impact sonic takes precedence over the item's own. It is read before Split or
              // Remove change the asset.
              var AssetSonic = Asset.Item.Impact?.Sonic ?? Asset.Item.Sonic;

              Asset.Split(1);
              if (Asset.Quantity <= 0)
                Container.Stash.Remove(Asset); // all assets destroyed.

              if (AssetSonic != null)
                Sonics.Add(AssetSonic);
            }
          }
        }
      }

      foreach (var Sonic in Sonics)
        Story.Emitting(Square, Sonic, 10, false, false);
    }
    internal void UnstuckCharacter(Character Character)
    {
      var Burden = Character.GetStuck();
      if (Burden != null && !Burden.IsStill())
      {
        // A mounted pair is handled through the rider.
        var MainCharacter = Character.Rider ?? Character;

        // An engulfed character is not the occupant of its own square, so it has to be placed
        // somewhere else.
        if (Burden.IsEngulfment() && MainCharacter.Square.Character != MainCharacter)
        {
          Square PlaceSquare = null;
          // The square next to it toward the actor's current target is preferred. If that square
          // is missing or occupied, the nearest free square within 10 is used.
          IfActor(MainCharacter, (Actor) =>
          {
            if (Actor.Target.Square != null)
              PlaceSquare = MainCharacter.Square.Adjacent(MainCharacter.Square.AsDirection(Actor.Target.Square), 1);
          });

          if (PlaceSquare == null || PlaceSquare.IsOccupied())
            PlaceSquare = ConcentricFindSquare(MainCharacter.Square, 10);

          ActorInterrupt(MainCharacter);

          // With no free square, the pair ends in a kill. The arguments to KillCharacter are
          // swapped when the held one is an actor held by a character.
          if (PlaceSquare == null)
          {
            if (IsActor(MainCharacter) && Burden.IsHoldingCharacter())
              KillCharacter(MainCharacter, Burden.HoldingCharacter);
            else
              KillCharacter(Burden.HoldingCharacter, MainCharacter);
          }
          else
          {
            MoveCharacter(MainCharacter, PlaceSquare);
          }

          // The holder stays busy for the slower of the two move delays.
          if (Burden.IsHoldingCharacter() && !Burden.HoldingCharacter.Deceased)
            SetBusy(Burden.HoldingCharacter, Delay.Max(GetMoveDelay(Burden.HoldingCharacter), GetMoveDelay(MainCharacter)));
        }

        // The journal names the steed when there is one.
        Journal.Unstuck(MainCharacter.Steed ?? MainCharacter);

        // Clears the burden on the character passed in, which is where GetStuck found it.
        Character.Unstuck();
      }
    }
    internal void CastEffects(Character Character, Asset SourceAsset, Fixture SourceFixture, Asset TargetAsset, Cast Cast, Delay Delay, Direction Direction, IEnumerable<Effect> Effects)
    {
      // With no cast, or a cast that filters assets, the effects apply straight to the caster and
      // the target asset, with no travel.
      if (Cast == null || Cast.AssetFilter != null)
      {
        ApplyEffects(new Interaction(Character.Square, Character, SourceAsset, SourceFixture, Character.Square, Character, TargetAsset, Direction, null), Effects);
      }
      else
      {
        var Square = Character.Square;

        if (Square == null)
          return;

        // A directed cast from a void square fizzles; an undirected one carries on.
        if (Square.IsVoid() && Direction != Direction.None)
        {
          FizzleCharacter(Character);
        }
        else
        {
          var TargetSquare = Square;

          var Beam = Direction;
          // An undirected cast has zero range. Otherwise the range dice are rolled once for the
          // whole cast.
          var CastRange = Beam == Direction.None ? Range.Sq0 : Range.FromSquares(RandomSupport.Roll(Cast.RangeDice));

          if (Cast.Beam != null)
          {
            Story.Emitting(Square, Cast.Beam.Sonic, Cast.Audibility, false, false);

            var CastDelay = Delay;
            var Interactions = new DistinctList<Interaction>();

            // When engulfed, the beam first hits the engulfer from the caster's own square.
            if (Character.IsEngulfed())
            {
              Story.Beaming(CastDelay, Square, Beam, Cast.Beam);

              Interactions.Add(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, Character.GetStuck().HoldingCharacter, null, Beam, null));
            }

            // GetSquares is a square count here, so it only sets the dictionary's initial
            // capacity.
            var AreaSquares = new Dictionary<Square, EnumSet<Direction>>(CastRange.GetSquares());

            foreach (var BeamSegment in CastBeamSegments(Cast, TargetSquare, Beam, CastRange))
            {
              var AreaSquare = BeamSegment.Square;
              var AreaDirection = BeamSegment.Direction;

              // Each segment is one turn later than the one before, so the beam animates outward.
              CastDelay++;

              if (AreaSquare.Wall != null && AreaSquare.Wall.IsIllusionary())
                RemoveWall(AreaSquare, CastDelay);

              // A character is affected once per direction through a square. A bounce crossing it
              // the other way hits again; a repeat in the same direction does not.
              var DirectionSet = AreaSquares.GetOrAdd(AreaSquare, S => EnumSet<Direction>.Empty);
              var AlreadyAffected = DirectionSet.Contains(AreaDirection);
              AreaSquares[AreaSquare] = DirectionSet.Union(AreaDirection);

              Story.Beaming(CastDelay, AreaSquare, AreaDirection, Cast.Beam);
              // Audible casts alert one square around each segment; silent ones alert only the
              // segment itself.
              AlertArea(AreaSquare, Cast.Audibility > 0 ? Range.Sq1 : Range.Sq0);

              var AreaCharacter = AreaSquare.Character;
              if (AreaCharacter != null)
              {
                if (!AlreadyAffected && (!Cast.Beholds || CanSee(AreaCharacter)))
                  Interactions.Add(new Interaction(Square, Character, SourceAsset, SourceFixture, AreaSquare, CheckBeamDodge(Character, AreaCharacter), null, AreaDirection, null));
              }
              else
              { 
                Interactions.Add(new Interaction(Square, Character, SourceAsset, SourceFixture, AreaSquare, null, null, AreaDirection, null));
              }
            }

            // Effects run only after the whole path is traced, so nothing they change can alter
            // this beam's path.
            foreach (var Interaction in Interactions)
              ApplyArea(Interaction, Effects, Cast.Terminates);
          }
          else
          {
            if (Cast.Strike != null)
              Story.Emitting(Square, Cast.Strike.Sonic, Cast.Audibility, false, false);

            var CastDelay = Delay;

            if (Character.IsEngulfed())
            {
              if (!Cast.Beholds)
              {
                if (Cast.Explosion != null)
                {
                  // The caster gets the effects directly unless it is the square's occupant,
                  // because the explosion centres on that occupant.
                  if (TargetSquare.Character != Character)
                    ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, Character, null, Direction, null), Effects);

                  ApplyExplosion(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, TargetSquare.Character, null, Direction, null), CastDelay, Cast.Explosion, Cast.Audibility, Effects, Cast.Terminates);
                }
                else if (Cast.Strike != null)
                {
                  // An undirected strike hits the caster; a directed one hits the square's
                  // occupant.
                  if (Direction == Direction.None)
                    ApplyStrike(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, Character, null, Direction, null), CastDelay, Cast.Strike, Cast.Audibility, Effects, Cast.Terminates);
                  else
                    ApplyStrike(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, TargetSquare.Character, null, Direction, null), CastDelay, Cast.Strike, Cast.Audibility, Effects, Cast.Terminates);
                }
                else
                {
                  if (Direction == Direction.None)
                    ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, Character, null, Direction, null), Effects);
                  else
                    ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, TargetSquare.Character, null, Direction, null), Effects);
                }
                return;
              }
            }
            else
            {
              // Walks one square per step up to the rolled range, each step one turn later. With
              // zero range the loop is skipped, and the end hit lands on the caster's own square.
              for (var RangeIndex = 1; RangeIndex <= CastRange.GetSquares(); RangeIndex++)
              {
                CastDelay++;

                var NewSquare = TargetSquare.Adjacent(Direction);
                if (NewSquare == null)
                {
                  // Off the map there is no end square, so the end hit below is skipped.
                  TargetSquare = null;
                  break;
                }
                else
                {
                  TargetSquare = NewSquare;
                }

                // Stops at the last square, a solid wall, a closed or secret door, or a square
                // with no floor. The square where it stops still takes the end hit below.
                if (RangeIndex == CastRange.GetSquares() || TargetSquare.Wall != null && !TargetSquare.Wall.IsIllusionary() || TargetSquare.Door != null && (TargetSquare.Door.IsClosed || TargetSquare.Door.Secret) || TargetSquare.Floor == null)
                  break;

                if (TargetSquare.Character != null)
                {
                  if (Cast.Reflects && PropertyLookup.Reflective.Found(GetPropertySet(TargetSquare.Character)))
                  {
                    // A reflection reverses the direction and carries on. The step counter still
                    // advances, so the bounce uses up range.
                    Direction = Direction.Reverse();
                    continue;
                  }
                  else if (!Cast.Penetrates)
                  {
                    // A cast that does not penetrate stops at the first character, which then
                    // takes the end hit.
                    break;
                  }
                  else if (!Cast.Beholds || CanSee(TargetSquare.Character))
                  {
                    if (Cast.Strike != null)
                      ApplyStrike(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, CheckBeamDodge(Character, TargetSquare.Character), null, Direction, null), CastDelay, Cast.Strike, Cast.Audibility, Effects, Cast.Terminates);
                    else if (Cast.Explosion != null)
                      ApplyExplosion(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, TargetSquare.Character, null, Direction, null), CastDelay, Cast.Explosion, Cast.Audibility, Effects, Cast.Terminates);
                    else
                      ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, CheckBeamDodge(Character, TargetSquare.Character), null, Direction, null), Effects);
                  }
                }
                else
                {
                  if (Cast.Strike != null)
                  {
                    // On a square with no character, a strike lands only if the cast hits objects
                    // and the square has a trap, boulder, fixture, door or assets.
                    if (Cast.Objects && (TargetSquare.Trap != null || TargetSquare.Boulder != null || TargetSquare.Fixture != null || TargetSquare.Door != null || TargetSquare.HasAssets()))
                      ApplyStrike(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, null, null, Direction, null), CastDelay, Cast.Strike, Cast.Audibility, Effects, Cast.Terminates);
                  }
                  else
                  {
                    ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, null, null, Direction, null), Effects);
                  }
                }
              }

              // The end hit is skipped when off the map, when a beholding cast cannot see the
              // occupant, or when a reflecting cast meets a reflective occupant.
              if (TargetSquare != null && (!Cast.Beholds || TargetSquare.Character == null || CanSee(TargetSquare.Character)) && (!Cast.Reflects || TargetSquare.Character == null || !PropertyLookup.Reflective.Found(GetPropertySet(TargetSquare.Character))))
              {
                if (Cast.Explosion != null)
                  ApplyExplosion(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, TargetSquare.Character, TargetAsset, Direction, null), CastDelay, Cast.Explosion, Cast.Audibility, Effects, Cast.Terminates);
                else if (Cast.Strike != null)
                  ApplyStrike(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, CheckBeamDodge(Character, TargetSquare.Character), TargetAsset, Direction, null), CastDelay, Cast.Strike, Cast.Audibility, Effects, Cast.Terminates);
                else
                  ApplyEffects(new Interaction(Square, Character, SourceAsset, SourceFixture, TargetSquare, CheckBeamDodge(Character, TargetSquare.Character), TargetAsset, Direction, null), Effects);
              }
            }
          }
        }
      }
    }
    internal Asset RemoveEquipmentAsset(Character Character, Equipment Equipment, int RemoveQuantity)
    {
      var Asset = Equipment.Asset;

      // An empty slot still costs an action.
      if (Asset == null)
      {
        SetBusy(Character, GetActionDelay(Character));

        return null;
      }

      {
        // A denial also costs the action and shows its reason as a caption.
        var Denial = Generator.AskEquip(Character, Equipment.Slot);
        if (Denial != null)
        {
          SetBusy(Character, GetActionDelay(Character));
          Story.Caption(Character.Square, Colour.White, Denial);
          return null;
        }
      }

      // A cursed item stays on. The curse becomes known and the action is spent.
      if (Asset.IsCursed())
      {
        if (!Asset.Divined)
          Asset.SetDivined();

        var TakeDelay = GetActionDelay(Character);
        SetBusy(Character, TakeDelay);
        Story.Invoking(TakeDelay, Character.Square, Asset, Colour.Red);
        Story.Caption(Character.Square, Colour.White, Literal.CURSED);
        Journal.CursedEquipment(Character, Equipment);
        return null;
      }

      var Equip = Asset.Item.Equip;
      // Without equip data, removal takes 10 turns, one normal-speed action.
      var RemoveDelay = Equip != null ? Equip.Delay : Delay.FromTurns(10);
      SetBusy(Character, RemoveDelay);
      Story.Invoking(RemoveDelay, Character.Square, Asset, Colour.Black);
      if (Equip != null)
        Story.Emitting(Character.Square, Equip.Sonic, 5, false, false);
      else
        Story.Emitting(Character.Square, Asset.DropSonic, 5, false, false);

      // Zero means the whole stack. A smaller quantity is split off and the rest stays equipped.
      if (RemoveQuantity == 0 || RemoveQuantity >= Asset.Quantity)
        Equipment.RemoveAsset(Asset);
      else
        Asset = Asset.Split(RemoveQuantity);

      Journal.RemoveAsset(Character, Asset);

      return Asset;
    }
    internal void MoveCharacter(Character Character, Square ToSquare)
    {
      // Only actors get resolved properties; for anyone else this stays null.
      var LocalCharacterResolvedPropertySet = (ResolvedPropertySet)null;
      if (ToSquare != null)
      {
        IfActor(Character, (Actor) =>
        {
          LocalCharacterResolvedPropertySet = Actor.GetResolvedProperties();
          ApplyResolvedProperties(LocalCharacterResolvedPropertySet, ToSquare.Stash);
        });
      }

      var FromSquare = Character.Square;

      if (FromSquare != null)
      {
        var TrapInstance = FromSquare.Trap;
        // Leaving a trap runs its release sequence only when nothing else holds it down: no
        // boulder, and assets under the activation weight.
        if (TrapInstance != null && TrapInstance.ReleaseSequence != null && FromSquare.Boulder == null && FromSquare.TotalAssetWeight() < Rules.ActivateTrapWeight)
          ExecuteSequence(Character, TrapInstance.ReleaseSequence);
      }

      Character.Move(ToSquare);

      if (Character.Rider != null)
      {
        // A steed that moves leaves its rider behind on the old square, dismounted.
        Character.Rider.Move(FromSquare);
        Character.Rider.Dismount();
        if (ToSquare != null && CanVoice(Character))
        {
          var RiderSonic = Character.GetSonic();
          if (RiderSonic != null)
            Story.Emitting(ToSquare, RiderSonic, 5, false, false);
        }
      }

      if (Character.Steed != null)
      {
        // A rider takes its steed along. One move in 50 trains the mount skill, if the steed has
        // one.
        Character.Steed.Move(ToSquare);
        if (ToSquare != null && RandomSupport.Hit(Chance.OneIn50))
        {
          var MountSkill = Character.Steed.GetFigure().MountSkill;
          if (MountSkill != null)
            ImproveCompetency(Character, MountSkill, false);
        }
      }

      if (Character.IsEngulfing())
        Character.Stomach.Consumed.Move(ToSquare);

      if (Character.IsWormHead())
      {
        // Wormheads can teleport <1 square away, so closest can be null (not adjacent) or the same square.
        var ClosestSquare = FromSquare;
        if (ToSquare != null)
        {
          // If the head moved more than one square, the first tail segment goes to a square next
          // to the new head position.
          if (ClosestSquare == null || ClosestSquare.AsRange(ToSquare) > 1)
            ClosestSquare = ConcentricFindSquare(ToSquare, 1, S => S.IsAdjacent(ToSquare));
        }

        // Each segment moves into the square the segment ahead of it left. Once the head is dead
        // or no square is found, the remaining tail is truncated and taken off the map.
        foreach (var TailPart in Character.Worm.Tails)
        {
          if (Character.Deceased || ClosestSquare == null)
          {
            foreach (var TruncatedTailPart in Character.Worm.Truncate(TailPart))
              TruncatedTailPart.Move(null);
            break;
          }
          else
          {
            var TailMoveFromSquare = TailPart.Square;
            MoveCharacter(TailPart, ClosestSquare);
            // A segment that did not arrive ends the chain, and the segments behind it stay where
            // they are.
            if (TailPart.Square != ClosestSquare)
              break;

            // The next target is the square this segment left, or any square beside this one when
            // it came from off the map or from further away.
            if (TailMoveFromSquare == null || ClosestSquare.AsRange(TailMoveFromSquare) > 1)
              ClosestSquare = ConcentricFindSquare(ClosestSquare, 1);
            else
              ClosestSquare = TailMoveFromSquare;
          }
        }
      }

      if (ToSquare != null)
      {
        if (ToSquare.Floor != null)
        {
          var GroundContent = ToSquare.Floor.Ground;
          if (GroundContent.Reactions.Count > 0)
          {
            var CharacterElement = Character.GetMaterial().Element;
            if (CharacterElement != null)
              ApplyReactions(new Interaction(Character, null), GroundContent.Reactions, CharacterElement);
          }
        }

        // Sinking is judged on the square left, with the properties resolved before the move.
        CheckTerrain(Character, !IsSunken(FromSquare, Character, LocalCharacterResolvedPropertySet));

        var TrapInstance = ToSquare.Trap;
        if (TrapInstance != null)
        {
          var Device = TrapInstance.Device;

          // The trap is pressed only when assets or a boulder are not already weighing the square
          // down and the character has none of the device's escape properties.
          if (TrapInstance.PressSequence != null && ToSquare.TotalAssetWeight() < Rules.ActivateTrapWeight && ToSquare.Boulder == null && !LocalCharacterResolvedPropertySet.ContainsAny(Device.EscapeProperties))
            ExecuteSequence(Character, TrapInstance.PressSequence);

          // Arriving with no previous square onto a revealed underground trap sticks the character
          // without a jump caption.
          if (FromSquare == null && TrapInstance.Revealed && Device.StuckUnderground)
          {
            if (Device.StuckDice != null)
              Character.SetStuck(RandomSupport.Roll(Device.StuckDice.Value));
          }
          else if (TrapInstance.Revealed && Device.StuckUnderground && !LocalCharacterResolvedPropertySet.ContainsAny(Device.EscapeProperties) && CanJump(Character, out var _, false))
          {
            Story.Caption(ToSquare, Colour.White, Literal.JUMP);

            if (Device.StuckDice != null)
              Character.SetStuck(RandomSupport.Roll(Device.StuckDice.Value));
          }
          else
          {
            TrapSquare(Character, ToSquare);
          }
        }

        var SteedOrCharacter = Character.Steed ?? Character;
        // An allied character, or its steed, with a sonic and HandleDivining reacts to an unbroken
        // fixture of negative sanctity or to cursed assets underfoot.
        if (SteedOrCharacter.GetSonic() != null && IsActorAllied(SteedOrCharacter) && PropertyLookup.HandleDivining.Found(GetPropertySet(SteedOrCharacter)))
        {
          var Fixture = ToSquare.Fixture;
          var FixturePresent = Fixture != null && !Fixture.Broken && Fixture.Sanctity.IsNegative;
          var CursedTotalAssets = ToSquare.GetAssets().Any(A => A.IsCursed());
          if (FixturePresent || CursedTotalAssets)
          {
            ExclaimCharacter(SteedOrCharacter, false);

            // Only when some actor observes it, and at most one thing is divined per move, the
            // fixture before any asset.
            foreach (var Actor in Adventure.GetActors())
            {
              if (IsObservableCharacter(Actor.Character, SteedOrCharacter))
              {
                if (FixturePresent && !Fixture.Divined)
                {
                  Fixture.SetDivined(true);
                  break;
                }

                var CursedAsset = ToSquare.GetAssets().Where(A => !A.Divined && A.IsCursed()).GetRandomOrNull();
                if (CursedAsset == null)
                  break;

                CursedAsset.SetDivined();
                break;
              }
            }
          }
        }
      }
    }
    internal void ExclaimCharacter(Character Character, bool Delayed, Sonic Sonic = null)
    {
      // An explicit sonic overrides the character's own. Motionless or voiceless characters make
      // no sound.
      var CharacterSonic = Sonic ?? Character.GetSonic();

      if (IsMotionless(Character) || CharacterSonic == null)
        return;

      var CharacterSquare = Character.Square;

      if (CanVoice(Character))
        Story.Emitting(CharacterSquare, CharacterSonic, 5, Delayed, true);
    }
    internal void TeleportAsset(Square SourceSquare, Character Character, Asset Asset, Square TeleportSquare)
    {
      // An asset the character is animating stays where it is.
      if (Character != null && Character.IsAnimatedAsset(Asset))
        return;

      // The asset is taken from the first place that holds it: equipped, carried, within reach, or
      // the source square. If none holds it, nothing happens.
      if (Character != null && Character.Inventory.IsEquipped(Asset))
        Character.Inventory.GetEquipment(Asset).RemoveAsset(Asset);
      else if (Character != null && Character.Inventory.IsCarried(Asset))
        LoseCarriedAsset(Character, Asset);
      else if (Character != null && CanReachAsset(Character, Asset))
        Character.ReachAsset(Asset);
      else if (SourceSquare.HasAsset(Asset))
        SourceSquare.RemoveAsset(Asset);
      else
        return;

      ActorInterrupt(Character);

      Story.Invoking(Delay.HalfSecond, TeleportSquare, Asset, Colour.White);
      Story.Emitting(TeleportSquare, Asset.DropSonic, 1, false, false);

      if (Character != null)
        Journal.TeleportAsset(Character, Asset);

      LandAsset(Character, TeleportSquare, Asset, false);
    }
    internal void TeleportCharacter(Character Character, Square TeleportSquare, bool MasterMode = false)
    {
      // A mounted pair teleports as the rider, taking the steed along; a worm tail teleports the
      // whole worm through its head.
      var TeleportCharacter = Character.Rider ?? Character;

      if (TeleportCharacter.IsWormTail())
        TeleportCharacter = TeleportCharacter.Worm.Head;

      if (!TeleportCharacter.Deceased && !Character.TeleportFatigued)
      {
        var SourceSquare = TeleportCharacter.Square;
        var NewSquare = TeleportSquare ?? RandomTeleportCharacterSquare(TeleportCharacter.Square.Map, TeleportCharacter.Square, TeleportCharacter);

        // A restricted zone at either end blocks the teleport unless in master mode, and the
        // destination must be enterable.
        if (SourceSquare != null && ((SourceSquare.Zone == null || !SourceSquare.Zone.IsAccessRestricted()) || MasterMode) && NewSquare != null && ((NewSquare.Zone == null || !NewSquare.Zone.IsAccessRestricted()) || MasterMode) && CanEnter(NewSquare, TeleportCharacter, null))
        {
          ActorInterrupt(TeleportCharacter);

          ConductCount(TeleportCharacter, C => C.Teleports);

          // Anyone targeting the teleporter loses that target.
          foreach (var Actor in Adventure.GetActors())
          {
            if (Actor.Target.Character == TeleportCharacter)
              Actor.Target.Interrupt();
          }

          var FadingDelay = GetActionDelay(TeleportCharacter);

          // Master mode teleports make no sound.
          if (!MasterMode)
            Story.Emitting(SourceSquare, Manifest.Sonics.Teleport, 5, false, false);

          Story.FadingOut(FadingDelay, TeleportCharacter, SourceSquare);
          Story.Teleporting(FadingDelay, TeleportCharacter);

          if (TeleportCharacter.IsWormHead())
          {
            foreach (var TailCharacter in TeleportCharacter.Worm.Tails)
            {
              Story.FadingOut(FadingDelay, TailCharacter, TailCharacter.Square);
              Story.Teleporting(FadingDelay, TailCharacter);
            }
          }

          if (!MasterMode)
            Story.Emitting(NewSquare, Manifest.Sonics.Teleport, 5, false, false);

          // Set during the move, so a teleport started by anything the move triggers does nothing.
          // The finally clears it even if the move throws.
          TeleportCharacter.TeleportFatigued = true;

          try
          {
            MoveCharacter(TeleportCharacter, NewSquare);

            UnstuckCharacter(TeleportCharacter);

            RevealCharacter(TeleportCharacter);
          }
          finally
          {
            TeleportCharacter.TeleportFatigued = false;
          }
        }
        else
        {
          FizzleCharacter(TeleportCharacter);
        }
      }
    }
    internal void CancelAsset(Character SourceCharacter, Character TargetCharacter, Asset TargetAsset)
    {
      // Replicated assets are destroyed outright. Real ones are reset, and discovered again if
      // equipped.
      if (TargetAsset.Replicated)
      {
        StripAsset(SourceCharacter, TargetCharacter, TargetAsset);

        SalvageAsset(TargetCharacter, TargetCharacter.Square, TargetAsset);

        DestructAsset(TargetCharacter, TargetCharacter.Square, TargetAsset, Colour.Black);
      }
      else
      {
        Journal.CancelAsset(TargetCharacter, TargetAsset);

        ResetAsset(TargetCharacter.Square, TargetCharacter, TargetAsset);

        if (TargetCharacter.Inventory.IsEquipped(TargetAsset))
          DiscoverAsset(TargetCharacter, TargetAsset);
      }
    }
    internal void PolymorphCharacter(Character Character, Entity PolymorphEntity)
    {
      // A given entity is a focused polymorph. Otherwise one is picked at random, and nothing
      // happens if none qualifies.
      var IsFocusedPolymorph = PolymorphEntity != null;

      var Polymorph = PolymorphEntity ?? RandomPolymorphEntity(Character);
      if (Polymorph == null)
        return;

      // Polymorphing into the current polymorph form reverts to the base form.
      if (Character.IsPolymorphed() && Character.Entity == Polymorph)
      {
        UnpolymorphCharacter(Character, IsFocusedPolymorph);
      }
      else if (Polymorph != null && Character.Entity != Polymorph && (!Character.IsPolymorphed() || Character.Polymorph.Entity != Polymorph))
      {
        // Extinct entities cannot be taken on.
        if (Adventure.World.IsExtinctEntity(Polymorph))
          return;

        ConductCount(Character, C => C.Polymorphs);

        ActorInterrupt(Character);

        EncounterEntity(Character, Polymorph);

        {
          // Life and mana keep their percentages across the change: 30 of 40 life (75%) becomes
          // 75% of the new total.
          var LifePercent = Character.GetLife().GetPercent();
          var ManaPercent = Character.GetMana().GetPercent();

          var OldGlyph = Character.GetGlyph();

          var NewPolymorph = new Polymorph()
          {
            Entity = Polymorph,
            Glyph = null,
          };

          NewPolymorph.CurrentForm.Assign(Polymorph.DefaultForm);
          NewPolymorph.MaximumForm.Assign(Polymorph.DefaultForm);

          Character.SetPolymorph(NewPolymorph);

          var AddConstitution = NewPolymorph.CurrentForm[Manifest.Attributes.constitution].GetModifier().GetRank();
          var AddWisdom = NewPolymorph.CurrentForm[Manifest.Attributes.wisdom].GetModifier().GetRank();

          if (Character.Level == 0)
          {
            // At level 0 there is a single roll: the hard base if set, otherwise one level die,
            // plus the modifier. Life is at least 1 and mana at least 0.
            NewPolymorph.Life.Advance(Math.Max(1, (Polymorph.LifeAdvancement.HardBase ?? RandomSupport.Roll(Polymorph.LifeAdvancement.LevelDice)) + AddConstitution));
            NewPolymorph.Mana.Advance(Math.Max(0, (Polymorph.ManaAdvancement.HardBase ?? RandomSupport.Roll(Polymorph.ManaAdvancement.LevelDice)) + AddWisdom));
          }
          else
          {
            if (Polymorph.LifeAdvancement.HardBase != null)
              NewPolymorph.Life.Advance(Math.Max(1, Polymorph.LifeAdvancement.HardBase.Value + AddConstitution));

            // A hard base stands in for the first level's roll. At level 3 that is the base plus 2
            // dice; without a base it is 3 dice.
            for (var Level = Polymorph.LifeAdvancement.HardBase != null ? 1 : 0; Level < Character.Level; Level++)
              NewPolymorph.Life.Advance(Math.Max(1, RandomSupport.Roll(Polymorph.LifeAdvancement.LevelDice) + AddConstitution));

            if (Polymorph.ManaAdvancement.HardBase != null)
              NewPolymorph.Mana.Advance(Math.Max(0, Polymorph.ManaAdvancement.HardBase.Value + AddWisdom));

            for (var Level = Polymorph.ManaAdvancement.HardBase != null ? 1 : 0; Level < Character.Level; Level++)
              NewPolymorph.Mana.Advance(Math.Max(0, RandomSupport.Roll(Polymorph.ManaAdvancement.LevelDice) + AddWisdom));
          }

          NewPolymorph.Life.SetPercent(LifePercent, 1);
          NewPolymorph.Mana.SetPercent(ManaPercent, 0);

          // A focused change checks drops first with the flag set; a random one checks them after
          // the announcement with it clear.
          if (IsFocusedPolymorph)
            CheckDrop(Character, true);

          var NewGlyph = Character.GetGlyph();

          if (!Character.Deceased)
          {
            // Busy is set only when idle, so an action already under way is not replaced.
            if (!Character.Activity.IsBusy(Adventure.Clock))
              SetBusy(Character, GetMoveDelay(Character));

            if (OldGlyph != NewGlyph)
              Story.Polymorphing(Character.Activity.GetBusy(Adventure.Clock), Character, OldGlyph, NewGlyph);

            Story.Emitting(Character.Square, Manifest.Sonics.Polymorph, 5, false, false);

            Journal.PolymorphCharacter(Character, Polymorph);
          }

          if (!IsFocusedPolymorph)
            CheckDrop(Character, false);

          CheckCharacter(Character);
        }
      }
    }
    internal void UnpolymorphCharacter(Character Character, bool IsVoluntary)
    {
      if (Character.IsPolymorphed())
      {
        var Polymorph = Character.Polymorph;

        var LifePercent = Polymorph.Life.GetPercent();
        var ManaPercent = Polymorph.Mana.GetPercent();

        var OldGlyph = Character.GetGlyph();

        // The percentages are read before SetPolymorph(null) drops the polymorph's pools.
        Character.SetPolymorph(null);

        if (!Character.Deceased)
        {
          ActorInterrupt(Character);

          Journal.UnpolymorphCharacter(Character, Polymorph.Entity);

          var NewGlyph = Character.GetGlyph();

          if (!Character.Activity.IsBusy(Adventure.Clock))
            SetBusy(Character, GetMoveDelay(Character));

          if (OldGlyph != NewGlyph)
            Story.Polymorphing(Character.Activity.GetBusy(Adventure.Clock), Character, OldGlyph, NewGlyph);

          Story.Emitting(Character.Square, Manifest.Sonics.Polymorph, 5, false, false);

          // If the polymorph's life ran out, life returns as constitution score / 100. A score of
          // 14 gives 0.14.
          if (LifePercent <= 0)
            LifePercent = Character.GetActiveForm(false)[Manifest.Attributes.constitution].Score / 100f;

          Character.Life.SetPercent(LifePercent, 1);
          Character.Mana.SetPercent(ManaPercent, 0);
        }

        CheckDrop(Character, IsVoluntary);

        CheckCharacter(Character);
      }
    }
    internal void ImpersonateCharacter(Character ImpersonatorCharacter, Character VictimCharacter)
    {
      ActorInterrupt(ImpersonatorCharacter);

      var Entity = VictimCharacter.GetEntity();
      var VictimHealth = VictimCharacter.GetLife();
      var VictimMagic = VictimCharacter.GetMana();

      EncounterEntity(ImpersonatorCharacter, Entity);

      var NewPolymorph = new Polymorph()
      {
        Name = VictimCharacter.Name,
        Entity = Entity,
        Glyph = VictimCharacter.GetGlyph()
      };

      // Both pools start full at the victim's totals, not at its current values.
      NewPolymorph.Life.Set(VictimHealth.Total, VictimHealth.Total);
      NewPolymorph.Mana.Set(VictimMagic.Total, VictimMagic.Total);

      NewPolymorph.CurrentForm.Assign(VictimCharacter.CurrentForm);
      NewPolymorph.MaximumForm.Assign(VictimCharacter.MaximumForm);

      // Skills and spells are granted to the impersonator itself, not stored on the polymorph.
      foreach (var VictimQualification in VictimCharacter.Competencies)
        ImpersonatorCharacter.ForceCompetency(VictimQualification.Skill).Set(VictimQualification.Qualification, VictimQualification.Rating);

      if (VictimCharacter.Knowledge.HasMasteries())
      {
        foreach (var Mastery in VictimCharacter.Knowledge.GetMasteries())
          ImpersonatorCharacter.Knowledge.LearnSpell(Mastery.Spell, Mastery.Level);
      }

      ImpersonatorCharacter.SetPolymorph(NewPolymorph);

      foreach (var Slot in Manifest.Slots.List)
      {
        var VictimEquipment = VictimCharacter.Inventory.GetEquipment(Slot);
        var ImpersonatorEquipment = ImpersonatorCharacter.Inventory.GetEquipment(Slot);

        // Equipped gear that does not match the victim's comes off. Real pieces go to the pack;
        // replicas are not kept.
        if (ImpersonatorEquipment.Asset != null && (VictimEquipment.Asset == null || VictimEquipment.Asset.Item != ImpersonatorEquipment.Asset.Item))
        {
          var EquipmentAsset = ImpersonatorEquipment.RemoveAsset();
          if (!EquipmentAsset.Replicated)
            GainCarriedAsset(ImpersonatorCharacter, EquipmentAsset);
        }

        // An empty slot gets a replicated copy of the victim's real item, with mundane sanctity.
        if (ImpersonatorEquipment.Asset == null && VictimEquipment.Asset != null && !VictimEquipment.Asset.Replicated)
        {
          var DeceitfulAsset = VictimEquipment.Asset.Duplicate(VictimEquipment.Asset.Quantity);

          if (DeceitfulAsset.HasSanctity)
            DeceitfulAsset.SetSanctity(Manifest.Sanctities.Mundane);

          DeceitfulAsset.SetReplicated();

          ImpersonatorEquipment.EquipAsset(DeceitfulAsset);
        }
      }

      Story.Emitting(ImpersonatorCharacter.Square, Manifest.Sonics.Polymorph, 5, false, false);

      CheckDrop(ImpersonatorCharacter, true);

      Journal.ImpersonateCharacter(ImpersonatorCharacter, VictimCharacter);

      CheckCharacter(ImpersonatorCharacter);
    }
    internal void ExpelStomachAssets(Character Character)
    {
      var Stomach = Character.Stomach;

      foreach (var Asset in Stomach.RemoveAssets())
        Character.Square.PlaceAsset(Asset);
    }
    internal void ExpelStomachConsumed(Character Character, Delay ExpelDelay)
    {
      var EnclosedCharacter = Character.Stomach.Consumed;

      // Swallowed assets drop first, onto the engulfer's square.
      ExpelStomachAssets(Character);

      if (EnclosedCharacter != null && !EnclosedCharacter.Deceased)
      {
        var NewSquare = Character.Square;
        // The freed character takes the engulfer's square if it is empty, otherwise the nearest
        // free square within 10.
        if (NewSquare.Character != null)
          NewSquare = ConcentricFindSquare(NewSquare, 10);

        if (NewSquare != null)
        {
          EnclosedCharacter.Move(NewSquare);

          SetBusy(EnclosedCharacter, ExpelDelay);

          Story.FadingIn(ExpelDelay, EnclosedCharacter);

          Journal.Expelled(EnclosedCharacter, Character);

          EnclosedCharacter.Unstuck();
        }
      }

      Character.SetStomach(null);
    }
  }
}
