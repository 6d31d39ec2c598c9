/*
 * Turns each queued Command for a Character into its game effect. Execute is the single entry
 * point: it skips characters that have no square, hands every other command to Base, a Typeswitch
 * compiled against this instance, and wraps any exception in a report of the character's location
 * and the command's declared properties. The private methods each take a Character and one
 * concrete Command type, and none is called from elsewhere in the class. They share only the
 * Engine, which owns timing (SetBusy), animation (Story), logging (Journal), skill growth and the
 * effect pipeline. Most of them charge the actor time before deciding the outcome, so a refused
 * action usually still costs a turn and shows a caption over the character's square; many end with
 * RevealCharacter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos
{
  /// <summary>
  /// Keeps no game state beyond the engine reference and the dispatch table. Every method reads and
  /// writes state through Engine and the objects it is given, so two commands run back to back see
  /// each other's changes at once.
  /// </summary>
  internal sealed class Director
  {
    private readonly Engine Engine;
    /// <summary>
    /// Dispatch table from a Command to one of the private methods below; it is built once in the
    /// constructor and not replaced afterwards.
    /// </summary>
    private readonly Inv.Typeswitch<Character, Command> Base;

    public Director(Engine Engine)
    {
      this.Engine = Engine;
      this.Base = new Inv.Typeswitch<Character, Command>();
      // Compile is given this instance. That is how the private methods below, none of which is
      // called directly in this class, become reachable from Execute.
      this.Base.Compile(this);
    }

    /// <summary>
    /// Runs one command for one character. Every method below can rely on Character.Square being
    /// set when it starts, because a character without a square is dropped here without spending
    /// time or raising an error.
    /// </summary>
    public void Execute(Character Character, Command Command)
    {
      if (Character.Square  == null)
        return; // character has been removed from the map.

      // Any exception from the dispatched method is caught and rethrown as a new Exception whose
      // message is a diagnostic report and whose InnerException is the original, so the real stack
      // trace is kept.
      try
      {
        // dispatch
        Base.Execute(Character, Command);
      }
      catch (Exception A)
      {
        // The report is built up step by step so that, if producing it fails partway, whatever was
        // written so far can still be attached to the rethrown exception.
        var TextBuilder = new System.Text.StringBuilder();
        try
        {
          // Reflection data for the command's runtime type; only its Name and DeclaredProperties
          // are read below.
          var CommandType = ReflectionHelper.GetReflectionInfo(Command.GetType());

          // Each link uses null-conditional access because the report runs after a failure and any
          // step from square to site may be missing; a null value prints as nothing inside the
          // interpolated string, leaving the label with an empty value.
          TextBuilder.AppendLine($"Site      = {Character.Square?.Map?.Level?.Site}");
          TextBuilder.AppendLine($"Map       = {Character.Square?.Map}");
          TextBuilder.AppendLine($"Area      = {Character.Square?.Zone?.Area}");
          TextBuilder.AppendLine($"Zone      = {Character.Square?.Zone}");
          TextBuilder.AppendLine($"Square    = {Character.Square}");
          TextBuilder.AppendLine($"Character = {Character}");
          TextBuilder.AppendLine();

          TextBuilder.Append(CommandType.Name);

          // Adds one line per property in the form ".Name = value", with a null value written as
          // the word null so it can be told apart from an empty string.
          foreach (var OtherProperty in CommandType.DeclaredProperties)
          {
            var OtherValue = OtherProperty.GetValue(Command);
            string OtherDescription = OtherValue == null ? "null" : OtherValue.ToString();

            // A property named Direction in any letter case whose type is Direction gets the
            // adjacent square's text appended after " -> ", which places a failing directional
            // command on the map.
            if (OtherProperty.Name.Equals("Direction", StringComparison.InvariantCultureIgnoreCase) && OtherProperty.PropertyType == typeof(Direction))
            {
                var OtherDirection = (Direction)OtherValue;

                // Checked again because the square was set on entry but the failing method may
                // have cleared it before throwing.
                if (Character.Square != null)
                {
                  var DirectionSquare = Character.Square.Adjacent(OtherDirection, 1);
                  // Adjacent can return null, in which case the description is left without an
                  // arrow.
                  if (DirectionSquare != null)
                    OtherDescription += " -> " + DirectionSquare;
                }
            }

            TextBuilder.AppendLine();
            TextBuilder.Append("." + OtherProperty.Name + " = " + OtherDescription);
          }
        }
        catch (Exception B)
        {
          // If building the report itself throws, that exception's message leads and the partial
          // report follows, still with the original exception as the inner one.
          throw new Exception(B.Message + Environment.NewLine + TextBuilder.ToString(), A);
        }

        // Normal path: the full report becomes the message. One of the two throws always runs once
        // the catch is entered, so Execute never swallows a failure.
        throw new Exception(TextBuilder.ToString(), A);
      }
    }

    /// <summary>
    /// Resolves an attack in Command.Direction. The steed may take the action, time is charged to
    /// the attacker and its mount partner, and impairment or nausea can stop it. The attacker then
    /// either shoots or throws from the quiver, casts a ranged attack variation when no target is
    /// found, or fights in close combat. Close combat totals damage per wielded weapon and per
    /// natural attack, applies it once through StrikeCharacter, then runs retaliation and the
    /// deferred on-hit effects.
    /// </summary>
    private void Attack(Character Character, AttackCommand Command)
    {
      // Character is checked here too because Execute only skips a null square, and this method
      // dereferences Square from its first steps onward.
      if (Character == null || Character.Square  == null)
        return;

      // AttackCharacter starts as the rider but may become the steed below. Everything after the
      // steed block reads AttackCharacter, while the attack and movement animations still pass
      // Character.
      var AttackCharacter = Character;
      // Added to the attack class of every roll in this action; it is non-zero only when the steed
      // attacks and the rider holds a qualification in the steed's mount skill.
      int AttackBonus = 0;

      // The square in the raw requested direction, before AimDirection; it is used only to see
      // whether someone stands there when deciding if the steed should attack.
      var AttackSquare = AttackCharacter.Square .Adjacent(Command.Direction, 1);

      // Null when there is no steed or the steed's figure has no mount skill; the same value later
      // gates the mounted momentum bonus.
      var AttackSteedSkill = AttackCharacter.Steed?.GetFigure().MountSkill;

      // A steed counts only while alive and able to move. IsSteedAvailable is read again in close
      // combat to allow the momentum damage bonus.
      bool IsSteedAvailable = AttackCharacter.Steed != null && !AttackCharacter.Steed.Deceased && !Engine.IsMotionless(AttackCharacter.Steed);

      if (IsSteedAvailable)
      {
        // attack from steed when there is a target, or the steed has ranged attacks viable (i.e., not a cast while mimicking), or has a ranged weapon equipped.
        if (AttackSquare.Character != null || Engine.GetViableAttacks(AttackCharacter.Steed, AttackCharacter.Steed.GetRangedAttacks(), 0).Any() || Engine.IsRangedEquipped(AttackCharacter.Steed) || Engine.IsThrownEquipped(AttackCharacter.Steed))
        {
          // Even with a reason to attack, the steed takes the action only one time in four;
          // otherwise the rider attacks as normal and AttackBonus stays 0.
          if (RandomSupport.Hit(Chance.OneIn4)) // derived from similar rules as GetMountChance and GetForageChance but without options upgrade.
          {
            if (AttackSteedSkill != null)
            {
              // Example: skill bonus 2 and qualification index 3 give AttackBonus 5. An
              // unqualified rider leaves the bonus at 0 but still gets the one-in-five improvement
              // roll below.
              var AttackSkillQualification = AttackCharacter.GetQualification(AttackSteedSkill);
              if (AttackSkillQualification != null)
                AttackBonus = AttackCharacter.GetSkillBonus() + AttackSkillQualification.Index;

              // dominant character improve from animal's action being successful.
              if (RandomSupport.Hit(Chance.OneIn5))
                Engine.ImproveCompetency(AttackCharacter, AttackSteedSkill, false);
            }

            // From here the steed is the attacker: its delay, form, properties, material and
            // wields are read below.
            AttackCharacter = AttackCharacter.Steed;
          }
        }
      }

      // The boolean result is discarded here, unlike Rest, Search and Wait, where the same call
      // signals an interruption.
      Engine.CheckTerrain(AttackCharacter, false);

      // The aimed direction drives the target square, projectiles, casts and animations for the
      // rest of the method; only the steed decision above used the raw direction.
      var AttackDirection = Engine.AimDirection(AttackCharacter, Command.Direction);
      var AttackSource = AttackCharacter.Square ;
      // AttackTarget may be null; then no attack branch runs, and the attack time is still spent
      // and the attacker revealed.
      var AttackTarget = AttackSource.Adjacent(AttackDirection, 1);

      // All attacker values are read once, before any change of target, so every weapon swing,
      // shot and natural attack in this action uses the same delay, boosts, form and properties.
      var AttackTime = Engine.GetAttackDelay(AttackCharacter);
      var AttackStrengthBonus = AttackCharacter.GetDamageBoost();
      var AttackPromotionBonus = AttackCharacter.GetPromotionBonus();

      var AttackForm = AttackCharacter.GetActiveForm(false);
      var AttackCharacterPropertySet = Engine.GetPropertySet(AttackCharacter);
      var AttackEntity = AttackCharacter.GetEntity();
      var AttackFigure = AttackCharacter.GetFigure();
      var AttackMaterial = AttackCharacter.GetMaterial();

      // Time is charged before any outcome, so even an impaired, nauseated or targetless attack
      // costs a full attack delay.
      Engine.SetBusy(AttackCharacter, AttackTime);

      // The mounted pair acts as one: whichever of the two attacked, the other is made busy for
      // the same time. Rider is tested first because AttackCharacter is the steed when the steed
      // attacks.
      if (AttackCharacter.Rider != null)
        Engine.SetBusy(AttackCharacter.Rider, AttackTime);
      else if (AttackCharacter.Steed != null)
        Engine.SetBusy(AttackCharacter.Steed, AttackTime);

      // A dead or motionless attacker does nothing more, but the time above has been spent and
      // RevealCharacter still runs at the end.
      if (!AttackCharacter.Deceased && !Engine.PropertyLookup.Motionless.Found(AttackCharacterPropertySet))
      {
        // An AttackPrevented property stops the attack outright; the operating animation faces the
        // reverse direction and the property's glyph shows for half a second.
        var MindImpaired = Engine.PropertyLookup.AttackPrevented.Find(AttackCharacterPropertySet);
        if (MindImpaired != null)
        {
          Engine.OperatingCharacter(AttackCharacter, AttackDirection.Reverse(), AttackTime);
          Engine.Story.Symbol(Delay.HalfSecond, AttackSource, MindImpaired.Glyph);
        }
        else
        {
          // Each AttackFailing property rolls its own AttackFailChance; one whose roll hits
          // cancels the attack and is captioned by name in capitals.
          var Nauseated = Engine.PropertyLookup.AttackFailing.Find(AttackCharacterPropertySet, P => RandomSupport.Hit(P.AttackFailChance));
          if (Nauseated != null)
          {
            Engine.OperatingCharacter(AttackCharacter, Direction.Null, AttackTime);
            Engine.Story.Caption(AttackSource, Inv.Colour.White, Translation.GetName(Nauseated).ToUpper());

            // Only a non-animated attacker can fumble its weapon here, and only one time in three
            // while its primary wield is still equipped.
            if (!AttackCharacter.IsAnimated())
            {
              var AttackWieldAsset = Engine.GetPrimaryWield(AttackCharacter);

              if (AttackWieldAsset != null && RandomSupport.Hit(Chance.OneIn3) && AttackCharacter.Inventory.GetEquipment(AttackWieldAsset) != null)
              {
                Engine.Story.Invoking(AttackTime, AttackSource, AttackWieldAsset, Inv.Colour.Orange);
                Engine.Story.Emitting(AttackSource, AttackWieldAsset.DropSonic, 10);

                Engine.Journal.FumbleAsset(AttackCharacter, AttackWieldAsset);
                // Journal first, then StripAsset, then DiscardAsset; StripAsset is given null as
                // its first argument, as at the other call sites in this class.
                Engine.StripAsset(null, AttackCharacter, AttackWieldAsset);

                AttackCharacter.DiscardAsset(AttackWieldAsset);
              }
            }
          }
          else if (AttackTarget != null)
          {
            // Each specialised flag is false unless the attacker is animated at all, so later
            // tests need not check IsAnimated again.
            var AttackAnimated = AttackCharacter.IsAnimated();
            var AttackAnimatedAsset = AttackAnimated && AttackCharacter.IsAnimatedAsset();
            var AttackAnimatedTrap = AttackAnimated && AttackCharacter.IsAnimatedTrap();
            var AttackAnimatedBoulder = AttackAnimated && AttackCharacter.IsAnimatedBoulder();
            var AttackAnimatedFixture = AttackAnimated && AttackCharacter.IsAnimatedFixture();

            // determine which character will be attacked.
            var TargetCharacter = AttackTarget.Character;
            // True when the adjacent square is empty. It stays true if a reach weapon finds a
            // character one square further, marking the blow as a reach attack that rejects wields
            // without reach and plays a thrust animation.
            var AttackReached = TargetCharacter == null;

            // An adjacent character that cannot be attacked is dropped as the target, which sends
            // the attacker into the shooting or casting branches instead of melee.
            if (!AttackReached && !Engine.CanAttack(AttackTarget, AttackCharacter, AttackCharacterPropertySet))
            {
              // the adjacent character cannot be attacked.
              TargetCharacter = null;
            }
            else if (AttackReached && Engine.IsReachedEquipped(AttackCharacter) && AttackSource.IsInteractable(AttackDirection) && !AttackTarget.IsOccupied() && AttackTarget.IsInteractable(AttackDirection))
            {
              // no adjacent character so extend the attack to the second square with the equipped reach weapon.
              AttackTarget = AttackTarget.Adjacent(AttackDirection, 1);
              // Reach goes one square further only when both squares are interactable that way and
              // the first is unoccupied; the further square may not exist, leaving both target
              // square and character null.
              TargetCharacter = AttackTarget?.Character;
            }

            // && binds tighter than ||, so this is true when there is no target, or when the
            // attacker is not held to close combat and is an animated asset or has point-blank
            // quivered ammunition. Example: with a foe adjacent, an archer shoots only if
            // IsCloseCombat is false and IsPointBlankQuivered is true.
            var AttackWeapon = TargetCharacter == null || !Engine.IsCloseCombat(AttackCharacter) && (AttackAnimatedAsset || Engine.IsPointBlankQuivered(AttackCharacter));

            // Shooting also needs a ranged or thrown weapon equipped. When that fails, a target
            // still means melee and no target means a ranged attack variation.
            if ((AttackAnimatedAsset || AttackFigure.Has(Engine.Manifest.Anatomies.hands)) && AttackWeapon && (Engine.IsRangedEquipped(AttackCharacter) || Engine.IsThrownEquipped(AttackCharacter))) // hands needed to shoot.
            {
              Engine.OperatingCharacter(AttackCharacter, Direction.Null, AttackTime);

              // An animated thrown weapon with nothing in the quiver slot serves as its own
              // quiver.
              var QuiverAsset = AttackCharacter.Inventory.GetEquippedAsset(Engine.Manifest.Slots.quiver);
              if (QuiverAsset == null && AttackAnimatedAsset && AttackCharacter.Animated.Asset.Item.IsThrownWeapon())
                QuiverAsset = AttackCharacter.Animated.Asset;

              // With a missing or empty quiver nothing is fired, yet the attack time has already
              // been spent.
              if (QuiverAsset != null && QuiverAsset.Quantity > 0)
              {
                Asset[] QuiverAmmos;
                // QuiverAmmos lists the launchers to fire with; a null entry means the quiver
                // contents are thrown by hand. Each entry fires separately, so two ranged wields
                // make two volleys in one action.
                if (AttackAnimatedAsset)
                {
                  if (Engine.IsRangedEquipped(AttackCharacter, AttackCharacter.Animated.Asset))
                    QuiverAmmos = new Asset[1] { AttackCharacter.Animated.Asset };
                  else
                    QuiverAmmos = new Asset[1] { null }; // animated a thrown missile.
                }
                else
                {
                  // Wields that are not ranged launchers are discarded, so a melee weapon in
                  // either hand has no part in shooting.
                  var PrimaryWield = Engine.GetPrimaryWield(AttackCharacter);
                  if (!Engine.IsRangedEquipped(AttackCharacter, PrimaryWield))
                    PrimaryWield = null;

                  var SecondaryWield = Engine.GetSecondaryWield(AttackCharacter);
                  if (!Engine.IsRangedEquipped(AttackCharacter, SecondaryWield))
                    SecondaryWield = null;

                  if (PrimaryWield != null && SecondaryWield != null)
                    QuiverAmmos = new Asset[2] { PrimaryWield, SecondaryWield };
                  else if (PrimaryWield != null)
                    QuiverAmmos = new Asset[1] { PrimaryWield };
                  else if (SecondaryWield != null)
                    QuiverAmmos = new Asset[1] { SecondaryWield };
                  else
                    QuiverAmmos = new Asset[1] { null }; // thrown the quiver when there are no missile weapons.
                }

                // Counts entries whose shot or burst hit; it is read only for the dual wielding
                // improvement.
                var QuiverShootCount = 0;

                foreach (var QuiverAmmo in QuiverAmmos)
                {
                  // determine multiple shot / qualification characteristics.
                  var WeaponItem = QuiverAmmo?.Item.Weapon ?? QuiverAsset.Item.Weapon;

                  // determine attack modifiers and damage bonus.
                  var QuiverSkillQualification = AttackCharacter.GetQualification(WeaponItem.Skill ?? AttackEntity.Figure.CombatSkill);

                  var QuiverShootRange = 0;
                  // Range starts at zero and is set by the launcher or the throw below; the class
                  // starts from the steed bonus.
                  var QuiverShootClass = AttackBonus;

                  // Unskilled shooters take -1: strength boost 2 with no qualification gives 1,
                  // with qualification index 3 gives 5.
                  var QuiverModifier = AttackStrengthBonus + (QuiverSkillQualification?.Index ?? -1);

                  if (QuiverAmmo != null)
                  {
                    Engine.Story.Invoking(AttackTime, AttackSource, QuiverAmmo, Inv.Colour.White);
                    Engine.Story.Emitting(AttackSource, QuiverAmmo.AttackSonic, QuiverAmmo.AttackAudibility);

                    // Launched shots scale with dexterity; a two-handed launcher doubles the rank
                    // and UncontrolledFury halves it with integer division. Example: rank 3 on a
                    // two-handed launcher becomes 6, then 3 under fury; rank 3 one-handed under
                    // fury becomes 1.
                    var AttackMultiplier = AttackForm[Engine.Manifest.Attributes.dexterity].GetModifier().GetRank();
                    if (WeaponItem != null && WeaponItem.TwoHanded) // means a heavy ranged weapon.
                      AttackMultiplier *= 2;

                    if (Engine.PropertyLookup.UncontrolledFury.Found(AttackCharacterPropertySet))
                      AttackMultiplier /= 2;

                    QuiverShootRange += Engine.GetShootRange(AttackCharacter, QuiverAmmo);
                    QuiverShootClass += Engine.GetRangedAttackClass(AttackCharacter, QuiverAmmo);
                    QuiverModifier += AttackMultiplier;
                  }
                  else
                  {
                    // If the quivered item is itself a ranged weapon its drop sound plays at
                    // audibility 10; otherwise its attack sound at its own audibility.
                    Engine.Story.Emitting(AttackSource, !QuiverAsset.Item.IsRangedWeapon() ? QuiverAsset.AttackSonic : QuiverAsset.DropSonic, !QuiverAsset.Item.IsRangedWeapon() ? QuiverAsset.AttackAudibility : 10);

                    QuiverShootRange += Engine.GetThrowRange(AttackCharacter, QuiverAsset);
                    QuiverShootClass += Engine.GetThrownAttackClass(AttackCharacter, QuiverAsset);

                    // Thrown missiles scale with strength instead, and fury doubles the rank
                    // rather than halving it, the reverse of the launcher case.
                    var AttackMultiplier = AttackForm[Engine.Manifest.Attributes.strength].GetModifier().GetRank();
                    if (Engine.PropertyLookup.UncontrolledFury.Found(AttackCharacterPropertySet))
                      AttackMultiplier *= 2;

                    QuiverModifier += AttackMultiplier;
                  }

                  // Burst fire applies only to a launcher with a positive BurstRate; each missile
                  // of the burst is timed one unit after the previous one (AttackTime + S).
                  if (QuiverAmmo != null && QuiverAmmo.Item.IsRangedWeapon() && QuiverAmmo.Item.Weapon.BurstRate > 0)
                  {
                    // multiple shooting from action counter of ranged weapon.
                    var QuiverBurstRate = QuiverAmmo.Item.Weapon.BurstRate;
                    var QuiverBurstHit = false;

                    for (int S = 0; S < QuiverBurstRate; S++)
                    {
                      // The burst stops early when the quiver runs dry, so BurstRate is an upper
                      // bound on missiles fired.
                      if (QuiverAsset.Quantity <= 0)
                        break;

                      // An infinite-quantity quiver is fired as itself; otherwise one missile is
                      // split off, which lowers the quiver's quantity by one.
                      var AmmoAsset = QuiverAsset.Item.InfiniteQuantity ? QuiverAsset : QuiverAsset.Split(1);

                      if (Engine.ProjectAsset(AttackCharacter, QuiverShootRange, AttackDirection, QuiverShootClass, QuiverModifier, QuiverAmmo, AmmoAsset, AttackTime + S))
                        QuiverBurstHit = true;
                    }

                    // A burst counts as one successful shot when any of its missiles hits.
                    if (QuiverBurstHit)
                      QuiverShootCount++;
                  }
                  else
                  {
                    // projected from action counter of dual ranged weapons or a quiver of thrown missiles.
                    if (QuiverAsset.Quantity > 0)
                    {
                      var AmmoAsset = QuiverAsset.Item.InfiniteQuantity ? QuiverAsset : QuiverAsset.Split(1); // if the ammunition is infinite quantity then don't split the asset, otherwise we must split ammunition of normal quantity to handle blessed or cursed representation when individualised into a missile.

                      // When the last missile of an animated thrown asset is split off, the
                      // animated character is killed before the missile is projected.
                      if (QuiverAsset.Quantity == 0 && AttackCharacter.IsAnimatedAsset(QuiverAsset))
                        Engine.KillCharacter(null, AttackCharacter, null);

                      if (Engine.ProjectAsset(AttackCharacter, QuiverShootRange, AttackDirection, QuiverShootClass, QuiverModifier, QuiverAmmo, AmmoAsset, AttackTime))
                        QuiverShootCount++;
                    }
                  }
                }

                // Dual wielding improves only when at least two launchers fired and every one of
                // them hit: two of two counts, one of two does not.
                if (Engine.IsDualWeapon(AttackCharacter) && QuiverShootCount >= 2 && QuiverShootCount == QuiverAmmos.Length)
                  Engine.ImproveCompetency(AttackCharacter, Engine.Manifest.Skills.dual_wielding, false);
              }
            }
            else if (TargetCharacter == null)
            {
              // dominant character did not find a character to shoot or target weapon with so see whether they managed to cast a spell.

              Engine.OperatingCharacter(AttackCharacter, AttackDirection, AttackTime);

              // Picks one viable ranged attack at random, or null when none is viable, in which
              // case only the time has been spent.
              var AttackVariation = RandomSupport.GetRandomOrNull(Engine.GetViableAttacks(AttackCharacter, AttackCharacter.GetRangedAttacks(), 0));

              if (AttackVariation != null)
              {
                // dominant character has the correct parameters to cast a spell from ranged attack variations.

                bool CastService = false;
                // Actors that must eat pay 50 nutrition per cast and cannot cast while
                // UnableAtWill is set; non-actors and inediate characters cast for free.
                if (Engine.IsActor(AttackCharacter) && AttackCharacter.IsInediate() == false)
                {
                  if (!AttackCharacter.Nutrition.Appetite.UnableAtWill)
                  {
                    Engine.NutritionAtWillCost(AttackCharacter, 50);
                    CastService = true;
                  }
                }
                else
                {
                  CastService = true;
                }

                if (CastService)
                  Engine.CastEffects(AttackCharacter, null, null, null, AttackVariation.Cast, AttackTime, AttackDirection, AttackVariation.Apply.Effects);
              }
            }
            else if (AttackCharacter != TargetCharacter)
            {
              // close combat attack.

              int AttackManeuver = 0;

              // A mounted defender may let its steed take the blow: always when the steed is
              // motionless, otherwise one time in four.
              if (TargetCharacter.Steed != null && !TargetCharacter.Steed.Deceased)
              {
                var TargetCharacterImmobilised = Engine.IsMotionless(TargetCharacter.Steed);
                if (TargetCharacterImmobilised || RandomSupport.Hit(Chance.OneIn4))
                {
                  var TargetSteedSkill = TargetCharacter.Steed?.GetFigure().MountSkill;

                  // A motionless steed gives the defender no maneuver bonus and no skill
                  // improvement; it only takes the attack.
                  if (TargetSteedSkill != null && !TargetCharacterImmobilised)
                  {
                    // AttackManeuver is added to every defence class in this exchange; skill bonus
                    // 1 plus index 2 makes the defender 3 harder to hit for each weapon and
                    // natural attack.
                    var TargetSkillQualification = TargetCharacter.GetQualification(TargetSteedSkill);
                    if (TargetSkillQualification != null)
                      AttackManeuver = TargetCharacter.GetSkillBonus() + TargetSkillQualification.Index;

                    // recessive character improve from defending animal's action being successful.
                    if (RandomSupport.Hit(Chance.OneIn5))
                      Engine.ImproveCompetency(TargetCharacter, TargetSteedSkill, false);
                  }

                  // All remaining rolls, damage, effects and the final reveal go to the steed.
                  TargetCharacter = TargetCharacter.Steed;
                }
              }

              // Hostility is set before any roll, so even a complete miss turns the target against
              // the attacker.
              Engine.MakeHostile(AttackCharacter, TargetCharacter);

              var TargetPropertySet = Engine.GetPropertySet(TargetCharacter);
              var TargetEntity = TargetCharacter.GetEntity();
              var TargetFigure = TargetCharacter.GetFigure();
              var TargetMaterial = TargetCharacter.GetMaterial();

              if (Engine.PropertyLookup.VisionPrevented.Found(TargetPropertySet) && Engine.IsActor(TargetCharacter))
                Engine.Story.Interrupting(Delay.HalfSecond, AttackCharacter);

              // Damage is kept in two totals because each is adjusted against the material of its
              // own weapon and drives its own retaliation check; natural attacks add to the
              // primary total.
              int PrimaryCharacterDamage = 0;
              int SecondaryCharacterDamage = 0;

              // On-hit effects are gathered during the rolls and applied only after the strike,
              // and the flush loops below skip a target that has died by then.
              var PropagateAttackHitSet = new Inv.DistinctList<Attack>();

              var ImpactHitSet = new Inv.DistinctList<Apply>();
              var WieldHitSet = new Inv.DistinctList<Apply>();

              // Wield is a one or two-handed melee weapon, otherwise it is the animated asset.
              var CharacterMeleeWield = AttackAnimatedAsset ? AttackCharacter.Animated.Asset : Engine.GetPrimaryWield(AttackCharacter);
              // A shield, a non-weapon or a ranged launcher in the hand cannot strike; on a reach
              // attack a weapon without reach is also dropped, which can leave a reach attack with
              // no weapon at all.
              if (CharacterMeleeWield != null)
              {
                if (Engine.IsRangedEquipped(AttackCharacter, CharacterMeleeWield) || !CharacterMeleeWield.Item.IsWeapon())
                  CharacterMeleeWield = null; // a shield or ranged weapon is not valid.
                else if (AttackReached && !Engine.IsReachedEquipped(AttackCharacter, CharacterMeleeWield))
                  CharacterMeleeWield = null; // weapon doesn't have reach so this can only engage with adjacent.
              }

              var CharacterOffhandWield = AttackAnimatedAsset ? null : Engine.GetSecondaryWield(AttackCharacter); // if animated then this is delegated above to dual-wielding precedence.
              if (CharacterOffhandWield != null)
              {
                if (Engine.IsRangedEquipped(AttackCharacter, CharacterOffhandWield) || !CharacterOffhandWield.Item.IsWeapon())
                  CharacterOffhandWield = null; // a shield or ranged weapon is not valid.
                else if (AttackReached && !Engine.IsReachedEquipped(AttackCharacter, CharacterOffhandWield))
                  CharacterOffhandWield = null; // weapon doesn't have reach so this can only engage with adjacent.
              }

              // Gloves stand in as the hit asset for bare-handed blows, supplying enchantment and
              // impact effects.
              var CharacterHandsEquipment = AttackCharacter.Inventory.GetEquippedAsset(Engine.Manifest.Slots.gloves);

              // PrimaryAttackCount gates the strike phase: with no counted attempt nothing is
              // struck. PrimaryHitCount counts weapon hits only and drives the dual wielding
              // improvement.
              var PrimaryAttackCount = 0;
              var PrimaryHitCount = 0;

              // An adjacent blow across an edge that is not interactable is refused with
              // OBSTRUCTED, unless the attacker or the target has Passthrough.
              if (AttackReached == false && AttackSource.IsInteractable(AttackDirection) == false && !Engine.PropertyLookup.Passthrough.Found(AttackCharacterPropertySet) && !Engine.PropertyLookup.Passthrough.Found(TargetPropertySet))
              {
                Engine.OperatingCharacter(AttackCharacter, AttackDirection, AttackTime);
                Engine.Story.Caption(AttackSource, Inv.Colour.White, Literal.OBSTRUCTED);
              }
              else if (AttackReached == false && AttackAnimatedTrap && Engine.CanDropTrap(TargetCharacter.Square))
              {
                // dominant character animated a trap and it is on the recessive character's square.
                TargetCharacter.Square.SetTrap(AttackCharacter.Animated.Trap);
                AttackCharacter.SetDeceased(true); // without setting the kill property directly to avoid the 'snuffed by an explosion' text.
                // The trap's character leaves the map but is given the target's square, so
                // TrapSquare runs with it standing where the trap was set.
                AttackSource.Map.TakeCharacter(AttackCharacter);
                AttackCharacter.SetSquare(TargetCharacter.Square);

                Engine.Story.Moving(AttackTime, Character, AttackDirection);
                Engine.TrapSquare(AttackCharacter, TargetCharacter.Square, null, true);
              }
              else
              {
                // Weapon melee happens with any valid wield, or bare-handed for an entity whose
                // IsBase is set or for any animated attacker; others go straight to natural
                // attacks.
                if (CharacterMeleeWield != null || CharacterOffhandWield != null || AttackEntity.IsBase || AttackAnimated) // can make melee attacks.
                {
                  Engine.Story.Attacking(AttackTime, Character, AttackDirection);

                  // Perform dual-weapon attacks...
                  var CharacterWieldSet = CharacterMeleeWield != null && CharacterOffhandWield != null ? new Asset[2] { CharacterMeleeWield, CharacterOffhandWield } : new Asset[1] { CharacterMeleeWield ?? CharacterOffhandWield };
                  // Dual wielding needs both a main and an offhand weapon plus IsDualWeapon; with
                  // one weapon the set has one entry, which is null for a bare-handed blow.
                  bool IsDualWielding = Engine.IsDualWeapon(AttackCharacter) && CharacterWieldSet.Length == 2;
                  foreach (var CharacterWieldAsset in CharacterWieldSet)
                  {
                    if (AttackReached && CharacterWieldAsset != null)
                      Engine.Story.Thrusting(AttackTime, AttackSource, AttackSource.Adjacent(AttackDirection, 1), CharacterWieldAsset);

                    // Tells the two entries apart for damage totals and effect sets. A bare-handed
                    // null entry matches a null main wield and counts as primary; an offhand-only
                    // attack counts as secondary.
                    bool CharacterPrimaryWield = CharacterWieldAsset == CharacterMeleeWield;

                    // MELEE ATTACK VERSUS CHARACTER DEFENCE CLASS
                    var WeaponItem = CharacterWieldAsset?.Item.Weapon;
                    // Attack class sums the weapon's melee class, the relative modifier between
                    // the two sides and the steed bonus.
                    var AttackRollClass = Engine.GetMeleeAttackClass(AttackCharacter, CharacterWieldAsset) + Engine.RelativeAttackModifier(AttackCharacter, AttackFigure, AttackCharacterPropertySet, AttackReached, TargetCharacter, TargetFigure, TargetPropertySet).GetRank() + AttackBonus;

                    // if unarmed then use hands independent of weapon.
                    var HitAsset = CharacterWieldAsset ?? CharacterHandsEquipment;

                    // Enchantment of the weapon, or of the gloves when bare-handed; zero when
                    // neither exists.
                    var ExtraDamage = HitAsset?.Enchantment ?? Modifier.Zero;

                    // A weapon gives its own skill; bare hands use the figure's combat skill; a
                    // wield without weapon data gives no skill.
                    var WeaponSkill = WeaponItem != null ? WeaponItem.Skill : CharacterWieldAsset == null ? AttackFigure.CombatSkill : null;

                    var SkillQualification = WeaponSkill != null ? AttackCharacter.GetQualification(WeaponSkill) : null;

                    // Defence is taken against the weapon's damage type, or null bare-handed, plus
                    // the defender's riding maneuver.
                    var AttackDefenceClass = Engine.GetDefenceClass(TargetCharacter, WeaponItem?.DamageType) + AttackManeuver;

                    // Perform a single weapon attack...
                    PrimaryAttackCount++;

                    // A critical miss ends the weapon loop, so the offhand swing is skipped after
                    // a fumbled main swing.
                    var Attack = Engine.AttackRoll(AttackRollClass, AttackDefenceClass, SkillQualification);

                    if (Attack.Hit)
                    {
                      PrimaryHitCount++;

                      // Hand weapon (sword, axe, etc.) damage...
                      Dice WeaponDamage;
                      // Dice come from the weapon, the animated object, or one of two unarmed
                      // tables chosen by whether there is a qualification.
                      if (WeaponItem != null)
                        WeaponDamage = WeaponItem.DamageDice;
                      else if (AttackAnimated)
                        WeaponDamage = AttackCharacter.Animated.DamageDice();
                      else if (SkillQualification != null)
                        WeaponDamage = Rules.QualifiedUnarmedBaseDamageDice;
                      else
                        WeaponDamage = Rules.UnskilledUnarmedBaseDamageDice;

                      // Two-weapon fighting penalises large weapons: an asset whose size casts to
                      // 1 loses nothing, one that casts to 3 loses 2 from its dice.
                      if (CharacterWieldSet.Length == 2)
                      {
                        var SizeModifier = (int)CharacterWieldAsset.GetSize() - 1;
                        if (SizeModifier > 0)
                          WeaponDamage -= SizeModifier;
                      }

                      // Mounted momentum needs a qualified weapon user, a momentum weapon and a
                      // qualification in the mount skill; the dice become WeaponDamage * 2 plus
                      // that qualification's index.
                      if (IsSteedAvailable && WeaponItem != null && WeaponItem.Momentum && SkillQualification != null && AttackSteedSkill != null)
                      {
                        var RaidingSkillQualification = AttackCharacter.GetQualification(AttackSteedSkill);
                        if (RaidingSkillQualification != null)
                          WeaponDamage = WeaponDamage * 2 + RaidingSkillQualification.Index;
                      }

                      if (WeaponSkill == AttackFigure.CombatSkill) // only bonus damage if the weapon is the figure's preferred combat skill
                      {
                        if (SkillQualification != null)
                          WeaponDamage += AttackCharacter.GetSkillBonus() + SkillQualification.Index;
                      }
                      else
                      {
                        WeaponDamage += SkillQualification?.Index ?? -1; // dice decreased if unskilled.
                      }

                      // Hand weapon bonus damage...
                      int StrengthModifier = AttackForm[Engine.Manifest.Attributes.strength].GetModifier().GetRank();
                      if (WeaponItem != null && WeaponItem.TwoHanded)
                        StrengthModifier *= 2;

                      if (Engine.PropertyLookup.UncontrolledFury.Found(AttackCharacterPropertySet))
                        StrengthModifier *= 2;

                      StrengthModifier += ExtraDamage.GetRank();
                      StrengthModifier += AttackStrengthBonus;
                      // Promotion bonus applies in weapon melee only for animated attackers;
                      // natural attacks below always add it.
                      if (AttackAnimated)
                        StrengthModifier += AttackPromotionBonus;

                      // Total damage...
                      int AttackHit = Attack.Damage(WeaponDamage, StrengthModifier) + Engine.DamageVersus(WeaponItem, TargetEntity, TargetMaterial);

                      // DAMAGE CHECK RIPOSTE SPELLS AND DEFLECT DAMAGE
                      int AttackDamage = Engine.DamageCheck(TargetCharacter, WeaponItem?.DamageElement ?? HitAsset?.GetMaterial().Element ?? AttackFigure.Material.Element, AttackHit);

                      // PROPAGATE ATTACK EFFECTS
                      if (WeaponItem == null)
                      {
                        // Gloves with an impact effect queue it for after the strike; which set it
                        // joins decides whether the main wield or the offhand is named as the
                        // source later.
                        if (HitAsset != null && HitAsset.Item.Impact != null)
                        {
                          // add an effective attack for gauntlets impact.
                          if (CharacterPrimaryWield)
                            ImpactHitSet.Add(HitAsset.Item.Impact.Apply);
                          else
                            WieldHitSet.Add(HitAsset.Item.Impact.Apply);
                        }

                        // Unarmed skill improves only when the blow actually did damage.
                        if (AttackDamage > 0 && WeaponSkill != null)
                          Engine.ImproveCompetency(AttackCharacter, WeaponSkill, Attack.Critical);
                      }
                      else
                      {
                        // Weapon on-hit effects are queued only when the weapon's DamageApply has
                        // any.
                        if (WeaponItem.DamageApply.Effects.Count > 0)
                        {
                          // add an effective attack for sword/shield/bow damage.
                          if (CharacterPrimaryWield)
                            ImpactHitSet.Add(WeaponItem.DamageApply);
                          else
                            WieldHitSet.Add(WeaponItem.DamageApply);
                        }

                        // improve sword/bow skill.
                        if (AttackDamage > 0)
                        {
                          // Weapons with ammunition do not improve their skill from melee hits.
                          if (WeaponItem.Ammunition == null)
                          {
                            // Every damaging hit improves the weapon skill; while dual wielding,
                            // the critical flag is passed on only when the IsDualImprovementChance
                            // roll also hits.
                            if (IsDualWielding && RandomSupport.Hit(Engine.IsDualImprovementChance(AttackCharacter)))
                              Engine.ImproveCompetency(AttackCharacter, WeaponItem.Skill, Attack.Critical);
                            else if (IsDualWielding && Attack.Critical)
                              Engine.ImproveCompetency(AttackCharacter, WeaponItem.Skill, false); // only improve the skill for critical.
                            else
                              Engine.ImproveCompetency(AttackCharacter, WeaponItem.Skill, Attack.Critical);
                          }
                        }
                      }

                      // ATTACK ACCUMULATOR
                      if (CharacterPrimaryWield)
                        PrimaryCharacterDamage += AttackDamage;
                      else
                        SecondaryCharacterDamage += AttackDamage;
                    }
                    else
                    {
                      // A miss lets the defender train armour; a critical miss also ends the
                      // remaining swings.
                      Engine.ImproveArmourCompetency(TargetCharacter);

                      if (Attack.Critical)
                        break;
                    }
                  }

                  // As with shooting, both weapons must hit for dual wielding to improve.
                  if (IsDualWielding && PrimaryHitCount >= 2 && PrimaryHitCount == CharacterWieldSet.Length)
                    Engine.ImproveCompetency(AttackCharacter, Engine.Manifest.Skills.dual_wielding, false);
                }

                // Natural attacks run after, and in addition to, any weapon swings in the same
                // action.
                if (AttackCharacter.HasAttacks())
                {
                  // Natural attacks use the melee class with no weapon, plus the same relative
                  // modifier and steed bonus.
                  int AttackTotalBonus = Engine.GetMeleeAttackClass(AttackCharacter, null) + Engine.RelativeAttackModifier(AttackCharacter, AttackFigure, AttackCharacterPropertySet, AttackReached, TargetCharacter, TargetFigure, TargetPropertySet).GetRank() + AttackBonus;

                  Engine.Story.Attacking(AttackTime, Character, AttackDirection);

                  // Animate movement of all tail characters for formidable worms...
                  if (Character.IsWormHead())
                  {
                    // Each tail segment is animated striking toward the segment ahead of it,
                    // starting from the target square; the walk stops at the first segment that
                    // has no square.
                    var TailPosition = AttackTarget;
                    foreach (var TailCharacter in Character.Worm.Tails)
                    {
                      if (TailCharacter.Square  == null)
                        break;

                      Engine.Story.Attacking(AttackTime, TailCharacter, TailCharacter.Square .AsDirection(TailPosition));
                      TailPosition = TailCharacter.Square ;
                    }
                  }

                  // Perform natural attacks...
                  var CastAttackWillpower = false;
                  // The full list is kept to count attacks for the willpower rule; only the viable
                  // ones are iterated.
                  var CharacterAttackSet = AttackCharacter.GetAttacks();
                  foreach (var CharacterAttack in Engine.GetViableAttacks(AttackCharacter, CharacterAttackSet, 0))
                  {
                    var AttackClass = CharacterAttack.Type;

                    // A cast with zero damage dice is a willpower attack, not a physical blow, and
                    // never raises PrimaryAttackCount.
                    if (CharacterAttack.Cast != null && CharacterAttack.DamageDice == Dice.Zero) // cast a spell, i.e., willpower
                    {
                      // An exploding attack kills the attacker and then casts from its square; the
                      // loop ends because the attacker is gone.
                      if (AttackClass.IsExploding)
                      {
                        Engine.Journal.ExplodeCharacter(AttackCharacter);

                        Engine.KillCharacter(null, AttackCharacter, null);
                        Engine.CastEffects(AttackCharacter, null, null, null, CharacterAttack.Cast, AttackTime, AttackDirection, CharacterAttack.Apply.Effects);

                        break;
                      }
                      else
                      {
                        // A character with a single attack always tries its willpower, others one
                        // time in six, and CastAttackWillpower allows at most one successful cast
                        // per action.
                        if (!CastAttackWillpower && (CharacterAttackSet.Count == 1 || RandomSupport.Hit(Chance.OneIn6)))
                        {
                          // character occasionally invokes willpower to affect opponents, but only once per turn.
                          if (Engine.IsActor(AttackCharacter) && AttackCharacter.IsInediate() == false)
                          {
                            if (!AttackCharacter.Nutrition.Appetite.UnableAtWill)
                            {
                              Engine.NutritionAtWillCost(AttackCharacter, 50);
                              CastAttackWillpower = true;
                            }
                          }
                          else
                          {
                            CastAttackWillpower = true;
                          }

                          if (CastAttackWillpower)
                            Engine.CastEffects(AttackCharacter, null, null, null, CharacterAttack.Cast, AttackTime, AttackDirection, CharacterAttack.Apply.Effects);
                        }
                      }
                    }
                    else if (CharacterMeleeWield == null && CharacterOffhandWield == null || !AttackClass.IsOpenWielding) // open-wielding attacks are skipped while wielding weapons.
                    {
                      // Only damaging attacks are counted; a zero-dice attack can still hit and
                      // queue effects without opening the strike phase.
                      if (CharacterAttack.DamageDice != Dice.Zero)
                        PrimaryAttackCount++;

                      int AttackRollClass = AttackTotalBonus;
                      int AttackDefenceClass = Engine.GetDefenceClass(TargetCharacter, CharacterAttack.DamageType) + AttackManeuver;

                      // Natural attacks always roll with the first qualification, so weapon skill
                      // plays no part.
                      var Attack = Engine.AttackRoll(AttackRollClass, AttackDefenceClass, Engine.Manifest.Qualifications.First);

                      if (Attack.Hit)
                      {
                        if (CharacterAttack.Apply.Effects.Count > 0)
                          PropagateAttackHitSet.Add(CharacterAttack);

                        int StrengthModifier = AttackForm[Engine.Manifest.Attributes.strength].GetModifier().GetRank();
                        // Strength-ignoring attacks add no strength to damage; otherwise fury
                        // doubles the strength rank.
                        if (AttackClass.IsStrengthIgnored)
                        {
                          AttackRollClass -= StrengthModifier;
                          StrengthModifier = 0;
                        }
                        else if (Engine.PropertyLookup.UncontrolledFury.Found(AttackCharacterPropertySet))
                        {
                          StrengthModifier *= 2;
                        }

                        // Damage is dice plus damage boost, strength and promotion, passed through
                        // DamageCheck with the attack's element, then added to the primary total.
                        int AttackHit = Engine.DamageCheck(TargetCharacter, CharacterAttack.DamageElement, Attack.Damage(CharacterAttack.DamageDice, AttackStrengthBonus + StrengthModifier + AttackPromotionBonus));

                        PrimaryCharacterDamage += AttackHit;
                      }
                      else
                      {
                        Engine.ImproveArmourCompetency(TargetCharacter);

                        if (Attack.Critical)
                          break;
                      }
                    }
                  }
                }
              }

              // Misses count as attempts, so an all-miss round still calls StrikeCharacter with
              // zero damage.
              if (PrimaryAttackCount > 0)
              {
                // HARM CHARACTER
                if (PrimaryCharacterDamage > 0)
                {
                  var CharacterMeleeMaterial = CharacterMeleeWield?.GetMaterial() ?? AttackMaterial;
                  // Each total is adjusted against the material of the weapon that produced it,
                  // falling back to the attacker's material.
                  PrimaryCharacterDamage = Engine.DamageAdjustment(TargetCharacter, CharacterMeleeMaterial, PrimaryCharacterDamage);
                }

                if (SecondaryCharacterDamage > 0)
                {
                  var CharacterOffhandMaterial = CharacterOffhandWield?.GetMaterial() ?? AttackMaterial;
                  SecondaryCharacterDamage = Engine.DamageAdjustment(TargetCharacter, CharacterOffhandMaterial, SecondaryCharacterDamage);
                }

                // One combined strike for both totals, sent with the reversed direction.
                Engine.StrikeCharacter(AttackCharacter, TargetCharacter, AttackDirection.Reverse(), PrimaryCharacterDamage + SecondaryCharacterDamage, AttackTime, null);

                // RIPOSTE CHARACTER
                if (PrimaryCharacterDamage <= 0 || !Engine.RetaliationCharacter(new Interaction(AttackCharacter, CharacterMeleeWield, TargetCharacter, null, null).Reverse(), AttackTime, true))
                {
                  // The offhand check runs only when the primary total was zero or the primary
                  // check returned false; with zero primary damage the || short-circuits and the
                  // primary check is never called.
                  if (SecondaryCharacterDamage > 0)
                    Engine.RetaliationCharacter(new Interaction(AttackCharacter, CharacterOffhandWield, TargetCharacter, null, null).Reverse(), AttackTime, true);
                }

                // might have been killed with a backlash or retaliation.
                if (!AttackCharacter.Deceased && !Engine.PropertyLookup.MovementQuieting.Found(AttackCharacterPropertySet))
                  Engine.AlertArea(AttackSource, Range.Sq1); // alert by physical presence.

                // Each side alerts the squares next to it unless it moves quietly or is dead.
                if (!TargetCharacter.Deceased && !Engine.PropertyLookup.MovementQuieting.Found(TargetPropertySet))
                  Engine.AlertArea(TargetCharacter.Square , Range.Sq1); // alert by physical presence.
              }

              // FLUSH CHARACTER ATTACKS
              foreach (var TargetAttack in PropagateAttackHitSet)
              {
                // Each effect is skipped once the target is dead, including when an earlier effect
                // in this same loop killed it.
                if (!TargetCharacter.Deceased)
                {
                  if (TargetAttack.Cast != null)
                    Engine.CastEffects(AttackCharacter, null, null, null, TargetAttack.Cast, AttackTime, AttackDirection, TargetAttack.Apply.Effects);
                  else
                    Engine.ApplyEffects(new Interaction(AttackCharacter, TargetCharacter, null), TargetAttack.Apply.Effects);
                }
              }

              // FLUSH CHARACTER ACTIONS
              if (!TargetCharacter.Deceased && ImpactHitSet.Count > 0)
              {
                // poisoned or other gauntlets, become effective post wielded attack.
                Engine.ApplyEffects(new Interaction(AttackCharacter, CharacterMeleeWield ?? CharacterHandsEquipment, TargetCharacter, null, null), ImpactHitSet.SelectMany(A => A.Effects));
              }

              // Offhand and glove effects go last, each with its own source asset in the
              // Interaction.
              if (!TargetCharacter.Deceased && WieldHitSet.Count > 0)
              {
                // poisoned or other weapons, become effective post wielded attack.
                Engine.ApplyEffects(new Interaction(AttackCharacter, CharacterOffhandWield ?? CharacterHandsEquipment, TargetCharacter, null, null), WieldHitSet.SelectMany(A => A.Effects));
              }

              // The target is revealed even when every attack missed.
              Engine.RevealCharacter(TargetCharacter);
            }
          }
        }
      }

      // The attacker, which may be the steed, is revealed on every path past the first check,
      // including impaired, nauseated and targetless attacks.
      Engine.RevealCharacter(AttackCharacter);
    }

    /// <summary>
    /// Blinks in Command.Direction using the blinking property of the character, or failing that of
    /// its steed. Every refusal spends move delay and shows a caption; on success this method sets
    /// no time itself and leaves that to BlinkCharacter.
    /// </summary>
    private void Blink(Character Character, BlinkCommand Command)
    {
      Delay Delay = Engine.GetMoveDelay(Character);

      var BlinkProperty = Engine.Manifest.Blinking.Property;

      // The rider's own property counts only when unmounted or when it is not marked Incompatible;
      // otherwise the steed's property is tried.
      if ((Character.Steed == null || !BlinkProperty.Incompatible) && Engine.GetPropertySet(Character).Contains(BlinkProperty))
      {
        if (!Engine.CanBlink(Character, out var Text))
        {
          Engine.SetBusy(Character, Delay);
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Text);
        }
        else
        {
          // Nutrition is paid by whichever of rider or steed has the property, and only when that
          // one is an actor.
          if (Engine.IsActor(Character))
            Engine.NutritionAtWillCost(Character, Engine.Manifest.Blinking.NutritionCost);

          Engine.BlinkCharacter(Character, Command.Direction);
        }
      }
      else if (Character.Steed != null && Engine.GetPropertySet(Character.Steed).Contains(BlinkProperty))
      {
        if (!Engine.CanBlink(Character.Steed, out var Text))
        {
          Engine.SetBusy(Character, Delay);
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Text);
        }
        else
        {
          if (Engine.IsActor(Character.Steed))
            Engine.NutritionAtWillCost(Character.Steed, Engine.Manifest.Blinking.NutritionCost);

          // BlinkCharacter receives the rider even when the steed's property is used.
          Engine.BlinkCharacter(Character, Command.Direction);
        }
      }
      else
      {
        Engine.SetBusy(Character, Delay);
        Engine.OperatingCharacter(Character, Direction.Null, Delay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_BLINK);
      }
    }

    /// <summary>
    /// Slides in Command.Direction when both rider and any steed can slide, the character is not
    /// too hungry and its attribute is above the minimum.
    /// </summary>
    private void Slide(Character Character, SlideCommand Command)
    {
      // Shared failure path: spend move delay, show the operating animation and the given caption.
      void SlideStop(string Caption)
      {
        var Delay = Engine.GetMoveDelay(Character);

        Engine.SetBusy(Character, Delay);
        Engine.OperatingCharacter(Character, Direction.Null, Delay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Caption);
      }

      if (Engine.CanSlide(Character) && (Character.Steed == null || Engine.CanSlide(Character.Steed)))
      {
        var Requirement = Engine.Manifest.Sliding.Requirement;

        // Hunger blocks sliding unless the character is inediate.
        if (Character.Nutrition.Appetite.UnableAtWill && !Character.IsInediate())
        {
          SlideStop(Literal.TOO_HUNGRY);
        }
        else
        {
          // The attribute must exceed MinimumScore; a score equal to it is refused.
          if (Character.GetActiveForm(false)[Requirement.Attribute].Score <= Requirement.MinimumScore)
          {
            Engine.Journal.LackAbility(Character, Requirement.Attribute, Literal.SLIDE.ToLower());
            SlideStop(Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Requirement.Attribute).ToUpper()));
          }
          else
          {
            if (Engine.IsActor(Character))
              Engine.NutritionAtWillCost(Character, Engine.Manifest.Sliding.NutritionCost);

            // The success path sets no time here; SlideCharacter is left to handle it.
            Engine.SlideCharacter(Character, Command.Direction);
          }
        }
      }
      else
      {
        SlideStop(Literal.CANT_SLIDE);
      }
    }

    /// <summary>
    /// Casts Command.Spell at the adept level chosen by the school qualification. The action delay
    /// is spent first, then anatomy, concentration and voice are checked in that order; mana is
    /// taken only when the whole cost fits.
    /// </summary>
    private void CastSpell(Character Character, CastSpellCommand Command)
    {
      var CastSpellSpell = Command.Spell;

      var SchoolQualification = Character.GetQualification(CastSpellSpell.School.Skill);
      var CastEffective = CastSpellSpell.GetAdept(SchoolQualification);
      var Mastery = Character.GetMastery(CastSpellSpell);

      var CharacterTime = Engine.GetActionDelay(Character);

      var CharacterMana = Character.GetMana();

      Engine.SetBusy(Character, CharacterTime);

      var CharacterProperty = Engine.GetPropertySet(Character);
      var CharacterFigure = Character.GetFigure();

      // Any casting anatomy the figure lacks stops the cast and is named in the caption.
      var NoBodyPart = Engine.Manifest.Casting.CastAnatomies.Find(A => !CharacterFigure.Has(A));
      if (NoBodyPart != null)
      {
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(NoBodyPart));
      }
      else
      {
        var MindImpaired = Engine.PropertyLookup.ConcentrationImpairing.Find(CharacterProperty);
        if (MindImpaired != null)
        {
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(MindImpaired).ToUpper());
        }
        else
        {
          var VoiceImpaired = Engine.PropertyLookup.VoiceImpairing.Find(CharacterProperty);
          if (VoiceImpaired != null)
          {
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(VoiceImpaired).ToUpper());
          }
          else
          {
            var ManaCost = Character.SpellCost(Mastery, SchoolQualification);
            // Mana may reach exactly zero: 10 points with a cost of 10 succeed, a cost of 11 fails
            // with LOW_MANA.
            if (CharacterMana.Points - ManaCost >= 0)
            {
              Engine.ConductCount(Character, C => C.Casts);

              // Aimed only when the adept level has a cast; otherwise the raw direction passes
              // through.
              var ActualDirection = CastEffective.Cast != null ? Engine.AimDirection(Character, Command.Direction) : Command.Direction;

              CharacterMana.Decrement(ManaCost);

              Engine.Journal.CastSpell(Character, SchoolQualification, CastSpellSpell);
              // Competency gain is twice the spell level plus the casting attribute rank, at least
              // 1: a level 3 spell with rank -2 gives 4.
              Engine.ImproveCompetency(Character, CastSpellSpell.School.Skill, Math.Max(1, CastSpellSpell.Level * 2 + Character.GetActiveForm(false)[Engine.Manifest.Casting.CastAttribute].GetModifier().GetRank()));

              Engine.CastEffects(Character, null, null, Command.Asset, CastEffective.Cast, CharacterTime, ActualDirection, CastEffective.Apply.Effects);
              Engine.RevealCharacter(Character);
            }
            else
            {
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.LOW_MANA);
            }
          }
        }
      }
    }

    /// <summary>
    /// Hides again a revealed trap on an adjacent square, taking the device's trap delay and
    /// playing its trigger sound softly.
    /// </summary>
    private void ConcealTrap(Character Character, ConcealTrapCommand Command)
    {
      var SelectConcealTrap = Command.Square;

      // Refused when there is no trap, it is already hidden, the square is not adjacent or the
      // character has no hands; the refusal still costs an action.
      if (SelectConcealTrap.Trap == null || !SelectConcealTrap.Trap.Revealed || !Character.Square .IsAdjacent(SelectConcealTrap, 1) || Engine.IsHandless(Character))
      {
        var Time = Engine.GetActionDelay(Character);
        Engine.SetBusy(Character, Time);
        Engine.OperatingCharacter(Character, Character.Square .AsDirection(SelectConcealTrap), Time);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.IMPOSSIBLE);
      }
      else
      {
        var ConcealTrapDevice = SelectConcealTrap.Trap.Device;

        // Success costs the device's trap delay instead of the plain action delay.
        var Time = Engine.GetTrapDelay(Character, ConcealTrapDevice);
        Engine.SetBusy(Character, Time);

        SelectConcealTrap.Trap.SetRevealed(false);

        Engine.OperatingCharacter(Character, Character.Square .AsDirection(SelectConcealTrap), Time);
        Engine.Story.Caption(SelectConcealTrap, Inv.Colour.White, Literal.CONCEALED);
        // Integer division halves the audibility: 10 becomes 5, 7 becomes 3.
        Engine.Story.Emitting(SelectConcealTrap, ConcealTrapDevice.TriggerSonic, ConcealTrapDevice.Audibility / 2);

        Engine.RevealCharacter(Character);
      }
    }

    /// <summary>
    /// Crafts Command.Quantity of Command.Item at a workbench fixture, paying essence and material
    /// weight from the fixture's surplus, feeding entropy back into it, and landing the product on
    /// the character's square.
    /// </summary>
    private void Craft(Character Character, CraftCommand Command)
    {
      var CraftSquare = Character.Square ;
      var CraftFixture = CraftSquare.Fixture;
      var CraftItem = Command.Item;
      var CraftQuantity = Command.Quantity;
      // Without a surplus fixture, an item or a positive quantity nothing happens, not even spent
      // time.
      if (CraftFixture != null && CraftFixture.Surplus != null && CraftItem != null && CraftQuantity > 0)
      {
        var Delay = Engine.GetActionDelay(Character);

        if (Engine.IsHandless(Character))
        {
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.hands));
        }
        else if (!Engine.CanReach(Character))
        {
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.CannotReachObject(Character, Delay, CraftFixture.Glyph, CraftFixture.GetDescription());
        }
        else
        {
          var UseSkill = CraftFixture.Feature.Workbench.CraftSkill;

          // PercentScore from the craft skill scales the cost; each item's cost is rounded before
          // multiplying by quantity. Example: weight 40 units at 0.75 gives 30, times 3 items is
          // 90.
          float PercentScore = Engine.IncreasingPercent(Character, UseSkill);

          var ResidueWeight = Weight.FromUnits((long)Math.Round(CraftItem.Weight.GetUnits() * PercentScore) * CraftQuantity);
          var ResidueEssence = Essence.FromUnits((long)Math.Round(CraftItem.Essence.GetUnits() * PercentScore) * CraftQuantity);
          var ResidueMaterial = CraftItem.Material;

          // Short of essence or of that material: time passes, no output, no caption.
          if (CraftFixture.Surplus.Essence < ResidueEssence || CraftFixture.Surplus.GetWeight(ResidueMaterial) < ResidueWeight)
          {
            Engine.ActorInterrupt(Character);
            Engine.SetBusy(Character, Delay);
            Engine.OperatingCharacter(Character, Direction.Null, Delay);
          }
          else
          {
            // Entropy gained equals the essence spent, unit for unit.
            var ResidueEntropy = Entropy.FromUnits(ResidueEssence.GetUnits());
            // Craft time is 10 × PercentScore × (4 − sanctity factor) turns, rounded to even: 0.75
            // with factor 1 gives 22.5, which rounds to 22.
            var CraftTime = Delay.FromTurns((int)Math.Round(10.0F * (PercentScore * (4 - CraftFixture.Sanctity.Factor))));

            Engine.ConductCount(Character, C => C.Crafts);

            CraftFixture.SetDivined(true);

            CraftFixture.Surplus.Entropy += ResidueEntropy;

            // Entropy is capped at Entropy.Limit.
            if (CraftFixture.Surplus.Entropy > Entropy.Limit)
              CraftFixture.Surplus.Entropy = Entropy.Limit;

            CraftFixture.Surplus.Essence -= ResidueEssence;
            CraftFixture.Surplus.Decrease(ResidueMaterial, ResidueWeight);

            // attribute use against character.
            Engine.ImproveCompetency(Character, UseSkill, true);

            // check whether entropy has initiated a divine Intent on this craft's fixture.
            Engine.EntropyCheck(Character, CraftSquare, CraftFixture);

            // the produced asset is only used for the journal and story.
            var ProductAsset = new Asset(CraftItem, Engine.Manifest.Sanctities.Mundane, CraftQuantity, null);

            // The success path charges only this craft time, not the base action delay read above.
            Engine.SetBusy(Character, CraftTime);

            Engine.Journal.CraftAsset(Character, ProductAsset, ResidueMaterial, ResidueWeight, ResidueEssence);
            Engine.Story.Emitting(CraftSquare, CraftFixture.Feature.Workbench.CraftSonic, (int)Math.Round(5.0F * (PercentScore * 2.0F)));
            Engine.Story.Invoking(CraftTime, CraftSquare, ProductAsset);

            Sanctity ProductSanctity = RandomSupport.Hit(Chance.OneIn3) ? CraftFixture.Sanctity : null; // 33% chance product sanctity is as same as workbench sanctity.
            // Non-bundled items are created one asset per unit; a bundle or a quantity of 1 is
            // created as a single asset.
            if (!CraftItem.IsBundled && CraftQuantity > 1)
            {
              // if product asset is multiple, then they must be independent of each other.
              for (var I = 0; I < CraftQuantity; I++)
                Engine.LandAsset(Character, CraftSquare, Engine.Generator.CreateAsset(CraftSquare, CraftItem, null, null, ProductSanctity));
            }
            else
            {
              // product asset is singular or a bundle.
              Engine.LandAsset(Character, CraftSquare, Engine.Generator.CreateAsset(CraftSquare, CraftItem, CraftQuantity, null, ProductSanctity));
            }
          }
        }
      }
    }

    /// <summary>
    /// Breaks down Command.Asset at a workbench, adding its weight, essence and entropy, and those
    /// of destructible contents, to the fixture's surplus.
    /// </summary>
    private void Scrap(Character Character, ScrapCommand Command)
    {
      var ScrapSquare = Character.Square;
      var ScrapFixture = ScrapSquare.Fixture;
      var ScrapAsset = Command.Asset;
      int ScrapQuantity = Command.Quantity;
      // Without a surplus fixture, an asset or a positive quantity nothing happens, not even spent
      // time.
      if (ScrapFixture != null && ScrapFixture.Surplus != null && ScrapAsset != null && ScrapQuantity > 0)
      {
        var Delay = Engine.GetActionDelay(Character);

        if (Engine.IsHandless(Character))
        {
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.hands));
        }
        else if (!Engine.CanReach(Character) || (!Character.Inventory.HasAsset(ScrapAsset) && !Engine.CanReachAsset(Character, ScrapAsset)))
        {
          // The character must be able to reach, and the asset must be carried or reachable on the
          // floor.
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.CannotReachObject(Character, Delay, ScrapFixture.Glyph, ScrapFixture.GetDescription());
        }
        else if (Character.Inventory.IsEquipped(ScrapAsset) && ScrapAsset.IsCursed())
        {
          // Trying to scrap cursed equipment reveals the curse and fails.
          ScrapAsset.SetDivined();
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.Story.Invoking(Delay, Character.Square, ScrapAsset, Inv.Colour.Red);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CURSED);
        }
        else if (ScrapAsset.Item.Grade.Indestructible)
        {
          Engine.ActorInterrupt(Character);
          Engine.SetBusy(Character, Delay);
          Engine.Story.Invoking(Delay, Character.Square, ScrapAsset, Inv.Colour.Red);
          Engine.FizzleCharacter(Character);
        }
        else
        {
          // determine the unstashed and stashed asset to scrap.
          Asset ScrapApplyAsset;

          // A container is taken whole and stripped; other assets are split to the requested
          // quantity and stripped only once the source is used up.
          if (ScrapAsset.Container != null)
          {
            ScrapApplyAsset = ScrapAsset;

            Engine.StripAsset(null, Character, ScrapAsset);
          }
          else
          {
            ScrapApplyAsset = ScrapAsset.Split(ScrapQuantity);
            if (ScrapAsset.Quantity <= 0)
              Engine.StripAsset(null, Character, ScrapAsset);
          }

          // delegate destructible asset to destruct method.
          if (ScrapApplyAsset.Replicated)
          {
            // Replicated assets are destroyed and yield nothing to the surplus; non-destructible
            // contents still drop to the floor.
            Engine.ActorInterrupt(Character);
            Engine.SetBusy(Character, Delay);
            Engine.DestructAsset(Character, Character.Square , ScrapApplyAsset, Inv.Colour.Black);

            if (ScrapApplyAsset.IsPorter())
              Engine.ReleaseAsset(ScrapApplyAsset, Character.Square , true);

            // Destructible children are not handled here and go along with the destroyed
            // container.
            if (ScrapApplyAsset.Container != null)
            {
              // non-destructible contents are left over on the square.
              foreach (var ScrapAssetChild in ScrapApplyAsset.Container.Stash.GetAssets())
              {
                if (ScrapAssetChild.IsDestructible() == false)
                  Engine.DropAsset(Character, ScrapAssetChild, Delay);
              }
            }
          }
          else
          {
            float ScrapPercent;
            float ScrapControl;

            var SanctityFactor = ScrapFixture.Sanctity.Factor;

            var UseSkill = ScrapFixture.Feature.Workbench.ScrapSkill;

            // DecreasingPercent from the scrap skill drives yield, time, volume and entropy.
            ScrapPercent = Engine.DecreasingPercent(Character, UseSkill);

            // Time is 10 × (2 − percent) × (4 − factor) turns: percent 1.5 with factor 1 gives 15
            // turns, percent 0.5 gives 45.
            var ScrapTime = Delay.FromTurns((int)Math.Round(10.0F * ((2 - ScrapPercent) * (4 - SanctityFactor))));
            // Volume is 5 × (2 − percent) × 2: percent 1.5 gives 5, percent 0.5 gives 15.
            var ScrapVolume = (int)Math.Round(5.0F * ((2 - ScrapPercent) * 2.0F));

            // ScrapControl runs from 0 to 1 as percent runs from 0.5 to 1.5, and sets how much
            // essence does not turn into entropy.
            ScrapControl = ScrapPercent - 0.5F;

            Engine.ConductCount(Character, C => C.Scraps);

            // Competency improves on every non-replicated scrap, before the yield is known.
            Engine.ImproveCompetency(Character, UseSkill, false);
            Engine.SetBusy(Character, ScrapTime);

            Engine.Story.Emitting(ScrapSquare, ScrapFixture.Feature.Workbench.ScrapSonic, ScrapVolume);
            Engine.Story.Consuming(ScrapTime, Character, ScrapApplyAsset);

            // Totals gathered by the local ASSET function for the journal; a material is reported
            // only when exactly one kind was seen.
            var ScrapMaterialSet = new HashSet<Material>();
            Essence ScrapEssenceTotal = Essence.Zero;
            Weight ScrapWeightTotal = Weight.Zero;

            if (ScrapApplyAsset.IsPorter())
              Engine.ReleaseAsset(ScrapApplyAsset, Character.Square , true);

            // The asset itself is processed first, then each destructible, non-replicated child of
            // a container; non-destructible children are dropped.
            ASSET(ScrapApplyAsset);

            if (ScrapApplyAsset.Container != null)
            {
              foreach (var ScrapAssetChild in ScrapApplyAsset.Container.Stash.GetAssets())
              {
                if (ScrapAssetChild.IsDestructible() == false)
                  Engine.DropAsset(Character, ScrapAssetChild, Delay);
                else if (!ScrapAssetChild.Replicated)
                  ASSET(ScrapAssetChild);
              }
            }

            // The fixture's entropy check runs after the journal entry, with the surplus already
            // updated.
            Engine.Journal.ScrapAsset(Character, ScrapApplyAsset, ScrapMaterialSet.Count == 1 ? ScrapMaterialSet.Single() : null, ScrapWeightTotal, ScrapEssenceTotal);

            // check whether entropy has initiated a divine Intent on this craft's fixture.
            Engine.EntropyCheck(Character, ScrapSquare, ScrapFixture);

            // Adds one asset's share to the fixture, using ScrapPercent and ScrapControl from the
            // enclosing scope and updating the three running totals.
            void ASSET(Asset Asset)
            {
              var AssetMaterial = Asset.GetMaterial();
              var AssetWeight = Weight.FromUnits((long)Math.Round(Asset.GetWeightUnits(0) * ScrapPercent)); // 50% to 150%
              var AssetEssence = Essence.FromUnits((long)Math.Round(Asset.GetEssence(0).GetUnits() * ScrapPercent)); // 50% to 150%
              // Entropy is essence minus floor(essence × control), never below 1: essence 100 at
              // control 0.75 gives 25, at control 0 the full 100.
              var AssetEntropy = Entropy.FromUnits(Math.Max(1, AssetEssence.GetUnits() - (long)Math.Floor(AssetEssence.GetUnits() * ScrapControl))); // 100% to 50%

              ScrapFixture.Surplus.Entropy += AssetEntropy;

              if (ScrapFixture.Surplus.Entropy > Entropy.Limit)
                ScrapFixture.Surplus.Entropy = Entropy.Limit;

              ScrapFixture.Surplus.Essence += AssetEssence;
              ScrapFixture.Surplus.Increase(AssetMaterial, AssetWeight);

              // Scrapping a corpse or a character egg calls RegretCharacter for its character; an
              // ordinary egg condemns the scrapper for its hatchling.
              if (Asset.IsCorpse() || Asset.IsCharacterEgg())
                Engine.RegretCharacter(Character, Asset.Character);
              else if (Asset.IsEgg())
                Engine.CondemnCharacter(Character, Asset.Egg.Hatchling);

              ScrapMaterialSet.Add(AssetMaterial);
              ScrapWeightTotal += AssetWeight;
              ScrapEssenceTotal += AssetEssence;
            }
          }
        }
      }
    }

    /// <summary>
    /// Disarms a revealed, manually untrappable trap on an adjacent square or on that square's
    /// door, dropping the device's loot on success.
    /// </summary>
    private void Untrap(Character Character, UntrapCommand Command)
    {
      Square UntrapSquare = Command.Square;
      // The square's own trap takes precedence over a trap on its door.
      Trap Trap = UntrapSquare.Trap ?? UntrapSquare.Door?.Trap;
      Device Device = Trap?.Device;

      Direction UntrapDirection = Character.Square .AsDirection(UntrapSquare);

      // Any missing condition costs one action and shows IMPOSSIBLE.
      if (Trap == null || !Trap.Revealed || !Character.Square .IsAdjacent(UntrapSquare, 1) || Device == null || !Device.ManualUntrap || Engine.IsHandless(Character))
      {
        var Delay = Engine.GetActionDelay(Character);
        Engine.SetBusy(Character, Delay);
        Engine.OperatingCharacter(Character, UntrapDirection, Delay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.IMPOSSIBLE);
      }
      else if (Character.IsStuck())
      {
        // A stuck character struggles instead, still spending the action.
        Engine.StruggleCharacter(Character);

        var Delay = Engine.GetActionDelay(Character);
        Engine.SetBusy(Character, Delay);
        Engine.OperatingCharacter(Character, UntrapDirection, Delay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.STUCK);
      }
      else if (!Engine.CanReach(Character))
      {
        var Delay = Engine.GetActionDelay(Character);
        Engine.SetBusy(Character, Delay);

        Engine.CannotReachObject(Character, Delay, Device.Glyph, Translation.GetName(Device));
      }
      else
      {
        var Delay = Engine.GetTrapDelay(Character, Device);

        Engine.SetBusy(Character, Delay);

        // One roll of OperateTrapChance decides the outcome; the device's trap delay is charged
        // either way.
        if (RandomSupport.Hit(Engine.OperateTrapChance(Character, Device)))
        {
          if (UntrapSquare.Trap != null)
            // destroy the square trap itself.
            UntrapSquare.SetTrap(null);
          else if (UntrapSquare.Door != null && UntrapSquare.Door.Trap != null)
            // destroy the door trap itself.
            UntrapSquare.Door.SetTrap(null);

          Engine.ConductCount(Character, C => C.Untraps);

          // Success grants 2 × difficulty + attribute rank, at least 1; failure grants only the
          // rank, at least 1.
          Engine.ImproveCompetency(Character, Device.UntrapSkill, Math.Max(1, Device.Difficulty * 2 + Character.GetActiveForm(false)[Device.UntrapAttribute].GetModifier().GetRank()));

          // the loot lands on the character's square when the trap square is obstructed.
          Square LootSquare = UntrapSquare.IsObstructed(false) ? Character.Square  : UntrapSquare;

          // creates a loot of assets from the untrapped device.
          Engine.DropLoot(Character, LootSquare, Device.UntrapLoot);

          // After disarming, the character steps onto the square when it can, otherwise just
          // operates toward it.
          if (Engine.CanMove(UntrapSquare, Character, null))
            Engine.MovingCharacter(Character, UntrapSquare, UntrapDirection, Delay);
          else
            Engine.OperatingCharacter(Character, UntrapDirection, Delay);

          Engine.Journal.Untrap(Character, Device);

          Engine.Story.Caption(UntrapSquare, Inv.Colour.White, Literal.UNTRAPPED);
        }
        else
        {
          Engine.ImproveCompetency(Character, Device.UntrapSkill, Math.Max(1, Character.GetActiveForm(false)[Device.UntrapAttribute].GetModifier().GetRank()));

          // Failing on the character's own square sets the trap off on the character.
          if (UntrapSquare == Character.Square)
          {
            Engine.TrapSquare(Character, UntrapSquare, null, true);
          }
          else
          {
            // On another square the character moves onto it when possible; otherwise the trap
            // becomes unrevealed and the untrap journal and caption still run.
            if (Engine.CanMove(UntrapSquare, Character, null))
            {
              Engine.MovingCharacter(Character, UntrapSquare, UntrapDirection, Delay);
            }
            else
            {
              Engine.OperatingCharacter(Character, UntrapDirection, Delay);

              Trap.SetRevealed(false);

              Engine.Journal.Untrap(Character, Device);

              Engine.Story.Caption(UntrapSquare, Inv.Colour.White, Literal.UNTRAPPED);
            }
          }
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Sets off the trap under the character; a square other than the character's own spends the
    /// time with no effect.
    /// </summary>
    private void TriggerTrap(Character Character, TriggerTrapCommand Command)
    {
      var TriggerTrapDelay = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, TriggerTrapDelay);
      Engine.OperatingCharacter(Character, Direction.Null, TriggerTrapDelay);
      if (Character.Square  == Command.Square)
        Engine.TrapSquare(Character, Command.Square, null, true);
    }

    /// <summary>
    /// Releases Command.Character and costs half the karma reward for that ally.
    /// </summary>
    private void DismissAlly(Character Character, DismissAllyCommand Command)
    {
      var Delay = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, Delay);

      Engine.OperatingCharacter(Character, Direction.Null, Delay);

      var DismissAllyCharacter = Command.Character;

      Engine.DismissAlly(DismissAllyCharacter);

      // Computed after DismissAlly, so the reward sees the ally already dismissed. Integer
      // division: a reward of 7 costs 3, a reward of 1 or less costs nothing.
      var KarmaGain = Engine.KarmaReward(Character, DismissAllyCharacter) / 2;
      if (KarmaGain > 0)
        Engine.KarmaCharacter(Character, -KarmaGain);
    }

    /// <summary>
    /// Drops all or part of a carried asset; an asset that is not carried is ignored with no time
    /// spent.
    /// </summary>
    private void DropAsset(Character Character, DropAssetCommand Command)
    {
      var DropAsset = Command.Asset;
      var DropQuantity = Command.Quantity;
      if (DropAsset != null && Character.Inventory.IsCarried(DropAsset))
      {
        var Time = Engine.GetActionDelay(Character);

        Engine.SetBusy(Character, Time);
        // Quantity 0 means all, and so does any request at or above the held amount; the whole
        // asset leaves carried before being dropped.
        if (DropQuantity == 0 || DropQuantity >= DropAsset.Quantity)
        {
          Engine.LoseCarriedAsset(Character, DropAsset);
          Engine.DropAsset(Character, DropAsset, Time);
        }
        else
        {
          var ApplyAsset = DropAsset.Split(DropQuantity); // blessed or cursed sanctity remains.
          Engine.DropAsset(Character, ApplyAsset, Time);
        }

        Engine.RevealCharacter(Character);
      }
    }

    /// <summary>
    /// The work runs inside EquipAsset's callback; whatever RemoveEquipmentAsset returns with a
    /// positive quantity is placed on the character's square.
    /// </summary>
    private void DropEquipment(Character Character, DropEquipmentCommand Command)
    {
      Engine.EquipAsset(null, Character, () =>
      {
        var DropEquipmentAsset = Engine.RemoveEquipmentAsset(Character, Command.Equipment, Command.Quantity);
        if (DropEquipmentAsset != null && DropEquipmentAsset.Quantity > 0)
          Engine.PlaceAsset(Character, Character.Square, DropEquipmentAsset, false);
      });

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Tips out an unlocked container whose storage has a dump motion; anything else is ignored
    /// with no time spent.
    /// </summary>
    private void EmptyAsset(Character Character, EmptyAssetCommand Command)
    {
      var StorageAsset = Command.Asset;
      if (StorageAsset.Container != null && !StorageAsset.Item.Storage.Locking && StorageAsset.Item.Storage.DumpMotion != null)
      {
        var EmptyAssetSquare = Character.Square ;
        var EmptyAssetTime = Engine.GetActionDelay(Character);

        Engine.SetBusy(Character, EmptyAssetTime);

        Engine.Story.Invoking(EmptyAssetTime, EmptyAssetSquare, StorageAsset);
        Engine.Story.Emitting(EmptyAssetSquare, StorageAsset.DropSonic, 10);

        Engine.Journal.EmptyAsset(Character, StorageAsset);

        // RemoveAll empties the stash and each removed asset is placed on the square.
        foreach (var AssetChild in StorageAsset.Container.Stash.RemoveAll())
          Engine.PlaceAsset(Character, Character.Square , AssetChild, false);

        Engine.ConductCount(Character, C => C.GetMotionCounter(StorageAsset.Item.Storage.DumpMotion));

        Engine.RevealCharacter(Character);
      }
    }

    /// <summary>
    /// Equips Command.Asset, from inventory or the floor, into Command.Slot, and optionally
    /// Command.OtherAsset into a second slot. Validation happens here; the slot changes happen in
    /// ApplyMethod, which runs through Engine.EquipAsset.
    /// </summary>
    private void EquipAsset(Character Character, EquipAssetCommand Command)
    {
      var EquipAssetCharacter = Character;
      var ApplyAsset = Command.Asset;
      var ApplyOtherAsset = Command.OtherAsset;
      var Equip = ApplyAsset.Item.Equip;
      var Slot = Command.Slot;

      // A null EquipSquare marks an inventory asset; otherwise it is the floor square the asset
      // must be reached on, and an unreachable floor asset becomes null and ends as a wasted
      // action.
      var EquipSquare = EquipAssetCharacter.Square ;
      if (EquipAssetCharacter.Inventory.HasAsset(ApplyAsset))
        EquipSquare = null;
      else if (EquipSquare != null && !Engine.CanReachAsset(EquipAssetCharacter, ApplyAsset))
        ApplyAsset = null;

      if (ApplyAsset != null && EquipAssetCharacter.Inventory.IsEquipped(ApplyAsset))
        ApplyAsset = null; // weird though, why ask to equip something already equipped?

      // Already equipped, unreachable or missing assets all end here with one action spent.
      if (ApplyAsset == null)
      {
        // invalid operation so need to spend some time.
        Engine.SetBusy(EquipAssetCharacter, Engine.GetActionDelay(EquipAssetCharacter));
      }
      else if (EquipSquare != null && !Engine.CanReach(EquipAssetCharacter))
      {
        var Delay = Engine.GetActionDelay(EquipAssetCharacter);

        Engine.SetBusy(EquipAssetCharacter, Delay);

        Engine.CannotReachAsset(EquipAssetCharacter, Delay, ApplyAsset);
      }
      else
      {
        // AskEquip returns a caption explaining why the slot cannot be used, or null to proceed.
        var IntentCaption = Engine.Generator.AskEquip(EquipAssetCharacter, Slot);
        if (IntentCaption != null)
        {
          // invalid operation so need to spend some time.
          var Time = Engine.GetActionDelay(EquipAssetCharacter);
          Engine.SetBusy(EquipAssetCharacter, Time);
          Engine.OperatingCharacter(EquipAssetCharacter, Direction.Null, Time);
          Engine.Story.Caption(EquipAssetCharacter.Square, Inv.Colour.White, IntentCaption);
        }
        else
        {
          // A floor asset may change when touched; if its item type changed, the character picks
          // it up instead and the command ends.
          if (EquipSquare != null)
          {
            // ensure the requested asset is the touched asset to verify consistency with ground displayed to character.
            var ApplyItem = ApplyAsset.Item;
            Engine.TouchAsset(EquipAssetCharacter, ApplyAsset);
            if (ApplyItem.Type != ApplyAsset.Item.Type)
            {
              Engine.SetBusy(EquipAssetCharacter, Engine.GetActionDelay(EquipAssetCharacter));
              Engine.TakeAsset(EquipAssetCharacter, ApplyAsset, 0);
              return;
            }
          }
          // Engine.EquipAsset receives ApplyMethod as a callback; no slot has been changed before
          // this call.
          Engine.EquipAsset(null, EquipAssetCharacter, ApplyMethod);
        }
      }

      // Captures Slot, ApplyAsset, Equip and EquipSquare from the enclosing method. Removed
      // occupants with quantity go back to Carried; a failed removal returns at once.
      void ApplyMethod()
      {
        var ApplyEquipment = Character.Inventory.GetEquipment(Slot);

        var ApplyCharacter = ApplyEquipment.Asset;
        if (ApplyCharacter != null)
        {
          // A bundled occupant that can stack absorbs the new asset and EQUIP takes the new asset
          // from its source; the slot stays filled, so the empty-slot branch below is skipped.
          if (ApplyCharacter.Item.IsBundled && ApplyCharacter.CanStack(ApplyAsset))
          {
            // equipment in the same slot and item can stack.
            Engine.SetBusy(Character, Equip.Delay);

            Engine.Journal.EquipAsset(Character, ApplyAsset);

            ApplyCharacter.Merge(ApplyAsset);
            EQUIP(ApplyAsset);
          }
          else
          {
            // equipment in the same slot and item can't stack.
            var ReplaceAsset = Engine.RemoveEquipmentAsset(Character, ApplyEquipment, 0);
            // Swapping out the occupant aborts the whole equip when removal fails.
            if (ReplaceAsset == null) // replacement failed so don't apply asset.
              return;
            else if (ReplaceAsset.Quantity > 0)
              Character.Inventory.Carried.Add(ReplaceAsset); // ensures original quantity asset is retained or returned to ground.
          }
        }

        // Both-hands and single-hand slots exclude each other: a two-handed wield clears main and
        // offhand, a one-hand wield clears any two-handed item, each aborting on a failed removal.
        if (Slot == Engine.Manifest.Slots.both_hands)
        {
          // asset needs both hands for wielding so must remove any existing hand objects.
          var HandsMainWield = Character.Inventory.GetEquipment(Engine.Manifest.Slots.main_hand);
          if (HandsMainWield.Asset != null)
          {
            var ReplaceAsset = Engine.RemoveEquipmentAsset(Character, HandsMainWield, 0);
            if (ReplaceAsset == null) // replacement failed so don't apply asset.
              return;
            else if (ReplaceAsset.Quantity > 0)
              Character.Inventory.Carried.Add(ReplaceAsset); // ensures original quantity asset is retained or returned to ground.

          }

          var HandsOffhandWield = Character.Inventory.GetEquipment(Engine.Manifest.Slots.offhand);
          if (HandsOffhandWield.Asset != null)
          {
            var ReplaceAsset = Engine.RemoveEquipmentAsset(Character, HandsOffhandWield, 0);
            if (ReplaceAsset == null) // replacement failed so don't apply asset.
              return;
            else if (ReplaceAsset.Quantity > 0)
              Character.Inventory.Carried.Add(ReplaceAsset); // ensures original quantity asset is retained or returned to ground.

          }
        }
        else if (Slot == Engine.Manifest.Slots.main_hand || Slot == Engine.Manifest.Slots.offhand)
        {
          // trying to wield so must remove any existing bimanual-wielded object.
          var HandsInteractWield = Character.Inventory.GetEquipment(Engine.Manifest.Slots.both_hands);
          if (HandsInteractWield.Asset != null)
          {
            var ReplaceAsset = Engine.RemoveEquipmentAsset(Character, HandsInteractWield, 0);
            if (ReplaceAsset == null) // replacement failed so don't apply asset.
              return;
            else if (ReplaceAsset.Quantity > 0)
              Character.Inventory.Carried.Add(ReplaceAsset); // ensures original quantity asset is retained or returned to ground.

          }
        }

        // fill the empty slot.
        if (ApplyEquipment.Asset == null)
        {
          // equipment is empty so equip.
          Engine.SetBusy(Character, Equip.Delay);

          // Runs only when the slot ended up empty; a stacking merge above leaves it full.
          ASSET(ApplyEquipment, ApplyAsset);

          if (ApplyOtherAsset != null)
          {
            var ApplyAssetAlt = ApplyOtherAsset;

            // found alternative asset equippable on another slot - equip alternate slot with alternate asset.
            var ApplyDualSlot = Engine.Generator.GetSlot(Character, ApplyAssetAlt.Item);
            var ApplyDualEquipment = Character.Inventory.GetEquipment(ApplyDualSlot);

            if (ApplyDualEquipment.Asset != null && ApplyDualSlot == Engine.Manifest.Slots.main_hand)
              ApplyDualEquipment = Character.Inventory.GetEquipment(Engine.Manifest.Slots.offhand); // only disarm offhand in favour of the primary wield.

            if (ApplyDualEquipment.Asset == null)
              ASSET(ApplyDualEquipment, ApplyAssetAlt);
          }
        }

        // Bundled assets move whole; a non-bundled stack has one unit split off and the source
        // stays where it was, so EQUIP is not called; a single unit moves whole.
        void ASSET(Equipment ApplyEquipment, Asset ApplyAsset)
        {
          if (ApplyAsset.Item.IsBundled)
          {
            // handle whole asset and not split.
            EQUIP(ApplyAsset);
          }
          else if (ApplyAsset.Quantity > 1)
          {
            // split a single ammunition off to equip.
            ApplyAsset = ApplyAsset.Split(1);
          }
          else
          {
            // asset is already a single
            EQUIP(ApplyAsset);
          }

          // In the quiver, every carried asset that can stack is merged in and then removed from
          // carried.
          if (ApplyEquipment.Slot == Engine.Manifest.Slots.quiver)
          {
            // ensure any stacked asset of the same model is combined. i.e., loose arrows.
            foreach (var CarryAsset in Character.Inventory.GetCarriedAssets())
            {
              if (ApplyAsset.CanStack(CarryAsset))
              {
                ApplyAsset.Merge(CarryAsset);
                Engine.LoseCarriedAsset(Character, CarryAsset);
              }
            }
          }

          ApplyEquipment.EquipAsset(ApplyAsset);

          Engine.Story.Emitting(EquipAssetCharacter.Square, Equip.Sonic, Equip.Audibility);
          Engine.Story.Invoking(Equip.Delay, EquipAssetCharacter.Square, ApplyAsset, Inv.Colour.White);

          Engine.FamiliariseAsset(EquipAssetCharacter, ApplyAsset);

          Engine.Journal.EquipAsset(Character, ApplyAsset);
        }

        // Detaches the asset from its source: carried for an inventory asset, the floor reach for
        // a ground asset.
        void EQUIP(Asset ApplyAsset)
        {
          if (EquipSquare == null)
          {
            Engine.LoseCarriedAsset(Character, ApplyAsset);
          }
          else
          {
            EquipAssetCharacter.ReachAsset(ApplyAsset);
          }
        }
      }
    }

    /// <summary>
    /// Spends move delay and, when the character has a stomach, expels what it holds.
    /// </summary>
    private void Expel(Character Character, ExpelCommand Command)
    {
      var Time = Engine.GetMoveDelay(Character);

      Engine.SetBusy(Character, Time);

      if (Character.Stomach != null)
        Engine.ExpelStomachConsumed(Character, Time);

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Feeds an asset to an adjacent neutral, interactive, domestic character that can ingest it,
    /// making it friendly or hostile. Move delay is spent first, so every refusal still costs time.
    /// </summary>
    private void Gift(Character Character, GiftCommand Command)
    {
      var GiftCharacter = Character;
      var GiftAsset = Command.Asset;
      var GiftDirection = Command.Direction;
      var GiftAdjacentSquare = Character.Square .Adjacent(GiftDirection, 1);
      var GiftAdjacentCharacter = GiftAdjacentSquare.Character;

      var GiftDelay = Engine.GetMoveDelay(GiftCharacter);

      Engine.SetBusy(GiftCharacter, GiftDelay);

      Engine.OperatingCharacter(GiftCharacter, Direction.Null, GiftDelay);

      // Failing any receiver condition spends the time with nothing else happening.
      if (GiftAdjacentCharacter != null && GiftAdjacentCharacter.Neutral && Engine.IsInteractive(GiftAdjacentCharacter) && GiftAdjacentCharacter.GetEntity().IsDomestic && Engine.CanIngest(GiftAdjacentCharacter, GiftAsset))
      {
        // The asset must be carried or within reach.
        if (!Engine.CanReachAsset(GiftCharacter, GiftAsset) && !GiftCharacter.Inventory.IsCarried(GiftAsset))
          return;

        // The gift needs a use whose motion is ingesting or impacting.
        var AssetUse = GiftAsset.Item.Uses.Find(U => U.Motion.Ingesting || U.Motion.Impacting);

        if (AssetUse != null)
        {
          if (!Engine.AllowAlly(GiftCharacter))
            return;

          // An entity held in the gift (corpse, egg hatchling, tin) is checked against the
          // receiver's affinity and later applied.
          Entity AssetEntity;
          if (GiftAsset.IsCorpse())
            AssetEntity = GiftAsset.Character.Entity;
          else if (GiftAsset.IsEgg())
            AssetEntity = GiftAsset.Egg.Hatchling;
          else if (GiftAsset.IsTin())
            AssetEntity = GiftAsset.Tin;
          else
            AssetEntity = null;

          // the gift contains a kindred entity, so the gift is cannibalism which will insult the receiving character.
          if (AssetEntity != null && Engine.HasAffinity(GiftAdjacentCharacter, Engine.GetPropertySet(GiftAdjacentCharacter), AssetEntity))
          {
            Engine.MakeHostile(GiftCharacter, GiftAdjacentCharacter);
          }
          else
          {
            // the gift isn't cannibalism so will initiate friendly consumption.
            var GiftAssetDelay = Engine.GetActionDelay(GiftAdjacentCharacter);
            Engine.SetBusy(GiftAdjacentCharacter, GiftAssetDelay);
            Engine.Story.Consuming(GiftAssetDelay, GiftAdjacentCharacter, GiftAsset);
            Engine.Story.Emitting(GiftCharacter.Square, AssetUse.Sonic, AssetUse.Audibility);

            // A cursed gift angers instead; a blessed one gives 60000 turns of friendship,
            // otherwise 30000.
            if (GiftAsset.IsCursed())
              Engine.MakeHostile(GiftCharacter, GiftAdjacentCharacter);
            else
              Engine.MakeFriendly(GiftCharacter, GiftAdjacentCharacter, Delay.FromTurns(GiftAsset.IsBlessed() ? 60000 : 30000));

            // A consumed use takes one unit; once the stack is empty it is removed from the floor
            // reach or from carried.
            if (AssetUse.Consumed)
            {
              GiftAsset.Split(1);
              if (GiftAsset.Quantity <= 0)
              {
                if (Engine.CanReachAsset(GiftCharacter, GiftAsset))
                  GiftCharacter.ReachAsset(GiftAsset);
                else if (GiftCharacter.Inventory.IsCarried(GiftAsset))
                  Engine.LoseCarriedAsset(GiftCharacter, GiftAsset);
              }
            }

            var AssetInteraction = new Interaction(GiftCharacter, GiftAsset, GiftAdjacentCharacter, GiftAsset, null);

            Engine.ApplyEffects(AssetInteraction, AssetUse.Apply.Effects);

            if (AssetEntity != null)
            {
              Engine.EncounterEntity(GiftAdjacentCharacter, AssetEntity);

              if (!GiftAsset.Replicated) // is not a moulted snake skin etc.
                Engine.ApplyEffects(AssetInteraction, AssetEntity.Conveyance.Effects);

              // gift of a forbidden edible incurs karmic penalty.
              Engine.CondemnCharacter(GiftCharacter, AssetEntity);
            }
          }
        }
      }
    }

    /// <summary>
    /// Conceals the character when its entity can hide and no aggravating property applies; an
    /// already concealed character just spends the time.
    /// </summary>
    private void Hide(Character Character, HideCommand Command)
    {
      var HideTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, HideTime);

      // The action delay is spent before this check, so a failed hide still costs it.
      if (Character.GetEntity().IsHiding())
      {
        if (!Character.IsConcealed())
        {
          var CharacterPropertySet = Engine.GetPropertySet(Character);

          var Aggravate = Engine.PropertyLookup.InspireAggression.Find(CharacterPropertySet);
          if (Aggravate != null)
          {
            Engine.OperatingCharacter(Character, Direction.Null, HideTime);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(Aggravate).ToUpper());
          }
          else
          {
            Engine.ConductCount(Character, C => C.Hides);

            // Actors pay 5 nutrition per hide.
            if (Engine.IsActor(Character))
              Engine.NutritionAtWillCost(Character, 5);

            Character.SetConcealed(new Concealed());

            Engine.Story.FadingOut(HideTime, Character, Character.Square);

            Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.HIDDEN);
          }
        }
      }
      else
      {
        Engine.OperatingCharacter(Character, Direction.Null, HideTime);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_HIDE);
      }
    }

    /// <summary>
    /// Drops concealment; the action delay is spent even when the character was not concealed.
    /// </summary>
    private void Reveal(Character Character, RevealCommand Command)
    {
      var RevealTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, RevealTime);

      if (Character.IsConcealed())
      {
        Character.SetConcealed(null);

        Engine.Story.FadingIn(RevealTime, Character);
      }
    }

    /// <summary>
    /// Plays the sound of a random character on the same map that has one; the imitator itself is
    /// not excluded from the pick.
    /// </summary>
    private void Imitate(Character Character, ImitateCommand Command)
    {
      var MimicTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, MimicTime);

      var CharacterPropertySet = Engine.GetPropertySet(Character);

      var VoiceImpaired = Engine.PropertyLookup.VoiceImpairing.Find(CharacterPropertySet);
      if (VoiceImpaired != null)
      {
        Engine.OperatingCharacter(Character, Direction.Null, MimicTime);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(VoiceImpaired).ToUpper());
      }
      else
      {
        // When no character has a sound, GetRandomOrNull gives null and ExclaimCharacter receives
        // a null sonic.
        var SonicCharacters = Character.Square.Map.GetCharacters().Where(C => C.GetSonic() != null);

        var ImitateSonic = RandomSupport.GetRandomOrNull(SonicCharacters)?.GetSonic();

        Engine.ExclaimCharacter(Character, false, ImitateSonic);
      }
    }

    /// <summary>
    /// Jumps in Command.Direction with the same rider-then-steed property rules, nutrition payment
    /// and failure handling as Blink.
    /// </summary>
    private void Jump(Character Character, JumpCommand Command)
    {
      var JumpProperty = Engine.Manifest.Jumping.Property;
      var JumpTime = Engine.GetMoveDelay(Character);

      // The rider's own property counts only when unmounted or when it is not Incompatible.
      if ((Character.Steed == null || !JumpProperty.Incompatible) && Engine.GetPropertySet(Character).Contains(JumpProperty))
      {
        if (!Engine.CanJump(Character, out var Text))
        {
          Engine.SetBusy(Character, JumpTime);
          Engine.OperatingCharacter(Character, Direction.Null, JumpTime);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Text);
        }
        else
        {
          if (Engine.IsActor(Character))
            Engine.NutritionAtWillCost(Character, Engine.Manifest.Jumping.NutritionCost);

          Engine.JumpCharacter(Character, Command.Direction);
        }
      }
      else if (Character.Steed != null && Engine.GetPropertySet(Character.Steed).Contains(JumpProperty))
      {
        if (!Engine.CanJump(Character.Steed, out var Text))
        {
          Engine.SetBusy(Character, JumpTime);
          Engine.OperatingCharacter(Character, Direction.Null, JumpTime);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Text);
        }
        else
        {
          if (Engine.IsActor(Character.Steed))
            Engine.NutritionAtWillCost(Character.Steed, Engine.Manifest.Jumping.NutritionCost);

          Engine.JumpCharacter(Character, Command.Direction);
        }
      }
      else
      {
        Engine.SetBusy(Character, JumpTime);
        Engine.OperatingCharacter(Character, Direction.Null, JumpTime);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_JUMP);
      }
    }

    private void Kick(Character Character, KickCommand Command)
    {
      Engine.Kick(Character, Command.Direction);
    }

    /// <summary>
    /// Conceals the character as something else when its entity has a Concealment; checks and time
    /// mirror Hide, but concealment comes from Generator.ConcealCharacter.
    /// </summary>
    private void Mimic(Character Character, MimicCommand Command)
    {
      var MimicTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, MimicTime);

      // An entity without Concealment cannot mimic; the time is still spent.
      if (Character.GetEntity().Concealment != null)
      {
        if (!Character.IsConcealed())
        {
          var CharacterPropertySet = Engine.GetPropertySet(Character);

          var Aggravate = Engine.PropertyLookup.InspireAggression.Find(CharacterPropertySet);
          if (Aggravate != null)
          {
            Engine.OperatingCharacter(Character, Direction.Null, MimicTime);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(Aggravate).ToUpper());
          }
          else
          {
            Engine.ConductCount(Character, C => C.Mimics);

            Engine.Generator.ConcealCharacter(Character);

            Engine.Story.FadingOut(MimicTime, Character, Character.Square);

            Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.MIMIC);
          }
        }
      }
      else
      {
        Engine.OperatingCharacter(Character, Direction.Null, MimicTime);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_MIMIC);
      }
    }

    private void Move(Character Character, MoveCommand Command)
    {
      Engine.MoveDirection(Character, Command.Direction, Engine.GetMoveDelay(Character));
    }

    /// <summary>
    /// Steps off the steed into the aimed adjacent square when it can be entered.
    /// </summary>
    private void Dismount(Character Character, DismountCommand Command)
    {
      var CharacterSteed = Character.Steed;
      var DismountSkill = CharacterSteed?.GetFigure().MountSkill;
      var DismountQualification = DismountSkill != null ? Character.GetQualification(DismountSkill) : null;

      // Time doubles when the steed has a mount skill the rider is not qualified in: a base delay
      // of 10 becomes 20.
      var DismountFactor = DismountSkill == null || DismountQualification != null ? 1 : 2;
      var DismountTime = Engine.GetActionDelay(Character) * DismountFactor;

      var DismountDirection = Engine.AimDirection(Character, Command.Direction);

      // No live steed, or being engulfed: time is spent and nothing else happens.
      if (CharacterSteed == null || CharacterSteed.Deceased || Character.IsEngulfed())
      {
        Engine.SetBusy(Character, DismountTime);
        Engine.OperatingCharacter(Character, Direction.Null, DismountTime);
      }
      else
      {
        var DismountSquare = Character.Square .Adjacent(DismountDirection, 1);
        if (DismountSquare == null || !Engine.CanEnter(DismountSquare, Character, null))
        {
          Engine.SetBusy(Character, DismountTime);
          Engine.OperatingCharacter(Character, Direction.Null, DismountTime);
        }
        else
        {
          Engine.Dismount(Character, DismountSquare, DismountTime);
        }
      }
    }

    /// <summary>
    /// Mounts the allied character in the aimed direction, replacing any current steed, which is
    /// put back on the rider's old square.
    /// </summary>
    private void Mount(Character Character, MountCommand Command)
    {
      var CharacterSquare = Character.Square ;
      if (CharacterSquare == null)
        return;

      var MountDirection = Engine.AimDirection(Character, Command.Direction);

      var MountSquare = CharacterSquare.Adjacent(MountDirection, 1);
      var MountCharacter = MountSquare?.Character;

      var PropertySet = Engine.GetPropertySet(Character);

      var MountSkill = MountCharacter?.GetFigure().MountSkill;
      var MountQualification = MountSkill != null ? Character.GetQualification(MountSkill) : null;

      // Same time factor as Dismount: 2 when the rider is unqualified in the mount's skill.
      var MountFactor = MountSkill == null || MountQualification != null ? 1 : 2;
      var MountTime = Engine.GetActionDelay(Character) * MountFactor;

      // The refusal checks run in this order: ally present, mount viable, size, limbs, stuck,
      // nausea, then the square edge; each spends the mount time.
      if (MountCharacter == null || MountCharacter.Deceased || !Character.IsAllied(MountCharacter))
      {
        // no mount so spend time to operate with failure.
        Engine.SetBusy(Character, MountTime);
        Engine.OperatingCharacter(Character, MountDirection, MountTime);
        Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Literal.CANT_MOUNT);
      }
      else if (!Engine.CanMount(MountCharacter))
      {
        // not a viable mount so spend time to operate with failure.
        Engine.SetBusy(Character, MountTime);
        Engine.OperatingCharacter(Character, MountDirection, MountTime);
        Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Literal.CANT_MOUNT);
      }
      else if (!Character.CanMount(MountCharacter))
      {
        // character's size is too big to ride target mount so spend time to operate with failure.
        Engine.SetBusy(Character, MountTime);
        Engine.OperatingCharacter(Character, MountDirection, MountTime);
        Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Literal.TOO_BIG);
      }
      else if (Engine.IsLimbless(Character))
      {
        // limbless character so spend time to operate with failure.
        Engine.SetBusy(Character, MountTime);
        Engine.OperatingCharacter(Character, MountDirection, MountTime);
        Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.limbs));
      }
      else if (Character.IsStuck())
      {
        Engine.StruggleCharacter(Character);

        Engine.SetBusy(Character, MountTime);
        Engine.OperatingCharacter(Character, MountDirection, MountTime);
        Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Literal.STUCK);
      }
      else
      {
        var NauseatedMount = Engine.PropertyLookup.MountFailing.Find(PropertySet, P => RandomSupport.Hit(P.MountFailChance));
        if (NauseatedMount != null)
        {
          Engine.SetBusy(Character, MountTime);
          Engine.OperatingCharacter(Character, MountDirection, MountTime);
          Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Translation.GetName(NauseatedMount).ToUpper());
        }
        else if (!CharacterSquare.IsInteractable(MountDirection))
        {
          // edge of map so don't try to figure out diagonal obstruction.
          Engine.SetBusy(Character, MountTime);
          Engine.OperatingCharacter(Character, MountDirection, MountTime);
          Engine.Story.Caption(CharacterSquare, Inv.Colour.White, Literal.OBSTRUCTED);
        }
        else
        {
          var Steed = Character.Steed;
          // The old steed is dismounted first but placed on the square only after the move, when
          // the rider has left it.
          if (Steed != null)
            Character.Dismount();

          // The mount's square is cleared so the rider can move into it; Mount then attaches the
          // mount to the rider.
          MountSquare.Character = null;

          // move into the steed's square and capture them as a rider.
          Engine.MoveDirection(Character, MountDirection, Engine.GetMoveDelay(Character) * MountFactor);
          Character.Mount(MountCharacter);

          // steed is calm while ridden, stop dialog that was in progress.
          Engine.SetBusy(MountCharacter, MountTime);
          Engine.Story.Cancel(MountCharacter);

          Engine.Story.FadingOut(MountTime, MountCharacter, MountSquare);

          var MountSonic = MountCharacter.GetSonic();
          if (MountSonic != null)
            Engine.Story.Emitting(MountSquare, MountSonic, 5);

          MountCharacter.Decision.Cancel();

          // bring the previous steed back onto the square.
          if (Steed != null)
          {
            // The old steed returns to the rider's original square and rests for the mount time.
            Steed.Move(CharacterSquare);

            Engine.Story.FadingIn(MountTime, Steed);
            Engine.SetBusy(Steed, MountTime); // respite.
          }

          // increase experience that hones the mount skill of riding.
          if (MountSkill != null)
            Engine.ImproveCompetency(Character, MountSkill, false);

          Engine.ConductCount(Character, C => C.Mounts);

          Engine.Journal.MountSteed(Character, MountCharacter);
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Opens, closes or otherwise operates the door in the aimed direction, with an optional
    /// implement.
    /// </summary>
    private void OperateDoor(Character Character, OperateDoorCommand Command)
    {
      var OperateDoorCharacter = Character;
      var OperateDoorDirection = Engine.AimDirection(OperateDoorCharacter, Command.Direction);
      var OperateDoorJob = Command.Operation;
      var OperateDoorImplement = Command.Asset;
      var OperateDoorDelay = Engine.GetActionDelay(OperateDoorCharacter);

      var OperateDoorSquare = OperateDoorCharacter.Square .Adjacent(OperateDoorDirection, 1);
      // A missing square ends the command with no time spent.
      if (OperateDoorSquare == null)
        return;

      var OperateDoorObject = OperateDoorSquare.Door;

      // A refused operation on a closed door makes its sound and alerts the area within Sq2.
      if (!Engine.CanOperateDoor(OperateDoorSquare, OperateDoorCharacter, OperateDoorJob, OperateDoorImplement, out var OperateDoorText))
      {
        Engine.SetBusy(OperateDoorCharacter, OperateDoorDelay);
        Engine.ActorInterrupt(OperateDoorCharacter);
        Engine.OperatingCharacter(OperateDoorCharacter, OperateDoorDirection, OperateDoorDelay);

        if (OperateDoorObject != null && OperateDoorObject.IsClosed)
        {
          Engine.Story.Emitting(OperateDoorSquare, OperateDoorObject.Sonic, 5);
          Engine.AlertArea(OperateDoorSquare, Range.Sq2);
        }

        if (OperateDoorText != null)
          Engine.Story.Caption(OperateDoorSquare, Inv.Colour.White, OperateDoorText);
      }
      else
      {
        // door must be open or closed.
        Engine.OperateDoor(OperateDoorCharacter, OperateDoorSquare, OperateDoorDelay, OperateDoorDirection, OperateDoorJob, OperateDoorImplement);
      }

      Engine.RevealCharacter(OperateDoorCharacter);
    }

    /// <summary>
    /// Pushes a boulder one square in the aimed direction and follows it, or walks when there is no
    /// boulder.
    /// </summary>
    private void PushBoulder(Character Character, PushBoulderCommand Command)
    {
      var PushBoulderDirection = Engine.AimDirection(Character, Command.Direction);

      var PushBoulderSquare = Character.Square .Adjacent(PushBoulderDirection, 1);
      var NextBoulderSquare = PushBoulderSquare.Adjacent(PushBoulderDirection, 1); // might be null.

      var PushBoulderTime = Engine.GetActionDelay(Character) * 2; // pushing a boulder is much more effort, so delay twice.

      Boulder PushBoulder = PushBoulderSquare.Boulder;
      // Without a boulder this is a plain move at move delay.
      if (PushBoulder == null)
      {
        // no boulder at target, so just move towards.
        Engine.MoveDirection(Character, PushBoulderDirection, Engine.GetMoveDelay(Character));
      }
      else
      {
        // A character under a conversion punishment turns the boulder into a random block of that
        // material, keeping whether it is a prison the same; with no such block the boulder is
        // unchanged.
        if (Character.IsConversionMaterial() && Character.Punishment.ConversionMaterial != PushBoulder.Block.Material)
        {
          var ConvertBlock = RandomSupport.GetRandomOrNull(Engine.Manifest.Blocks.List.Where(B => B.Material == Character.Punishment.ConversionMaterial && (B.Prison != null) == (PushBoulder.Block.Prison != null)));
          if (ConvertBlock != null)
          {
            Engine.Journal.ConvertBoulder(Character, PushBoulder, ConvertBlock);
            PushBoulder.SetBlock(ConvertBlock);
          }
        }

        if (Engine.CanPushBoulder(PushBoulderSquare, Character, null))
        {
          // The boulder moves first to free its square, then the character steps in at double
          // action time.
          Engine.MoveBoulder(Character, PushBoulderSquare, NextBoulderSquare, PushBoulder); // push the boulder and free its square.
          Engine.MoveDirection(Character, PushBoulderDirection, PushBoulderTime); // push will take a little bit longer than walk

          Engine.Story.Emitting(PushBoulderSquare, PushBoulder.GetSonic(), 20);
          Engine.Story.Rolling(PushBoulderTime, Character, NextBoulderSquare, PushBoulder, PushBoulderDirection);
          Engine.AlertArea(PushBoulderSquare, Range.Sq8); // wider than a character most likely.
        }
        else
        {
          // A blocked push still calls MoveDirection with the push time.
          Engine.MoveDirection(Character, PushBoulderDirection, PushBoulderTime);

          Engine.Story.Caption(PushBoulderSquare, Inv.Colour.White, Literal.BLOCKED);
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Locks, unlocks, kicks or untraps a container asset. Trap repair runs first, then the time is
    /// computed and spent before any outcome.
    /// </summary>
    private void OperateAsset(Character Character, OperateAssetCommand Command)
    {
      var OperateAssetSquare = Character.Square;

      var ActorAsset = Command.TargetAsset;
      var StorageContainer = ActorAsset.Container;
      if (StorageContainer == null)
        return;

      var StoryStorageAssetItem = ActorAsset.Item.Storage;
      if (StoryStorageAssetItem == null)
        return;

      // Runs before the operation is checked, even for a mindless character.
      Engine.RepairContainerTrap(OperateAssetSquare, StorageContainer);

      var StorageTime = Engine.GetActionDelay(Character);
      // Kick and manual untrap take double time minus the attribute rank: a delay of 10 with rank
      // 2 gives 18.
      if (Command.Operation == AssetOperation.Kick)
        StorageTime = StorageTime * 2 - Character.GetActiveForm(false)[Engine.Manifest.Kicking.Requirement.Attribute].GetModifier().GetRank();
      else if (Command.Operation == AssetOperation.Untrap && StorageContainer.Trapped && StorageContainer.Trap.Device != null && StorageContainer.Trap.Device.ManualUntrap)
        StorageTime = StorageTime * 2 - Character.GetActiveForm(false)[StorageContainer.Trap.Device.UntrapAttribute].GetModifier().GetRank();

      Engine.SetBusy(Character, StorageTime);

      // Mindless characters can only kick.
      if (Engine.IsMindless(Character) && Command.Operation != AssetOperation.Kick)
      {
        Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.mind));
        Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);
        Engine.ActorInterrupt(Character);
      }
      else
      {
        switch (Command.Operation)
        {
          case AssetOperation.Lock:
          case AssetOperation.Unlock:
            var WillLock = Command.Operation == AssetOperation.Lock;
            var WithAsset = Command.WithAsset;

            if (StorageContainer.Broken)
            {
              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.BROKEN);
              Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.BreakSonic, 5);
            }
            else if (WithAsset != null && WithAsset.Item.Type == ItemType.Lockpick)
            {
              Engine.Story.Invoking(StorageTime, OperateAssetSquare, WithAsset, Inv.Colour.White);

              var Skill = WithAsset.Item.UtilitySkill; // this is the skill required, but it is not necessarily the skill to improve unless skilled.
              // An unskilled lockpick fails two times in three; a skilled one always succeeds.
              if (!Character.IsSkilled(Skill))
              {
                if (RandomSupport.Hit(Chance.TwoIn3))
                {
                  Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.UNSKILLED);
                  Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);
                }
                else
                {
                  Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, WillLock ? Literal.LOCKED : Literal.UNLOCKED);
                  Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);

                  if (WillLock)
                  {
                    Engine.Journal.LockedContainer(Character, ActorAsset);
                    StorageContainer.Locked = true;
                  }
                  else
                  {
                    StorageContainer.Locked = false;
                    Engine.Journal.UnlockedContainer(Character, ActorAsset);
                  }
                }
              }
              else
              {
                Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, WillLock ? Literal.LOCKED : Literal.UNLOCKED);
                Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);

                if (WillLock)
                {
                  Engine.Journal.LockedContainer(Character, ActorAsset);
                  StorageContainer.Locked = true;
                }
                else
                {
                  StorageContainer.Locked = false;
                  Engine.Journal.UnlockedContainer(Character, ActorAsset);
                }
              }
            }
            else if (WithAsset != null && WithAsset.Item.Type == ItemType.SkeletonKey)
            {
              Engine.Story.Invoking(StorageTime, OperateAssetSquare, WithAsset, Inv.Colour.White);

              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, WillLock ? Literal.LOCKED : Literal.UNLOCKED);
              Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);

              if (WillLock)
              {
                Engine.Journal.LockedContainer(Character, ActorAsset);
                StorageContainer.Locked = true;
              }
              else
              {
                StorageContainer.Locked = false;
                Engine.Journal.UnlockedContainer(Character, ActorAsset);
              }
            }
            else
            {
              if (WithAsset != null)
                Engine.Story.Invoking(StorageTime, OperateAssetSquare, WithAsset, Inv.Colour.Black);

              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.IMPOSSIBLE);
              Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);
            }

            // OperateLock runs after every lock outcome, including broken and impossible ones.
            Engine.OperateLock(Character, WithAsset);

            break;

          case AssetOperation.Kick:
            var KickRequirement = Engine.Manifest.Kicking.Requirement;
            var KickElement = Engine.Manifest.Kicking.Element;

            if (Character.GetActiveForm(false)[KickRequirement.Attribute].Score <= KickRequirement.MinimumScore)
            {
              Engine.Journal.LackAbility(Character, KickRequirement.Attribute, Literal.KICK.ToLower());
              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(KickRequirement.Attribute).ToUpper()));
            }
            else if (StorageContainer.Trapped)
            {
              Engine.TrappedContainer(Character, KickElement, ActorAsset, OperateAssetSquare);
            }
            else if (StorageContainer.Locked)
            {
              // Kicking a locked container breaks it open and breaks its contents; an unlocked,
              // untrapped container is left as it was.
              StorageContainer.Locked = false;
              StorageContainer.Broken = true;

              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.CRACK);
              Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.BreakSonic, 15);

              Engine.BreakContents(OperateAssetSquare, KickElement, StorageContainer);
            }
            break;

          case AssetOperation.Untrap:
            // Untrapping needs a device that allows manual untrapping.
            var Device = StorageContainer.Trap.Device;
            if (Device == null || !Device.ManualUntrap)
            {
              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.IMPOSSIBLE);
              Engine.Story.Emitting(OperateAssetSquare, StoryStorageAssetItem.LockSonic, 5);
            }
            else if (RandomSupport.Hit(Engine.OperateTrapChance(Character, Device)))
            {
              StorageContainer.Trap = null;

              Engine.ImproveCompetency(Character, Device.UntrapSkill, Math.Max(1, Device.Difficulty * 2 + Character.GetActiveForm(false)[Device.UntrapAttribute].GetModifier().GetRank()));

              Engine.ConductCount(Character, C => C.Untraps);

              Engine.Journal.Untrap(Character, ActorAsset);
              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.UNTRAPPED);
            }
            else
            {
              Engine.Story.Caption(OperateAssetSquare, Inv.Colour.White, Literal.FAILED);

              Engine.ImproveCompetency(Character, Device.UntrapSkill, Math.Max(1, Character.GetActiveForm(false)[Device.UntrapAttribute].GetModifier().GetRank()));

              // A failed untrap sets off the trap with the kicking element.
              Engine.TrappedContainer(Character, Engine.Manifest.Kicking.Element, ActorAsset, OperateAssetSquare);
            }
            break;

          default:
            // Any other operation falls through to Execute's error report.
            throw new Exception("AssetOperation not handled: " + Command.Operation);
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Changes the character into Command.Entity, or back to its own entity, after the ability
    /// checks.
    /// </summary>
    private void Polymorph(Character Character, PolymorphCommand Command)
    {
      var PolymorphTime = Engine.GetActionDelay(Character);

      var PolymorphEntity = Command.Entity;

      Engine.SetBusy(Character, PolymorphTime);

      // Fizzles when changing to a new entity and it cannot invoke, or reverting and it cannot
      // revert, or a CorporealStabilising property is present.
      if (Character.Entity != PolymorphEntity && !Engine.CanInvokePolymorph(Character) || Character.Entity == PolymorphEntity && !Engine.CanRevertPolymorph(Character) || Engine.PropertyLookup.CorporealStabilising.Found(Engine.GetPropertySet(Character)))
      {
        Engine.FizzleCharacter(Character);
      }
      else
      {
        if (Character.Nutrition.Appetite.UnableAtWill && Character.IsInediate() == false)
        {
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.TOO_HUNGRY);
        }
        else
        {
          // Animated characters pass the checks and spend the time but do not polymorph; actors
          // pay 100 nutrition.
          if (!Character.IsAnimated())
          {
            if (Engine.IsActor(Character))
              Engine.NutritionAtWillCost(Character, 100);

            Engine.PolymorphCharacter(Character, PolymorphEntity);
          }
        }
      }
    }

    /// <summary>
    /// Prays for an effect chosen by karma standing, after anatomy, voice, concentration and
    /// shunning checks; the action delay is spent first.
    /// </summary>
    private void Pray(Character Character, PrayCommand Command)
    {
      var PrayTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, PrayTime);
      Engine.OperatingCharacter(Character, Direction.Null, PrayTime);

      var PrayFigure = Character.GetFigure();
      var CharacterPropertySet = Engine.GetPropertySet(Character);

      // Any praying anatomy the figure lacks stops the prayer.
      var NoBodyPart = Engine.Manifest.Praying.PrayAnatomies.Find(A => !PrayFigure.Has(A));
      if (NoBodyPart != null)
      {
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(NoBodyPart));
      }
      else
      {
        var VoiceImpaired = Engine.PropertyLookup.VoiceImpairing.Find(CharacterPropertySet);
        if (VoiceImpaired != null)
        {
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(VoiceImpaired).ToUpper());
        }
        else
        {
          var MindImpaired = Engine.PropertyLookup.ConcentrationImpairing.Find(CharacterPropertySet);
          if (MindImpaired != null)
          {
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(MindImpaired).ToUpper());
          }
          else if (Character.IsShunned())
          {
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(Character.Punishment).ToUpper());
          }
          else
          {
            Engine.ConductCount(Character, C => C.GetMotionCounter(Engine.Manifest.Praying.Motion));

            // With no prayer for the current standing, a tenth of the karma cost is taken: 50
            // becomes 5.
            var Prayer = Engine.Manifest.Praying.GetPrayer(Character.Karma.Standing);
            if (Prayer == null)
            {
              Engine.KarmaCharacter(Character, -(Engine.Manifest.Praying.PrayKarmaCost / 10));
            }
            else
            {
              Engine.ApplyEffects(new Interaction(Character, null), Prayer.Apply.Effects);
              Engine.KarmaCharacter(Character, -Engine.Manifest.Praying.PrayKarmaCost);
            }
          }
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// A null equipment is ignored without time; otherwise the removed asset with positive quantity
    /// goes back to carried.
    /// </summary>
    private void RemoveEquipment(Character Character, RemoveEquipmentCommand Command)
    {
      if (Command.Equipment == null)
        return;

      Engine.EquipAsset(null, Character, () =>
      {
        // this will drop if it couldn't be stowed in the backpack.
        var RemoveAsset = Engine.RemoveEquipmentAsset(Character, Command.Equipment, 0);
        if (RemoveAsset != null && RemoveAsset.Quantity > 0)
          Character.Inventory.Carried.Add(RemoveAsset);
      });
    }

    /// <summary>
    /// Spends an action resting; terrain effects interrupt, otherwise recovery runs.
    /// </summary>
    private void Rest(Character Character, RestCommand Command)
    {
      var Interrupt = false;

      var RestDelay = Engine.GetActionDelay(Character);
      Engine.SetBusy(Character, RestDelay);

      // A true result means terrain acted on the character; no recovery happens that turn.
      if (Engine.CheckTerrain(Character, false))
      {
        Engine.Story.Moving(RestDelay, Character, Direction.Null);
        Interrupt = true;
      }
      else
      {
        if (Character.Rider == null)
          Engine.Story.Resting(RestDelay, Character);

        Engine.RecoveryRest(Character);
      }

      // Counts down an actor's RestTurns; reaching zero interrupts the actor.
      var ActorControl = Engine.GetActor(Character);
      if (ActorControl != null && ActorControl.Target.RestTurns > 0)
      {
        ActorControl.Target.RestTurns--;
        Interrupt |= ActorControl.Target.RestTurns <= 0;
      }

      if (Interrupt)
        Engine.ActorInterrupt(Character);

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Searches the eight squares around for hidden things, refreshing memory for actors whose
    /// vision is prevented and showing hostile characters.
    /// </summary>
    private void Search(Character Character, SearchCommand Command)
    {
      // Terrain activity already counts as a discovery.
      bool Discover = Engine.CheckTerrain(Character, false);

      var SearchTime = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, SearchTime);
      Engine.Story.Searching(SearchTime, Character, Character.Square );

      var ActorControl = Engine.GetActor(Character);

      // Property set and sight flag exist only for actors; CharacterSight is true when
      // VisionPrevented is found.
      var CharacterPropertySet = ActorControl != null ? Engine.GetPropertySet(Character) : null;
      var CharacterSight = ActorControl != null ? Engine.PropertyLookup.VisionPrevented.Found(CharacterPropertySet) : false;

      foreach (Square SearchSquare in Character.Square .GetAroundSquares(1).Where(Q => Q.Zone != null))
      {
        if (Engine.SearchSquare(Character, SearchSquare))
          Discover = true;

        if (ActorControl != null)
        {
          // The player's memory of each square is cleared and then rebuilt with floor, wall, door,
          // volatile and any revealed trap, boulder or fixture; an entry left empty is removed.
          if (CharacterSight)
          {
            var PlayerMemory = ActorControl.Player.GetMemory(SearchSquare.Map);

            // A square not yet in memory interrupts the actor.
            if (!PlayerMemory.HasLocation(SearchSquare))
              // discovering a new tile or feature is a discovery.
              Engine.ActorInterrupt(Character);

            var ForceLocation = PlayerMemory.ForceLocation(SearchSquare);

            ForceLocation.ClearTrap();
            ForceLocation.ClearBoulder();
            ForceLocation.ClearCharacter();
            ForceLocation.ClearFixture();
            ForceLocation.ClearWall();
            ForceLocation.ClearDoor();
            ForceLocation.ClearVolatile();

            ForceLocation.ShowFloor();
            ForceLocation.ShowWall();
            ForceLocation.ShowDoor();
            ForceLocation.ShowVolatile(Engine.Adventure.Clock);

            if (SearchSquare.Trap != null && SearchSquare.Trap.Revealed)
              ForceLocation.ShowTrap(T => T.Device.Glyph);

            if (SearchSquare.Boulder != null)
              ForceLocation.ShowBoulder(B => B.GetGlyph());

            if (SearchSquare.Fixture != null)
              ForceLocation.ShowFixture(B => B.Glyph);

            if (ForceLocation.IsEmpty())
              PlayerMemory.RemoveLocation(ForceLocation);
          }

          // show a hostile character found by the search.
          if (SearchSquare.Character != null && Engine.IsHostile(Character, SearchSquare.Character))
          {
            if (CharacterSight)
            {
              Engine.Story.Searching(SearchTime, Character, SearchSquare);
            }
            else
            {
              // Without VisionPrevented, a hostile is shown only if it has an Unseen property
              // whose negation the searcher lacks.
              if (Engine.PropertyLookup.Unseen.Found(Engine.GetPropertySet(SearchSquare.Character), P => !CharacterPropertySet.Contains(P.UnseenNegationProperty)))
                Engine.Story.Searching(SearchTime, Character, SearchSquare);
            }
          }
        }
      }

      // Counts down SearchTurns; reaching zero interrupts as a discovery.
      if (ActorControl != null && ActorControl.Target.SearchTurns > 0)
      {
        ActorControl.Target.SearchTurns--;
        Discover |= ActorControl.Target.SearchTurns <= 0;
      }

      if (Discover)
        Engine.ActorInterrupt(Character);

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Only a stuck character that can move struggles; otherwise nothing happens and no time
    /// passes.
    /// </summary>
    private void Struggle(Character Character, StruggleCommand Command)
    {
      if (Character.IsStuck() && !Engine.IsMotionless(Character))
      {
        Engine.StruggleCharacter(Character);

        var StruggleDelay = Engine.GetMoveDelay(Character);
        Engine.SetBusy(Character, StruggleDelay);
        // Operates in a random direction, unless the character is a non-actor that is engulfed.
        if (Engine.IsActor(Character) || !Character.IsEngulfed())
          Engine.OperatingCharacter(Character, RandomSupport.NextDirection(), StruggleDelay);

        Engine.RevealCharacter(Character);
      }
    }

    /// <summary>
    /// Trades places with the character in the aimed direction, or moves when the square has no
    /// character.
    /// </summary>
    private void Swap(Character Character, SwapCommand Command)
    {
      var SwapSquare = Character.Square ;

      Direction SwapDirection = Engine.AimDirection(Character, Command.Direction);
      Square TargetSquare = SwapSquare.Adjacent(SwapDirection, 1);

      Character TargetCharacter = TargetSquare?.Character;

      Delay SwapMoveDelay = Engine.GetMoveDelay(Character);

      if (TargetCharacter == null)
      {
        // move towards if non character.
        Engine.MoveDirection(Character, SwapDirection, SwapMoveDelay);
      }
      else if (!Engine.CanSwap(Character, Engine.GetPropertySet(Character), TargetCharacter, Engine.GetPropertySet(TargetCharacter)))
      {
        Engine.SetBusy(Character, SwapMoveDelay);
        Engine.OperatingCharacter(Character, SwapDirection, SwapMoveDelay);
        Engine.Story.Caption(SwapSquare, Inv.Colour.White, Literal.OBSTRUCTED);
      }
      else
      {
        if (Character.IsStuck())
        {
          Engine.StruggleCharacter(Character);

          Engine.SetBusy(Character, SwapMoveDelay);
          Engine.OperatingCharacter(Character, SwapDirection, SwapMoveDelay);
          Engine.Story.Caption(SwapSquare, Inv.Colour.White, Literal.STUCK);
        }
        else
        {
          Engine.SetBusy(Character, SwapMoveDelay);
          // The swapper leaves its square first so the target can be moved into it.
          Character.Move(null); // vacate the square for the other character.
          Engine.SetBusy(TargetCharacter, SwapMoveDelay);
          Engine.MoveCharacter(TargetCharacter, SwapSquare);

          // remove pending dialog of respective actors swapped.
          Engine.Story.Cancel(TargetCharacter);
          Engine.Story.Moving(SwapMoveDelay, TargetCharacter, SwapDirection.Reverse());

          var TargetSquare1 = TargetSquare;
          var CharacterPropertySet = Engine.GetPropertySet(Character);
          // If the swapper cannot enter the target's old square, a square within 10 is searched;
          // with none, the old square is used anyway.
          if (!Engine.CanEnter(TargetSquare1, Character, CharacterPropertySet))
            TargetSquare1 = Engine.ConcentricFindSquare(TargetSquare1, 10, S => Engine.CanEnter(S, Character, CharacterPropertySet)) ?? TargetSquare; // fallback to target location if no suitable square.

          Engine.MoveCharacter(Character, TargetSquare1);
          Engine.AutoPickup(Character);
          Engine.AutoPickup(TargetCharacter);

          TargetCharacter.Decision.Cancel(); // stop pending dialog from the other actor.
          // Afterwards a swapper not allied to an actor and with negative karma makes the target
          // hostile.
          Engine.Story.Moving(SwapMoveDelay, Character, SwapDirection);

          // making way for a friend shouldn't affect karma.
          if (!Engine.IsActorAllied(Character) && Character.Karma.Score < 0)
            Engine.MakeHostile(Character, TargetCharacter);
        }
      }
    }

    /// <summary>
    /// Picks up Command.Asset, or the top reachable asset when none is named; the action delay is
    /// spent even when nothing is there.
    /// </summary>
    private void TakeAsset(Character Character, TakeAssetCommand Command)
    {
      // Quantity passes through to Engine.TakeAsset unchanged.
      var TakeApplyAsset = Command.Asset ?? Character.TopReachAsset();
      int TakeQuantity = Command.Quantity;

      var Time = Engine.GetActionDelay(Character);

      Engine.SetBusy(Character, Time);

      if (TakeApplyAsset != null)
      {
        if (!Engine.CanReach(Character))
        {
          Engine.CannotReachAsset(Character, Time, TakeApplyAsset);
        }
        else if (Engine.IsHandless(Character))
        {
          Engine.OperatingCharacter(Character, Direction.Null, Time);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.hands));
        }
        else
        {
          // An asset out of reach is ignored after the time is spent.
          if (Engine.CanReachAsset(Character, TakeApplyAsset))
          {
            Engine.HandleAsset(Character, TakeApplyAsset);

            Engine.TakeAsset(Character, TakeApplyAsset, TakeQuantity);
          }
        }
      }

      Engine.RevealCharacter(Character);
    }

    /// <summary>
    /// Moves or examines something in Command.Direction by telekinesis after property, hunger,
    /// attribute, concentration and engulfment checks, each failure costing move delay.
    /// </summary>
    private void Telekinesis(Character Character, TelekinesisCommand Command)
    {
      var CharacterPropertySet = Engine.GetPropertySet(Character);

      var Telekinesis = Engine.Manifest.Telekinesis;
      if (!CharacterPropertySet.Contains(Telekinesis.Property))
      {
        Engine.SetBusy(Character, Engine.GetMoveDelay(Character));
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_TELEKINESIS);
      }
      else if (Character.Nutrition.Appetite.UnableAtWill && Character.IsInediate() == false)
      {
        Engine.SetBusy(Character, Engine.GetMoveDelay(Character));
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.TOO_HUNGRY);
      }
      else
      {
        // The attribute must exceed the minimum score; an equal score is refused.
        if (Character.GetActiveForm(false)[Telekinesis.Requirement.Attribute].Score <= Telekinesis.Requirement.MinimumScore)
        {
          Engine.SetBusy(Character, Engine.GetMoveDelay(Character));
          Engine.Journal.LackAbility(Character, Telekinesis.Requirement.Attribute, Literal.TELEKINESIS.ToLower());
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Telekinesis.Requirement.Attribute).ToUpper()));
        }
        else
        {
          var ConcentrationImpaired = Engine.PropertyLookup.ConcentrationImpairing.Find(CharacterPropertySet);
          if (ConcentrationImpaired != null)
          {
            Engine.SetBusy(Character, Engine.GetMoveDelay(Character));
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(ConcentrationImpaired).ToUpper());
          }
          else
          {
            if (Character.IsEngulfed())
            {
              Engine.SetBusy(Character, Engine.GetMoveDelay(Character));
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.STUCK);
            }
            else
            {
              if (Engine.IsActor(Character))
                Engine.NutritionAtWillCost(Character, Telekinesis.NutritionCost);

              Engine.ConductCount(Character, C => C.Telekineses);

              Engine.TelekinesisCharacter(Character, Command.Direction, Command.Examine);
            }
          }
        }
      }
    }

    /// <summary>
    /// Teleports the character to Command.Square, or with a null square on a warped site, after
    /// ability, hunger and wisdom checks.
    /// </summary>
    private void Teleport(Character Character, TeleportCommand Command)
    {
      Engine.SetBusy(Character, Engine.GetActionDelay(Character));

      if (!Engine.CanInvokeTeleport(Character))
      {
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.FAILED);
      }
      else
      {
        if (Character.Nutrition.Appetite.UnableAtWill && Character.IsInediate() == false)
        {
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.TOO_HUNGRY);
        }
        else
        {
          // Wisdom must exceed 3.
          if (Character.GetActiveForm(false)[Engine.Manifest.Attributes.wisdom].Score <= 3)
          {
            Engine.Journal.LackAbility(Character, Engine.Manifest.Attributes.wisdom, Literal.TELEPORT.ToLower());
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Engine.Manifest.Attributes.wisdom).ToUpper()));
          }
          else
          {
            if (Engine.IsActor(Character))
              Engine.NutritionAtWillCost(Character, 100);

            // A warped site passes a null square to TeleportCharacter instead of the requested
            // one.
            var Site = Character.Square.Map.Level?.Site;
            if (Site != null && Site.Warped)
            {
              // warped sites send a character to anywhere
              Engine.TeleportCharacter(Character, null, false);
            }
            else
            {
              Engine.TeleportCharacter(Character, Command.Square, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Throws an asset from inventory, equipment, the floor or, for an animated asset, itself,
    /// projecting a single unit or the whole container.
    /// </summary>
    private void ThrowAsset(Character Character, ThrowAssetCommand Command)
    {
      var ThrowAsset = Command.Asset;
      var ThrowDirection = Engine.AimDirection(Character, Command.Direction);

      Delay Time = Engine.GetActionDelay(Character);

      if (ThrowAsset == null || ThrowAsset.Quantity <= 0)
      {
        // selected nothing to throw so let's not spend a turn.
        return;
      }
      else
      {
        Engine.SetBusy(Character, Time);

        // Animated assets skip reach, hands, engulfment and weight checks.
        if (!Character.IsAnimatedAsset(ThrowAsset)) // animated assets can be thrown without requiring movement and can be thrown despite being impeded or encumbered.
        {
          if (Command.Square != null && !Engine.CanReach(Character))
          {
            Engine.CannotReachAsset(Character, Time, ThrowAsset);
            return;
          }
          else if (Engine.IsHandless(Character))
          {
            Engine.OperatingCharacter(Character, Direction.Null, Time);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.hands));
            return;
          }
          else if (Character.IsEngulfed())
          {
            Engine.OperatingCharacter(Character, Direction.Null, Time);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.STUCK);
            return;
          }
          else
          {
            Engine.GetEncumbrance(Character, out var EncumberWeight, out var EncumberReach);
            // An asset whose weight reaches the reach limit is too heavy; equal counts.
            if (ThrowAsset.TotalWeight(1) >= EncumberReach)
            {
              Engine.OperatingCharacter(Character, Direction.Null, Time);
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.TOO_HEAVY);
              return;
            }
          }
        }

        var ThrowEquipment = Character.Inventory.GetEquipment(ThrowAsset);
        if (ThrowEquipment != null)
        {
          // Only held equipment can be thrown; a cursed, non-bundled held item sticks and reveals
          // its curse.
          if (ThrowEquipment.Slot.Held)
          {
            if (ThrowAsset.IsCursed() && ThrowAsset.Item.IsBundled == false)
            {
              ThrowAsset.SetDivined();
              Engine.Story.Invoking(Time, Character.Square, ThrowAsset, Inv.Colour.Red);
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CURSED);
              return;
            }
          }
          else
          {
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_THROW);
            return;
          }
        }
        else
        {
          if (Command.Square == null)
          {
            if (!Character.IsAnimatedAsset(ThrowAsset) && !Character.Inventory.HasAsset(ThrowAsset))
            {
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_THROW);
              return;
            }
          }
          else
          {
            // A floor throw needs the asset on the character's own square; a touch that changes
            // its item type ends the throw.
            if (Command.Square != Character.Square || !Character.Square.HasAsset(ThrowAsset))
            {
              Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_THROW);
              return;
            }
            else
            {
              // ensure the requested asset is the touched asset to verify consistency with ground displayed to character.
              var ThrowItem = ThrowAsset.Item;
              Engine.TouchAsset(Character, ThrowAsset);
              if (ThrowItem.Type != ThrowAsset.Item.Type)
                return;
            }
          }
        }

        Engine.ConductCount(Character, C => C.Throws);

        var ThrowRange = Engine.GetThrowRange(Character, ThrowAsset);
        var ThrowClass = Engine.GetThrownAttackClass(Character, ThrowAsset);
        var ThrowBoost = Character.GetActiveForm(false)[Engine.Manifest.Attributes.strength].GetModifier().GetRank() + Character.GetDamageBoost();

        // Containers and infinite stacks are thrown whole; others have one unit split off.
        var ThrowIndividual = ThrowAsset.Container != null || ThrowAsset.Item.InfiniteQuantity ? ThrowAsset : ThrowAsset.Split(1);

        // remove the asset at the source of the throw when the whole quantity is thrown or it is a container.
        if (ThrowAsset.Quantity == 0 || ThrowAsset.Container != null)
        {
          if (Character.IsAnimatedAsset(ThrowAsset)) // an animated asset is destroyed when it is thrown.
          {
            Engine.KillCharacter(null, Character, null);
          }
          else if (ThrowEquipment != null)
          {
            // Cursed bundled equipment keeps its slot; other equipment is removed from it.
            if (!ThrowAsset.IsCursed() || !ThrowAsset.Item.IsBundled)
              ThrowEquipment.RemoveAsset(ThrowAsset);
          }
          else
          {
            if (Command.Square == null)
              Engine.LoseCarriedAsset(Character, ThrowAsset);
            else
              Character.ReachAsset(ThrowAsset);
          }
        }

        if (ThrowIndividual.Item.IsRangedMissile())
        {
          // missiles thrown by hand are penalised by their damage dice.
          var MissleDice = ThrowIndividual.DamageDice();
          // Hand-thrown missiles lose dice count × base: dice with Number 2 and Base 4 lose 8.
          ThrowBoost += -(MissleDice.Number * MissleDice.Base);
        }

        if (!Character.IsAnimatedAsset(ThrowAsset))
          Engine.Journal.ThrowAsset(Character, ThrowIndividual);

        Engine.Story.Emitting(Character.Square, !ThrowIndividual.Item.IsRangedWeapon() ? ThrowIndividual.AttackSonic : ThrowIndividual.DropSonic, !ThrowIndividual.Item.IsRangedWeapon() ? ThrowIndividual.AttackAudibility : 10);

        Engine.ProjectAsset(Character, ThrowRange, ThrowDirection, ThrowClass, ThrowBoost, null, ThrowIndividual, Time);
      }

      Engine.RevealCharacter(Character); // unveil any concealment when manual inventory is used.
    }

    /// <summary>
    /// Takes the passage under the character to its destination, handling occupants, encumbrance
    /// trips and pursuit hordes.
    /// </summary>
    private void TraversePassage(Character Character, TraversePassageCommand Command)
    {
      var TraversePassageCharacter = Character;
      var TraverseCommand = Command;

      var TraverseSquare = TraversePassageCharacter.Square ;

      var TraversePassage = TraverseSquare.Passage;
      if (TraversePassage != null)
      {
        Square TraverseDestination = TraversePassage.Destination;

        var TraverseDelay = Engine.GetMoveDelay(TraversePassageCharacter);
        Engine.SetBusy(TraversePassageCharacter, TraverseDelay);

        var TraverseEncumbrance = Engine.GetEncumbrance(TraversePassageCharacter);

        // Refusals run in this order: wrong traversal, stuck, offbalanced ascent, unreachable
        // descent, no destination.
        if (TraversePassage.Portal.Traversal != TraverseCommand.Traversal)
        {
          Engine.OperatingCharacter(TraversePassageCharacter, Direction.Null, TraverseDelay);
          Engine.Story.Caption(TraverseSquare, Inv.Colour.White, Literal.WRONG_WAY);
        }
        else if (TraversePassageCharacter.IsStuck())
        {
          Engine.StruggleCharacter(TraversePassageCharacter);
          Engine.OperatingCharacter(TraversePassageCharacter, Direction.Null, TraverseDelay);
          Engine.Story.Caption(TraverseSquare, Inv.Colour.White, Literal.STUCK);
        }
        else if (TraversePassage.Portal.Traversal == Traversal.Ascend && TraverseEncumbrance.Offbalanced)
        {
          Engine.OperatingCharacter(TraversePassageCharacter, Direction.Null, TraverseDelay);
          Engine.Story.Caption(TraverseSquare, Inv.Colour.White, Translation.GetName(TraverseEncumbrance).ToUpper());
        }
        else if (TraversePassage.Portal.Traversal == Traversal.Descend && !Engine.CanReach(TraversePassageCharacter))
        {
          Engine.CannotReachObject(Character, TraverseDelay, TraversePassage.Portal.Glyph, Translation.GetName(TraversePassage.Portal));
        }
        else if (TraverseDestination == null)
        {
          Engine.OperatingCharacter(TraversePassageCharacter, Direction.Null, TraverseDelay);
          Engine.Story.Caption(TraverseSquare, Inv.Colour.White, Literal.DEAD_END);
        }
        else
        {
          Character DestinationCharacter = TraverseDestination.Character;

          var DestinationCharacterPropertySet = Engine.GetPropertySet(TraversePassageCharacter);

          // if the traversing character cannot enter the destination square then find a near square.
          if (!Engine.CanEnter(TraverseDestination, TraversePassageCharacter, DestinationCharacterPropertySet))
            TraverseDestination = Engine.ConcentricFindSquare(TraverseDestination, 5, S => Engine.CanEnter(S, TraversePassageCharacter, DestinationCharacterPropertySet)); // this may fail and set null.

          // When no nearby square is found, the original destination is restored; when one is
          // found, the occupant is ignored.
          if (TraverseDestination == null)
          {
            // can't find an alternative square.
            TraverseDestination = TraversePassage.Destination; // fallback to old square...
          }
          else
          {
            // can actually find an alternative escape square.
            DestinationCharacter = null; // because the destination square is moved to the alternative.
          }

          if (TraverseDestination == null)
          {
            Engine.OperatingCharacter(TraversePassageCharacter, Direction.Null, TraverseDelay);
            Engine.Story.Caption(TraverseSquare, Inv.Colour.White, Literal.BLOCKED);
          }
          else
          {
            Engine.ConductCount(TraversePassageCharacter, C => C.Traversals);

            // A remaining occupant is lifted out and later placed on the traveller's old square,
            // so the two trade places.
            if (DestinationCharacter != null)
            {
              TraverseDestination = TraversePassage.Destination; // restore the destination after the nearby search.

              Engine.SetBusy(DestinationCharacter, TraverseDelay);
              DestinationCharacter.Move(null);
            }

            Engine.ActorInterrupt(TraversePassageCharacter);

            // traversal character physically leaves the current square.
            Engine.MoveCharacter(TraversePassageCharacter, TraverseDestination);
            Engine.AutoPickup(TraversePassageCharacter);

            // The displaced occupant's pending story is cancelled and it is shown traversing.
            if (DestinationCharacter != null)
            {
              // displaced destination character takes the traversing square.
              Engine.MoveCharacter(DestinationCharacter, TraverseSquare);
              Engine.Story.Cancel(DestinationCharacter);
              Engine.Story.Traversing(TraverseDelay, DestinationCharacter);
            }

            if ((object)TraverseSquare.Map != (object)TraverseDestination.Map)
              Engine.Journal.TraverseCharacter(TraversePassageCharacter, TraverseCommand.Traversal, TraverseDestination.Map);

            Engine.Story.Emitting(TraverseDestination, TraversePassage.Portal.Sonic, 5);
            Engine.Story.Traversing(TraverseDelay, TraversePassageCharacter);

            // Offbalanced travellers trip one time in two descending, four ascending, eight
            // travelling, never otherwise; a TraverseFailing property can trip anyone.
            if (TraverseEncumbrance.Offbalanced && RandomSupport.Hit(TraverseCommand.Traversal == Traversal.Descend ? Chance.OneIn2 : TraverseCommand.Traversal == Traversal.Ascend ? Chance.OneIn4 : TraverseCommand.Traversal == Traversal.Travel ? Chance.OneIn8 : Chance.Never) || Engine.PropertyLookup.TraverseFailing.Found(DestinationCharacterPropertySet, P => RandomSupport.Hit(P.TraverseFailChance)))
            {
              Engine.Journal.TripPassage(TraversePassageCharacter, TraversePassage);

              var FailSeverity = TraverseEncumbrance.Index;
              var FailOffset = TraversePassageCharacter.IsImpeded() ? 4 : 0;

              // Fumble damage uses d6 dice counted by the encumbrance index, plus 4 when impeded.
              Engine.HarmCharacter(TraversePassageCharacter, TraversePassageCharacter, Direction.Null, TraversePassage.Portal.Material.Element, DiceExtension.d6(FailSeverity) + FailOffset, Modifier.Zero, "fumbling");
            }

            // The pursuit horde comes from the traveller, else from its steed.
            var ConscriptHorde = TraversePassageCharacter.IsPursued() ? TraversePassageCharacter.Punishment.PursuitHorde : TraversePassageCharacter.Steed != null && TraversePassageCharacter.Steed.IsPursued() ? TraversePassageCharacter.Steed.Punishment.PursuitHorde : null;

            // only if pursued and the destination map hasn't already been visited.
            if (ConscriptHorde != null)
            {
              var TraversePlayer = Engine.GetActor(TraversePassageCharacter)?.Player;

              // Only a player's first visit to the destination map conscripts a horde.
              if (TraversePlayer != null && !TraversePlayer.HasMemory(TraverseDestination.Map))
              {
                var Difficulty = Engine.Generator.MaximumDifficulty(TraverseDestination);

                var Horde = Engine.CreateHorde(ConscriptHorde, TraverseDestination, 0, Difficulty);

                if (Horde != null)
                {
                  var Might = Horde.GetAllyCount() > 0 ? Horde.GetAllies().Where(A => A.IsActive()).Max(A => A.Character.GetEntity().Difficulty) : 0;

                  if (Horde.Leader != null)
                    Might = Math.Max(Might, Horde.Leader.GetEntity().Difficulty);

                  // Promotion is half the gap between the map's maximum difficulty and the
                  // strongest active member: 9 against 4 gives 2.
                  var PromotionLevel = (Difficulty - Might) / 2;

                  if (PromotionLevel > 0)
                  {
                    // promote the followers to the maximum potency of this level.

                    if (Horde.Leader != null)
                      Engine.Generator.PromoteCharacter(Horde.Leader, PromotionLevel);

                    foreach (var Ally in Horde.GetAllies().Where(A => A.IsActive()))
                      Engine.Generator.PromoteCharacter(Ally.Character, PromotionLevel);
                  }
                }
              }
            }

            // Followers of the traveller are brought along after the move.
            Engine.FollowLeader(TraversePassageCharacter, TraverseSquare, TraverseDestination, false);
          }
        }

        Engine.RevealCharacter(TraversePassageCharacter);
      }
    }

    /// <summary>
    /// Digs into the aimed square when it can be tunnelled and moves in if possible.
    /// </summary>
    private void Tunnel(Character Character, TunnelCommand Command)
    {
      var TunnelDirection = Engine.AimDirection(Character, Command.Direction);

      var TunnelDelay = Engine.GetMoveDelay(Character);

      var TunnelSquare = Character.Square .Adjacent(TunnelDirection, 1);
      if (TunnelSquare == null)
      {
        Engine.SetBusy(Character, TunnelDelay);
        Engine.OperatingCharacter(Character, TunnelDirection, TunnelDelay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.OBSTRUCTED);
      }
      else if (Character.IsStuck())
      {
        Engine.StruggleCharacter(Character);
        Engine.SetBusy(Character, TunnelDelay);
        Engine.OperatingCharacter(Character, TunnelDirection, TunnelDelay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.STUCK);
      }
      else if (Engine.GetEncumbrance(Character) == Engine.Manifest.Encumbrances.Last)
      {
        Engine.SetBusy(Character, TunnelDelay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(Engine.Manifest.Encumbrances.Last).ToUpper());
        Engine.OperatingCharacter(Character, Direction.Null, TunnelDelay);
      }
      else
      {
        // A successful dig doubles the delay; entry is checked again afterwards because digging
        // may have opened the square.
        bool TunnelSuccess = TunnelSquare.CanTunnel(Character);
        bool TunnelMove = Engine.CanEnter(TunnelSquare, Character, null);

        if (TunnelSuccess)
        {
          Engine.ConductCount(Character, C => C.Tunnels);

          Strike Strike = Engine.Manifest.Tunnelling.Strike;
          Element Element = Engine.Manifest.Tunnelling.Element;

          TunnelDelay *= 2;

          Engine.Story.Emitting(TunnelSquare, Strike.Sonic, 10);
          Engine.Story.Striking(TunnelDelay, TunnelSquare, Strike);
          Engine.Digging(new Interaction(Character, TunnelSquare, null), Element);
        }

        Engine.SetBusy(Character, TunnelDelay);

        // If entry is still impossible, the character moves in place with a null direction.
        if (TunnelSuccess || TunnelMove)
        {
          if (Engine.CanEnter(TunnelSquare, Character, null))
            Engine.MovingCharacter(Character, TunnelSquare, TunnelDirection, TunnelDelay);
          else
            Engine.MovingCharacter(Character, Character.Square, Direction.Null, TunnelDelay);
        }
        else
        {
          Engine.OperatingCharacter(Character, TunnelDirection, TunnelDelay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.OBSTRUCTED);
        }
      }
    }

    /// <summary>
    /// Uses Command.Asset with Command.Motion, optionally on Command.With. Ownership, reach and
    /// body checks come first, then the time, charges, consumption and effects.
    /// </summary>
    private void UseAsset(Character Character, UseAssetCommand Command)
    {
      var UseAssetCharacter = Character;

      var UseAsset = Command.Asset;
      if (UseAsset == null)
        return;

      var UseWithAsset = Command.With;

      // Carried use needs the asset in inventory or being the animated asset; a floor use needs
      // the character's own square and reach. These returns spend no time.
      if (Command.Square == null && !UseAssetCharacter.IsAnimatedAsset(UseAsset) && !UseAssetCharacter.Inventory.HasAsset(UseAsset))
       return;

      if (Command.Square != null)
      {
        if (Command.Square != UseAssetCharacter.Square ||  !Engine.CanReachAsset(UseAssetCharacter, UseAsset))
          return;
      }

      // Salvages a used-up asset onto the square and strips it from the character.
      void LoseAsset(Asset LoseAsset)
      {
        Engine.SalvageAsset(UseAssetCharacter, UseAssetCharacter.Square , LoseAsset);
        Engine.StripAsset(null, UseAssetCharacter, LoseAsset);
      }

      if (UseAsset.Quantity <= 0) // impossible scenario.
      {
        LoseAsset(UseAsset);
        return;
      }

      var UseUse = UseAsset.Item.GetUse(Command.Motion);

      if (UseUse == null)
        return;

      if (Command.Square == null)
      {
        // asset is carried.
      }
      else
      {
        // asset is on the ground.

        if (!Engine.CanReach(UseAssetCharacter))
        {
          var Delay = Engine.GetActionDelay(UseAssetCharacter);

          Engine.SetBusy(UseAssetCharacter, Delay);

          Engine.CannotReachAsset(UseAssetCharacter, Delay, UseAsset);

          return;
        }

        var DistantAsset = UseAsset.Item;

        Engine.TouchAsset(UseAssetCharacter, UseAsset);
        // Touching may change the item, so the use is looked up again; with no matching use the
        // asset is put back and an action is spent.
        if (DistantAsset != UseAsset.Item) // re-evaluate use because item changed due to progression or regression.
        {
          UseUse = UseAsset.Item.GetUse(Command.Motion);
          if (UseUse == null)
          {
            Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
            UseAssetCharacter.ReachAsset(UseAsset);
            Engine.PlaceAsset(UseAssetCharacter, Command.Square, UseAsset, false);
            return;
          }
        }
      }

      var UseFigure = UseAssetCharacter.GetFigure();

      var UseAbility = UseAssetCharacter.GetActiveForm(false)[UseUse.Motion.InfluencingAttribute];

      var UseAnatomySet = UseUse.Motion.UseAnatomies;
      var UseVision = UseUse.Motion.UseVision;
      var UseConcentration = UseUse.Motion.UseConcentration;
      var UsePracticing = UseUse.Motion.PractisingSkill;
      var UseVoice = UseUse.Motion.UseVoice;

      var UsePropertySet = Engine.GetPropertySet(UseAssetCharacter);

      bool UseIntent = false;

      // An animated asset skips every body and ability check.
      if (UseAssetCharacter.IsAnimatedAsset(UseAsset))
      {
        // animated, so ignore anatomy, mind, and voice disabilities.
        UseIntent = true;
      }
      else
      {
        var NoBodyPart = UseAnatomySet.Find(A => !UseFigure.Has(A));
        if (NoBodyPart != null)
        {
          Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Translation.GetAbsenceText(NoBodyPart));
        }
        else
        {
          // Vision, concentration and voice are checked only when the motion needs them, each
          // failure costing an action.
          if (UseVision)
          {
            var BlindImpaired = Engine.PropertyLookup.VisionImpairing.Find(UsePropertySet);
            if (BlindImpaired != null)
            {
              Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Translation.GetName(BlindImpaired).ToUpper());
              Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
              return;
            }
          }

          if (UseConcentration)
          {
            var MindImpaired = Engine.PropertyLookup.ConcentrationImpairing.Find(UsePropertySet);
            if (MindImpaired != null)
            {
              Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Translation.GetName(MindImpaired).ToUpper());
              Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
              return;
            }
          }

          if (UseVoice)
          {
            var VoiceImpaired = Engine.PropertyLookup.VoiceImpairing.Find(UsePropertySet);
            if (VoiceImpaired != null)
            {
              Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Translation.GetName(VoiceImpaired).ToUpper());
              Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
              return;
            }
          }

          if (UsePracticing != null && UsePracticing.IlliteracyBlocked && UseAssetCharacter.IsIlliterate())
          {
            Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Literal.ILLITERATE);
          }
          else if (UseUse.Motion.Ingesting && !Engine.CanIngest(UseAssetCharacter, UseAsset))
          {
            Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Literal.WONT_EAT);
            Engine.Journal.CannotIngestAsset(UseAssetCharacter, UseAsset);
          }
          else if (UseUse.Motion.Grounding && UseAssetCharacter.Steed != null)
          {
            Engine.OperatingCharacter(UseAssetCharacter, Direction.Null, Engine.GetMoveDelay(UseAssetCharacter));
            Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Literal.MOUNTED);
          }
          else
          {
            if (UseUse.Motion.Grounding)
            {
              var LiftedProperty = Engine.FindLifting(Engine.GetPropertySet(UseAssetCharacter));

              if (LiftedProperty != null)
              {
                Engine.OperatingCharacter(UseAssetCharacter, Direction.Null, Engine.GetMoveDelay(UseAssetCharacter));
                Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Translation.GetName(LiftedProperty).ToUpper());
                Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
                return;
              }
            }

            // An influencing attribute score of 3 or less fails.
            if (UseAbility.Score <= 3)
            {
              Engine.Journal.LackAbility(UseAssetCharacter, UseAbility.Attribute, Translation.GetPresentName(UseUse.Motion));
              Engine.Story.Caption(UseAssetCharacter.Square, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(UseAbility.Attribute).ToUpper()));
            }
            else
            {
              UseIntent = true;
            }
          }
        }
      }

      if (!UseIntent)
      {
        Engine.SetBusy(UseAssetCharacter, Engine.GetActionDelay(UseAssetCharacter));
        return;
      }

      // Time is use delay minus attribute rank minus a per-enchantment step, at least one: delay
      // 20, rank 2, enchantment +3 gives 20 − 2 − 2×3 = 12.
      var Time = UseUse.Delay - UseAbility.GetModifier().GetRank();

      if (UseAsset.Enchantment != null)
        Time -= Math.Max(1, UseUse.Delay.GetTurns() / 10) * UseAsset.Enchantment.Value.GetRank();

      if (Time < Delay.One)
        Time = Delay.One;

      Engine.SetBusy(UseAssetCharacter, Time);

      Engine.ConductCount(UseAssetCharacter, C => C.GetMotionCounter(UseUse.Motion));

      Engine.Story.Emitting(UseAssetCharacter.Square, UseUse.Sonic, UseUse.Audibility);

      if (UseUse.Motion.Ingesting)
        Engine.Story.Consuming(Time, UseAssetCharacter, UseAsset);
      else
        Engine.Story.Invoking(Time, UseAssetCharacter.Square, UseAsset);

      Engine.ObserveAsset(UseAssetCharacter, UseAsset);

      // Null when there is no practising skill or the character is unqualified in it.
      var PracticingQualification = UsePracticing != null ? UseAssetCharacter.GetQualification(UsePracticing) : null;

      if (UsePracticing != null && !UseAsset.IsCursed() && UseUse.Apply.HasActualEffects(UseAsset.GetSanctity()))
        Engine.ImproveCompetency(UseAssetCharacter, UsePracticing, UseAsset.IsBlessed()); // blessed allows multiple improvements.

      // True with chance index in 20 for a qualified practitioner, e.g. 3 in 20 for index 3; it
      // spares a charge and the consumption of a non-landing use.
      var AssetIlliterate = UsePracticing != null && PracticingQualification != null && PracticingQualification.Index > 0 && RandomSupport.Hit(Chance.Of(PracticingQualification.Index, 20));

      // Unqualified practitioners risk an impediment one in 20 + 10 × sanctity factor; factor 1
      // gives 1 in 30.
      var AssetImpediment = UsePracticing != null && PracticingQualification == null && RandomSupport.Hit(Chance.OneIn(20 + UseAsset.GetSanctity().Factor * 10));

      if (UseUse.Motion.Ingesting)
      {
        Engine.ConsumeAsset(UseAssetCharacter, UseAsset, Command.With, UseUse, Time, LoseAsset);
      }
      else
      {
        // A depleted charged asset works only under AssetIlliterate or one time in 20, and never
        // under impediment.
        if (UseAsset.Charges != null && UseAsset.Charges.Remaining <= 0)
        {
          // my asset's charges are depleted, but unknown so roll effects.
          if (AssetImpediment || !AssetIlliterate && !RandomSupport.Hit(Chance.OneIn20))
          {
            Engine.Journal.UseAssetNothingHappened(UseAssetCharacter, UseAsset, UseUse, AssetImpediment);
            UseAsset.SetAppraised(); // I've used this so I appraise it
            return;
          }
        }

        if (UseAsset.Charges != null)
        {
          // The count can go below zero here.
          if (!AssetIlliterate || UseAsset.Charges.Remaining == 0)
            UseAsset.Charges.Remaining--;
        }

        // A count below zero costs one unit of the asset, and the effects below still run.
        if (UseAsset.Charges != null && UseAsset.Charges.Remaining < 0)
        {
          // my asset is depleted, but I wanted to use it, so lose one from the asset.
          Engine.Journal.OveruseAsset(UseAssetCharacter, UseAsset);
          UseAsset.Split(1);
          if (UseAsset.Quantity <= 0)
            LoseAsset(UseAsset); // did it crumble to dust when overused?
        }
        else
        {
          // Rolled independently of AssetImpediment with the same odds.
          var NothingHappened = UsePracticing != null && PracticingQualification == null && RandomSupport.Hit(Chance.OneIn(20 + UseAsset.GetSanctity().Factor * 10));

          if (NothingHappened)
          {
            Engine.Journal.UseAssetNothingHappened(UseAssetCharacter, UseAsset, UseUse, true);
          }
          else
          {
            Engine.Journal.UseAsset(UseAssetCharacter, UseAsset, UseWithAsset, UseUse, AssetImpediment, AssetIlliterate);
          }

          var LandingUse = UseUse.Motion.Landing;
          // A landing use whose effect did nothing is not consumed; a non-landing use under
          // AssetIlliterate is not consumed.
          if (UseUse.Consumed && (!AssetIlliterate || LandingUse))
          {
            if (!NothingHappened || !LandingUse)
            {
              UseAsset.Split(1);
              if (UseAsset.Quantity <= 0)
                LoseAsset(UseAsset);
            }
          }

          if (NothingHappened)
            return;
        }
      }

      var UseEquipment = UseWithAsset != null ? UseAssetCharacter.Inventory.GetEquipment(UseWithAsset) : null;

      // The with-asset has one unit split off when the cast allows it and it is an unequipped,
      // non-bundled stack of more than one.
      var UseAssetInd = UseWithAsset != null && (UseUse.Cast == null || UseUse.Cast.AssetIndividualised) && UseWithAsset.Quantity > 1 && !UseWithAsset.Item.IsBundled && UseEquipment == null;

      var UseAssetSingular = UseAssetInd ? UseWithAsset.Split(1) : UseWithAsset;

      if (UseAssetInd && UseEquipment == null && UseWithAsset.Quantity <= 0)
        LoseAsset(UseWithAsset);

      // TemporarilyAddled lasts only for CastEffects and is cleared in finally even if it throws.
      if (AssetImpediment)
        UseAssetCharacter.TemporarilyAddled = true;

      try
      {
        var UseAssetDirection = Engine.AimDirection(UseAssetCharacter, Command.Direction ?? default);

        Engine.CastEffects(UseAssetCharacter, UseAsset, null, UseAssetSingular, UseUse.Cast, Time, UseAssetDirection, UseUse.Apply.Effects);
      }
      finally
      {
        if (AssetImpediment)
          UseAssetCharacter.TemporarilyAddled = false;
      }

      // A split unit that survived returns to carried, a used-up unsplit asset is lost, and
      // anything else is adjusted.
      if (UseAssetSingular != null)
      {
        if (Command.Motion.Aliasing && UseAssetSingular != null && !AssetImpediment)
          UseAssetSingular.SetAlias(Command.Text);

        if (Command.Motion.Inscribing && UseAssetSingular != null && !AssetImpediment)
          UseAssetSingular.SetInscription(Command.Text);

        if (UseAssetInd && UseEquipment == null && UseAssetSingular.Quantity > 0)
        {
          Engine.GainCarriedAsset(UseAssetCharacter, UseAssetSingular); // the individualised asset retains its own state (inscription and usage).
        }
        else if (!UseAssetInd && UseAssetSingular.Quantity <= 0) // has been exhausted by individual use.
        {
          LoseAsset(UseAssetSingular);
        }
        else
        {
          Engine.AdjustAsset(UseAssetCharacter, UseAssetSingular);
        }
      }
    }

    /// <summary>
    /// Uses a fixture with Command.Motion, optionally with an asset, after mount, lift, anatomy,
    /// voice and broken checks, each costing move delay.
    /// </summary>
    private void UseFixture(Character Character, UseFixtureCommand Command)
    {

      var UseFixtureCommandFixture = Command.Fixture;

      var UseUse = UseFixtureCommandFixture.Feature.GetUse(Command.Motion);
      if (UseUse == null)
        return;

      var UseAssetCharacter = Command.With;

      var CharacterFigure = Character.GetFigure();

      var CharacterPropertySet = Engine.GetPropertySet(Character);

      var Delay = Engine.GetMoveDelay(Character);

      // Grounding motions are refused while mounted.
      if (UseUse.Motion.Grounding && Character.Steed != null)
      {
        Engine.OperatingCharacter(Character, Direction.Null, Delay);
        Engine.SetBusy(Character, Delay);
        Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.MOUNTED);
      }
      else
      {
        if (UseUse.Motion.Grounding)
        {
          var LiftedProperty = Engine.FindLifting(CharacterPropertySet);
          if (LiftedProperty != null)
          {
            Engine.OperatingCharacter(Character, Direction.Null, Delay);
            Engine.SetBusy(Character, Delay);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(LiftedProperty).ToUpper());
            return;
          }
        }

        var NoBodyPart = UseUse.Motion.UseAnatomies.Find(A => !CharacterFigure.Has(A));
        if (NoBodyPart != null)
        {
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.SetBusy(Character, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetAbsenceText(NoBodyPart));
          return;
        }

        // no vision or concentration check required to use a fixture.

        if (UseUse.Motion.UseVoice)
        {
          var VoiceImpaired = Engine.PropertyLookup.VoiceImpairing.Find(CharacterPropertySet);
          if (VoiceImpaired != null)
          {
            Engine.OperatingCharacter(Character, Direction.Null, Delay);
            Engine.SetBusy(Character, Delay);
            Engine.Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(VoiceImpaired).ToUpper());
            return;
          }
        }

        // A broken fixture is refused.
        if (UseFixtureCommandFixture.Broken)
        {
          Engine.OperatingCharacter(Character, Direction.Null, Delay);
          Engine.SetBusy(Character, Delay);
          Engine.Story.Caption(Character.Square, Inv.Colour.White, Literal.BROKEN);
          return;
        }

        Engine.ConductCount(Character, C => C.GetMotionCounter(UseUse.Motion));

        var UseAbility = Character.GetActiveForm(false)[UseUse.Motion.InfluencingAttribute];
        // Delay is the use delay minus attribute rank, at least one.
        Delay = UseUse.Delay - UseAbility.GetModifier().GetRank();

        if (Delay < Delay.One)
          Delay = Delay.One;

        // A conversion punishment sets the fixture's sanctity to the punishment's.
        if (Character.IsConversionSanctity() && Character.Punishment.ConversionSanctity != UseFixtureCommandFixture.Sanctity)
          UseFixtureCommandFixture.SetSanctity(Character.Punishment.ConversionSanctity);

        UseFixtureCommandFixture.SetDivined(true); // constant discovery.

        Engine.Story.Emitting(Character.Square, UseUse.Sonic, UseUse.Audibility);
        Engine.SetBusy(Character, Delay);
        Engine.OperatingCharacter(Character, Direction.Null, Delay);
        Engine.Journal.UseFixture(Character, UseFixtureCommandFixture, UseAssetCharacter, UseUse);

        // Only a charged with-asset under an individualising cast uses a charge; at zero nothing
        // happens and the asset is appraised.
        bool AssetFixtureImpediment = UseAssetCharacter != null && UseAssetCharacter.Charges != null && UseUse.Cast != null && UseUse.Cast.AssetIndividualised;
        if (AssetFixtureImpediment)
        {
          if (UseAssetCharacter.Charges.Remaining <= 0) // my asset's charges are depleted.
          {
            Engine.Journal.UseAssetNothingHappened(Character, UseAssetCharacter, UseUse, false);
            UseAssetCharacter.SetAppraised(); // I've used this so I appraise it
            return;
          }

          UseAssetCharacter.Charges.Remaining--;
        }

        // A missing direction becomes the default Direction value before aiming.
        var UseAssetDirection = Engine.AimDirection(Character, Command.Direction ?? default);

        Engine.CastEffects(Character, null, UseFixtureCommandFixture, UseAssetCharacter, UseUse.Cast, Delay, UseAssetDirection, UseUse.Apply.Effects);

        if (UseAssetCharacter != null)
          Engine.AdjustAsset(Character, UseAssetCharacter);

        Engine.RevealCharacter(Character);
      }
    }

    /// <summary>
    /// Waits one move delay; terrain activity or an ending WaitTurns countdown interrupts the
    /// actor.
    /// </summary>
    private void Wait(Character Character, WaitCommand Command)
    {
      bool Interrupt = Engine.CheckTerrain(Character, false);

      var Time = Engine.GetMoveDelay(Character);

      Engine.SetBusy(Character, Time);

      // A visible non-resident shows the operating animation when it is an actor or an actor is
      // within Sq15.
      if (!Character.IsResident() && !Character.IsConcealed())
      {
        // signal to the player when they are on the scene or nearby.
        if (Engine.IsActor(Character) || Engine.IsActorInRange(Character.Square, Range.Sq15))
          Engine.OperatingCharacter(Character, Direction.Null, Time);
      }

      // Counts down WaitTurns; reaching zero interrupts.
      var ActorControl = Engine.GetActor(Character);
      if (ActorControl != null && ActorControl.Target.WaitTurns > 0)
      {
        ActorControl.Target.WaitTurns--;
        Interrupt |= ActorControl.Target.WaitTurns <= 0;
      }

      if (Interrupt)
        Engine.ActorInterrupt(Character);
    }
  }
}
