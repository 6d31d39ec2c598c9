/*
 * Moves items and characters around the engine's game world: a thrown or fired item's flight,
 * landing and trap triggering; dropping, taking and transmuting items; resting recovery; cloning;
 * interrupting actors; and charming. ProjectAsset walks the flight path and, at its end, calls
 * LandAsset, which calls PlaceAsset, which calls EnvironmentAsset, so every dropped item passes
 * the same square, fixture, sunken-floor and trap rules. TakeAsset runs the reverse trap check for
 * weight leaving a square. RecoveryRest turns the rates from LifeRecoveryRate and ManaRecoveryRate
 * into per-call chances. CloneCharacter rolls a count and halves the source character through
 * ReplicateCharacter once per clone.
 */
using Inv;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  internal sealed partial class Engine
  {
    /// <summary>
    /// Flies the missile square by square for up to ProjectRange steps and returns true when it
    /// struck and applied effects or damage. One d20 roll is reused for two checks: the first,
    /// against the dodge class, decides whether the missile reaches the target; the second, against
    /// the full defence class, decides whether it deals damage. Damage is only stored in the loop
    /// and is applied after the flight, landing and explosion have been queued on Story.
    /// </summary>
    internal bool ProjectAsset(Character Attacker, int ProjectRange, Direction ProjectDirection, int ProjectAttackClass, int ProjectDamageBonus, Asset LauncherAsset, Asset MissileAsset, Delay ProjectDelay)
    {
      var OriginSquare = Attacker.Square;
      var PathSquare = OriginSquare;
      // True when the missile must not come down on the square where it stops; DoMissiling
      // requires it to be false.
      var Missiling = false;
      // True only for a plain physical strike with no item, egg, corpse or use effect, which is
      // what allows the second, damage-dealing check.
      var Impacted = false;
      var Attacking = false;
      var PathDamage = 0;
      // Set once the path has gone through an illusionary wall or past a target it missed; from
      // then on targets turn hostile only when hit.
      var Passthrough = false;
      Character PathBlock = null;

      for (var PathStep = 0; PathStep < ProjectRange; PathStep++)
      {
        var PassSquare = PathSquare.Adjacent(ProjectDirection);
        // A missing square or one that blocks attacks ends the flight, so PathSquare stays on the
        // last square reached.
        if (PassSquare == null || PassSquare.IsAttackPrevented(false))
          break;

        PathSquare = PassSquare;

        if (PathSquare.Wall != null && PathSquare.Wall.IsIllusionary())
        {
          RemoveWall(PathSquare, ProjectDelay);

          Passthrough = true;
        }

        // Reassigned on every step, so after the loop it holds the character on the final square,
        // or null if that square is empty.
        PathBlock = PathSquare.Character;
        if (PathBlock != null)
        {
          var Assailant = Attacker.GetEntity();
          var AssailantFigure = Attacker.GetFigure();
          var AssailantSet = GetPropertySet(Attacker);
          var Defender = PathBlock.GetEntity();
          var DefenderMaterial = PathBlock.GetMaterial();
          var DefenderFigure = PathBlock.GetFigure();
          var DefenderSet = GetPropertySet(PathBlock);

          var Modifiers = RelativeAttackModifier(Attacker, AssailantFigure, AssailantSet, false, PathBlock, DefenderFigure, DefenderSet);
          // A ranged weapon, such as a launcher thrown by hand, contributes no weapon stats, so
          // its element comes from its material and its qualification is the first one in the
          // manifest.
          var Weapon = !MissileAsset.Item.IsRangedWeapon() ? MissileAsset.Item.Weapon : null;
          var ProjectElement = Weapon?.DamageElement ?? MissileAsset.GetMaterial().Element;
          var ProjectQualification = Weapon != null ? Attacker.GetQualification(Weapon.Skill) : Manifest.Qualifications.First;
          var ProjectRoll = RandomSupport.Roll(DiceExtension.d20(1));
          var ProjectClass = GetDefenceClass(PathBlock, Weapon?.DamageType);
          var GlancingClass = GetDodgeClass(PathBlock);
          // The glancing class is capped at the defence class, so the reach check is never harder
          // than the damage check.
          if (GlancingClass > ProjectClass)
            GlancingClass = ProjectClass;

          // A directly targeted character turns hostile even if the missile misses, using the
          // false flag.
          if (!Passthrough)
            MakeHostile(Attacker, PathBlock, false);

          var AttackResult = AttackCheck(ProjectRoll, ProjectAttackClass + Modifiers.GetRank(), GlancingClass, ProjectQualification);
          if (AttackResult.Hit)
          {
            // the target becomes hostile if it got hit by passthrough projections.
            if (Passthrough)
              MakeHostile(Attacker, PathBlock, true);

            var Dodged = false;

            // Only non-critical hits can be dodged; the first dodging property whose chance
            // succeeds is shown as a caption.
            if (!AttackResult.Critical)
            {
              foreach (var Prop in PropertyLookup.MissileDodging.Scan(DefenderSet, P => RandomSupport.Hit(P.DodgeChance)))
              {
                Story.Caption(PathSquare, Colour.White, Translation.GetName(Prop).ToUpper(), false);
                Dodged = true;
                break;
              }
            }

            // A dodge clears all three flags, so the flight ends here and the missile can land at
            // the dodger's square.
            if (Dodged)
            {
              Missiling = false;
              Impacted = false;
              Attacking = false;
            }
            else if (MissileAsset.IsEgg()) // egg strikes cases.
            {
              DiscoverAsset(Attacker, MissileAsset);

              Story.Emitting(PathSquare, MissileAsset.Item.Impact?.Sonic ?? MissileAsset.DropSonic, 5, false);

              // A replicated egg still makes its sound but does not hatch.
              if (!MissileAsset.Replicated)
                ApplyEffects(new Interaction(Attacker, MissileAsset, PathBlock), MissileAsset.Egg.Hatchling.Conveyance.Effects);

              Missiling = true;
              Impacted = false;
              Attacking = true;
            }
            else if (MissileAsset.IsCorpse() && MissileAsset.Character.HasImpactRetaliations() && !MissileAsset.Replicated) // corpse strikes cases.
            {
              var Retaliation = MissileAsset.Character.GetImpactRetaliations().GetRandomOrNull();

              Story.Emitting(PathSquare, MissileAsset.Item.Impact?.Sonic ?? MissileAsset.DropSonic, 5, false);

              ApplyEffects(new Interaction(Attacker, MissileAsset, PathBlock), Retaliation.Apply.Effects);

              Missiling = RandomSupport.Hit(Chance.OneIn4);
              Impacted = false;
              Attacking = true;
            }
            else if (MissileAsset.Item.Impact?.Apply.Effects.Count > 0) // item strikes cases.
            {
              DiscoverAsset(Attacker, MissileAsset);

              if (MissileAsset.Item.Impact.Sonic != null)
                Story.Emitting(PathSquare, MissileAsset.Item.Impact.Sonic, 5, false);

              ApplyEffects(new Interaction(Attacker, MissileAsset, PathBlock), MissileAsset.Item.Impact.Apply.Effects);

              Missiling = MissileAsset.IsDestructible();
              Impacted = false;
              Attacking = true;
            }
            else
            {
              // Otherwise the first use with an impacting motion supplies the effects, and the
              // missile never lands afterwards.
              var ProjectImpact = MissileAsset.Item.Uses.Find(U => U.Motion.Impacting);
              if (ProjectImpact != null)
              {
                DiscoverAsset(Attacker, MissileAsset);

                if (MissileAsset.Item.Impact?.Sonic != null)
                  Story.Emitting(PathSquare, MissileAsset.Item.Impact.Sonic, 5, false);

                ApplyEffects(new Interaction(Attacker, MissileAsset, PathBlock), ProjectImpact.Apply.Effects);

                Missiling = true;
                Impacted = false;
                Attacking = true;
              }
              else
              {
                // A plain physical hit: the missile normally lands, and Impacted lets execution go
                // on to the damage check.
                Missiling = false;
                Impacted = true;
                Attacking = false;

                // When the missile is weak to the defender's element, there is a one in three
                // chance it breaks; enchanted missiles then roll again. Example: enchantment -2
                // (absolute value 2), sanctity factor 1 and qualification index 2 give a 5 in 10
                // chance to survive, so the break chance drops to one half.
                if (MissileAsset.Item.HasWeakness(DefenderMaterial.Element))
                {
                  Missiling = RandomSupport.Hit(Chance.OneIn3);
                  if (Missiling && MissileAsset.Enchantment != null)
                  {
                    var Enchantment = Math.Abs(MissileAsset.Enchantment?.GetRank() ?? 0);
                    var EnchantmentFactor = MissileAsset.GetSanctity().Factor;
                    var QualificationIndex = ProjectQualification?.Index ?? -1;

                    Missiling = !RandomSupport.Hit(Chance.Of(Math.Max(1, Enchantment + EnchantmentFactor + QualificationIndex), 10));
                  }
                }
              }
            }

            // Every outcome except a plain impact ends the flight at this square.
            if (!Impacted)
              break;

            // from this point on, we have determined that we impacted the target.
            AttackResult = AttackCheck(ProjectRoll, ProjectAttackClass + Modifiers.GetRank(), ProjectClass, ProjectQualification);

            if (AttackResult.Hit)
            {
              Attacking = true;

              var LauncherWeapon = LauncherAsset?.Item.Weapon;

              // Weapon skill improves only for a real weapon, and a ranged missile needs a
              // launcher for this; dual wielders either roll a special improvement chance or have
              // a critical reduced to a normal improvement.
              if (Weapon != null && (!MissileAsset.Item.IsRangedMissile() || LauncherWeapon != null))
              {
                var DualWielding = IsDualWeapon(Attacker);

                if (DualWielding && RandomSupport.Hit(IsDualImprovementChance(Attacker)))
                {
                  ImproveCompetency(Attacker, Weapon.Skill, AttackResult.Critical);
                }
                else if (DualWielding && AttackResult.Critical)
                {
                  ImproveCompetency(Attacker, Weapon.Skill, false);
                }
                else
                {
                  ImproveCompetency(Attacker, Weapon.Skill, AttackResult.Critical);
                }
              }

              // Example: a missile with 1d6 damage dice, a damage bonus of 2, a matching origin
              // race (+1) and enchantment +1 has 4 added through AttackResult.Damage; damage
              // versus the launcher and the missile weapon is then added before DamageCheck
              // applies the element.
              var BonusDamage = MissileAsset.Item.OriginRace != null && MissileAsset.Item.OriginRace == Assailant.Race ? 1 : 0; // bonus when the missile originates from the race of its shooter.

              PathDamage = DamageCheck(PathBlock, ProjectElement, AttackResult.Damage(MissileAsset.DamageDice(), ProjectDamageBonus + BonusDamage + (MissileAsset.Enchantment ?? Modifier.Zero).GetRank()) + DamageVersus(LauncherWeapon, Defender, DefenderMaterial) + DamageVersus(Weapon, Defender, DefenderMaterial));

              break;
            }
            else
            {
              // A hit that reaches but fails the defence class trains the defender's armour skill
              // and stops the missile.
              ImproveArmourCompetency(PathBlock);
              break;
            }
          }

          // A miss flagged as critical stops the flight; any other miss lets the missile fly on
          // past this character, and later targets are treated as passthrough.
          if (AttackResult.Critical)
            break;

          Passthrough = true;
        }
      }

      // One detonation is picked at random per throw; an explosive, destructible missile is
      // consumed instead of landing.
      var ProjectDetonation = MissileAsset.Item.Weapon?.Detonations?.GetRandomOrNull();
      var ProjectExplosive = ProjectDetonation != null;

      // The missile lands only when its stock is finite, it was not consumed by an explosion or
      // impact, it is not ammunition consumed by a launcher, and some quantity is left.
      var DoMissiling =
        !MissileAsset.Item.InfiniteQuantity
        && (!ProjectExplosive || !MissileAsset.IsDestructible())
        && !Missiling
        && (LauncherAsset == null || !MissileAsset.Item.IsConsumedAmmunition())
        && MissileAsset.Quantity > 0;

      // The holding frame is queued before the projection frame, so the story shows the missile
      // waiting at the end square once its flight is drawn.
      if (DoMissiling)
        Story.Holding(ProjectDelay, PathSquare, MissileAsset, Colour.Black);

      Story.Projecting(ProjectDelay, OriginSquare, PathSquare, MissileAsset, null);

      // explode the missile at the end of its flight path with no additional applied effects.
      if (ProjectExplosive)
        ApplyExplosion(new Interaction(Attacker, PathSquare), Delay.HalfSecond, ProjectDetonation.Explosion, 10, ProjectDetonation.Apply.Effects);
      else if (MissileAsset.Item.Weapon?.DamageApply.Effects.Count > 0)
        ApplyEffects(new Interaction(Attacker, PathSquare), MissileAsset.Item.Weapon.DamageApply.Effects);

      if (DoMissiling)
        LandAsset(Attacker, PathSquare, MissileAsset);

      // Damage is applied last, after landing and any explosion, and only when the damage check
      // left a positive amount.
      if (PathDamage > 0 && PathBlock != null)
        ImpactCharacter(new Interaction(Attacker, MissileAsset, PathBlock), PathDamage, ProjectDelay);

      return Attacking;
    }
    /// <summary>
    /// Puts an item that falls onto a square, for example one dropped while airborne or at the end
    /// of a flight. It first runs landing uses, then places the item, then checks whether the added
    /// weight triggers or reveals a trap.
    /// </summary>
    internal void LandAsset(Character DropCharacter, Square DropSquare, Asset Asset, bool Silent = false)
    {
      // Landing uses run only for a known dropper on a square with no trap; each use splits off
      // one unit, and skill-gated uses are skipped for unskilled droppers.
      if (DropCharacter != null && DropSquare.Trap == null)
      {
        foreach (var Use in Asset.Item.Uses.Where(U => U.Motion.Landing))
        {
          var Skill = Asset.Item.UtilitySkill;
          if (Skill != null && !DropCharacter.IsSkilled(Skill))
            continue;

          var NewAsset = Asset.Split(1);

          ApplyEffects(new Interaction(DropCharacter.Square, DropCharacter, NewAsset, null, DropSquare, DropSquare.Character, null), Use.Apply.Effects);

          // Once the uses have used up every unit, nothing is left to place.
          if (Asset.Quantity <= 0)
            return;
        }
      }

      // The weight and trap are read before placing, because placement can merge or destroy the
      // item.
      var DropWeight = Asset.TotalWeight();

      var DropTrap = DropSquare.Trap;

      PlaceAsset(DropCharacter, DropSquare, Asset, Silent);

      // was the trap just activated due to asset placement weight?
      if (DropTrap != null && DropSquare.HasAsset(Asset))
      {
        if (DropTrap.PressSequence != null)
        {
          var DropSquareWeight = DropSquare.TotalAssetWeight();

          // The press fires only when this drop crosses the threshold. Example with a threshold of
          // 10: a square holding 6 that receives 5 goes from 6 to 11 and fires, while one already
          // holding 11 does not fire again. A boulder on the square prevents it.
          if (DropSquareWeight - DropWeight < Rules.ActivateTrapWeight && DropSquareWeight >= Rules.ActivateTrapWeight && DropSquare.Boulder == null)
          {
            if (DropSquare.Character == null || GetPropertySet(DropSquare.Character).ContainsAny(DropTrap.Device.EscapeProperties))
              ExecuteSequence(DropCharacter, DropTrap.PressSequence);
          }
        }

        // A revealed trap always acts on the item; a hidden one is revealed and acts only when the
        // dropped item alone meets the threshold.
        if (DropTrap.Revealed)
        {
          TrapSquare(DropCharacter, DropSquare, Asset, false);
        }
        else if (DropWeight >= Rules.ActivateTrapWeight)
        {
          DropTrap.SetRevealed(true);

          Story.Revealing(Delay.HalfSecond, DropSquare, DropTrap.Device.Glyph, Colour.Red);

          if (DropCharacter != null)
          {
            // Revealing a manually untrappable device trains the dropper's untrap skill, and the
            // dropper's actors are interrupted so they notice the trap.
            if (DropTrap.Device.ManualUntrap)
              ImproveCompetency(DropCharacter, DropTrap.Device.UntrapSkill, false);

            ActorInterrupt(DropCharacter);
          }

          TrapSquare(DropCharacter, DropSquare, Asset, false);
        }
      }
    }
    /// <summary>
    /// RemoveAll empties the stash before the loop, so each item is dropped at the character's
    /// square while the stash is no longer holding it.
    /// </summary>
    internal void DropStash(Character Character, Stash Stash, Delay Delay)
    {
      foreach (var Asset in Stash.RemoveAll())
        this.DropAsset(Character, Asset, Delay);
    }
    /// <summary>
    /// Animates and sounds the drop and records it in the journal. Airborne characters go through
    /// LandAsset, which adds landing uses and trap checks; grounded characters skip those.
    /// </summary>
    internal void DropAsset(Character Character, Asset Asset, Delay Delay)
    {
      var DropSquare = Character.Square;

      Story.Invoking(Delay, DropSquare, Asset, null);
      Story.Emitting(DropSquare, Asset.DropSonic, 10, false);

      Journal.DropAsset(Character, Asset);

      if (IsAirborne(GetPropertySet(Character)))
        LandAsset(Character, DropSquare, Asset);
      else
        PlaceAsset(Character, DropSquare, Asset);
    }
    /// <summary>
    /// An engulfed dropper puts the item into the engulfing character's stomach, and no square or
    /// environment effects apply; otherwise the item goes on the square and environment effects
    /// follow.
    /// </summary>
    internal void PlaceAsset(Character DropCharacter, Square DropSquare, Asset Asset, bool Silent = false)
    {
      if (DropCharacter != null && DropCharacter.IsEngulfed())
      {
        var Stuck = DropCharacter.GetStuck();

        Stuck.HoldingCharacter.Stomach.PlaceAsset(Asset);
      }
      else
      {
        DropSquare.PlaceAsset(Asset);

        EnvironmentAsset(DropSquare, DropCharacter, Asset, Silent);

        // NOTE: this is important as assets placed into a square might be destroyed there (like dropping fire).
        if (Asset.Quantity <= 0 && DropSquare.HasAsset(Asset))
          DropSquare.RemoveAsset(Asset);
      }
    }
    /// <summary>
    /// Applies what a square does to an item dropped on it: the fixture's sound (unless Silent) and
    /// drop effects, then a sunken floor's drop effects. DropCharacter may be null, which leaves
    /// the interaction without a source square.
    /// </summary>
    internal void EnvironmentAsset(Square DropSquare, Character DropCharacter, Asset DropAsset, bool Silent = false)
    {
      var DropFixture = DropSquare.Fixture;
      if (DropFixture != null)
      {
        var FixtureFeature = DropFixture.Feature;

        if (FixtureFeature.Sonic != null && !Silent)
          Story.Emitting(DropSquare, FixtureFeature.Sonic, 5, false);

        if (FixtureFeature.DropApply.Effects.Count > 0)
          ApplyEffects(new Interaction(DropCharacter?.Square, DropCharacter, null, DropFixture, DropSquare, DropSquare.Character, DropAsset), FixtureFeature.DropApply.Effects);
      }

      if (DropSquare.IsSunken())
      {
        var FloorGround = DropSquare.Floor.Ground;

        if (FloorGround.Sunken.DropApply.Effects.Count > 0)
          ApplyEffects(new Interaction(DropCharacter?.Square, DropCharacter, null, null, DropSquare, DropSquare.Character, DropAsset), FloorGround.Sunken.DropApply.Effects);
      }
    }
    /// <summary>
    /// Moves some or all of a square's item into the character's pack. TakeQuantity 0, or any value
    /// of at least the stack size, takes the whole stack; a smaller value splits off that many.
    /// </summary>
    internal void TakeAsset(Character Character, Asset TakeAsset, int TakeQuantity)
    {
      var ReachDelay = GetActionDelay(Character);
      var ReachSquare = Character.Square;

      // cannot take assets when at maximum encumbrance.
      var Weight = TakeAsset.TotalWeight(TakeQuantity);
      // At the last encumbrance level the take is refused with a caption and an interrupt, before
      // anything is moved.
      if (GetEncumbrance(Character) == Manifest.Encumbrances.Last)
      {
        ActorInterrupt(Character);

        Story.Caption(Character.Square, Colour.White, Translation.GetName(Manifest.Encumbrances.Last).ToUpper(), false);

        return;
      }

      // The character's own class backpack is not kept as an item: it is taken off the square and
      // only its contents are gained.
      if (Character.Class != null && Character.Class.Backpack == TakeAsset.Item && TakeAsset.Character == Character)
      {
        // character has taken the backpack, bypass the trap/square take logic and just give them the contents directly.
        Character.ReachAsset(TakeAsset);

        foreach (var Asset in TakeAsset.Container.Stash.RemoveAll())
          GainCarriedAsset(Character, Asset);
      }
      else
      {
        Asset Asset;
        // remove the desired asset from the square inventory.
        if (TakeQuantity == 0 || TakeQuantity >= TakeAsset.Quantity)
        {
          Character.ReachAsset(TakeAsset); // this will remove it from the square as a side-effect

          Asset = TakeAsset;
        }
        else
        {
          Asset = TakeAsset.Split(TakeQuantity);
        }

        // potentially convert the asset based on materialisation flags.
        TouchAsset(Character, Asset);

        GainCarriedAsset(Character, Asset);

        Journal.TakeAsset(Character, Asset);
      }

      // The animation and sound use the original asset, even when only a split part was taken.
      Story.Invoking(ReachDelay, ReachSquare, TakeAsset, null);
      Story.Emitting(ReachSquare, TakeAsset.DropSonic, 10, false);

      if (!IsQuieted(Character))
        AlertArea(ReachSquare, Range.Sq1);

      // check the Square for any traps.
      var Trap = ReachSquare.Trap;
      // A release sequence fires only when removing the weight crosses the threshold downward and
      // the character has one of the device's escape properties. Example with a threshold of 10:
      // 12 on the square and 4 taken leaves 8, and 8 + 4 ≥ 10 > 8, so it fires.
      if (Trap != null && Trap.ReleaseSequence != null)
      {
        var ReachSquareWeight = ReachSquare.TotalAssetWeight();

        if (ReachSquareWeight + Weight >= Rules.ActivateTrapWeight && ReachSquareWeight < Rules.ActivateTrapWeight && GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
          ExecuteSequence(Character, Trap.ReleaseSequence);
      }
    }
    /// <summary>
    /// Turns an item into an item of the same type made of another material, or into coins when no
    /// such item exists. The same material or an indestructible grade only fizzles.
    /// </summary>
    internal void TransmuteAsset(Character Character, Asset Asset, Material ConversionMaterial)
    {
      if (ConversionMaterial != Asset.GetMaterial() && !Asset.Item.Grade.Indestructible)
      {
        // The regret is applied before the search, so it also happens when no coin exists and the
        // conversion fizzles.
        RegretAsset(Character, Asset);

        // we don't specifically filter here for the 'weapon' or 'armour' properties on the item.
        // in theory, the only items than can be converted from are those already weapons/armour.
        var FindItem = this.Manifest.Items.List.Where(I => I.Material == ConversionMaterial && I.Type == Asset.Item.Type && !I.Grade.Indestructible && (!this.Adventure.Abolition || !I.IsAbolitionCandidate())).GetRandomOrNull();
        if (FindItem == null) // if there is not equivalent item in the conversion material, we convert the item to a coin instead.
        {
          var CoinItem = Generator.CoinItems.Where(I => I.Material == ConversionMaterial).GetRandomOrNull();
          if (CoinItem == null)
          {
            FizzleCharacter(Character);
            return;
          }

          Journal.ConvertAsset(Character, Asset, CoinItem);

          // drop the container stash when transforming into currency.
          if (Asset.Container != null)
          {
            foreach (var ConvertAsset in Asset.Container.Stash.RemoveAll())
              PlaceAsset(Character, Character.Square, ConvertAsset);
          }

          // The weight is read before conversion because the coin count is based on the old item's
          // weight.
          var OldWeight = Asset.GetWeightUnits(0);

          ConvertAsset(Character.Square, Character, Asset, CoinItem);

          Asset.SetCharacter(null);
          Asset.SetAlias(null);
          Asset.SetInscription(null);
          // Example: an old weight of 15 gives sqrt(16) = 4 coins, plus a d4 roll less one; a
          // weight of 0 gives at least 1 before the roll.
          Asset.SetQuantity((int)Math.Max(1, Math.Sqrt(OldWeight + 1)) + (RandomSupport.Roll(DiceExtension.d4(1) - 1)));
        }
        else
        {
          Journal.ConvertAsset(Character, Asset, FindItem);

          ConvertAsset(Character.Square, Character, Asset, FindItem);
        }
      }
      else
      {
        FizzleCharacter(Character);
      }
    }
    internal void FizzleCharacter(Character Character)
    {
      FizzleSquare(Character.Square);
    }
    internal void FizzleSquare(Square Square)
    {
      Story.Caption(Square, Colour.White, Literal.FIZZLE, false);
      Story.Emitting(Square, Manifest.Sonics.Fizzle, 5, false);
    }
    /// <summary>
    /// Applies a punished character's conversions to an item they touch: first material, then
    /// sanctity, and both can happen. The matching check avoids the fizzle TransmuteAsset would
    /// show for an item that already matches.
    /// </summary>
    internal void TouchAsset(Character Character, Asset Asset)
    {
      if (Character.IsConversionMaterial())
      {
        var ConversionMaterial = Character.Punishment.ConversionMaterial;

        if (ConversionMaterial != Asset.GetMaterial() && !Asset.Item.Grade.Indestructible)
          TransmuteAsset(Character, Asset, ConversionMaterial);
      }

      if (Character.IsConversionSanctity() && Character.Punishment.ConversionSanctity != Asset.GetSanctity())
        ApplySanctity(Character, Delay.HalfSecond, Character.Square, Asset, Character.Punishment.ConversionSanctity);
    }
    /// <summary>
    /// Runs an equip or unequip action and compares the defender's talents and per-element
    /// resistances before and after, so only real changes are reported. The resistance array is
    /// indexed by Element.Index and has one slot per manifest element.
    /// </summary>
    internal void EquipAsset(Character Attacker, Character Defender, System.Action Action)
    {
      int[] GetResistancePercentArray()
      {
        var Result = new int[Manifest.Elements.List.Count];

        foreach (var Element in Manifest.Elements.List)
          Result[Element.Index] = Defender.GetResistancePercent(Element);

        return Result;
      }

      var BeforeTalentSet = GetTalentSet(Defender);
      var BeforeResistanceArray = GetResistancePercentArray();

      Action();

      var AfterTalentSet = GetTalentSet(Defender);
      var AfterResistanceArray = GetResistancePercentArray();

      ChangeTalents(Attacker, Defender, BeforeTalentSet, AfterTalentSet);
      ChangeResistances(Attacker, Defender, BeforeResistanceArray, AfterResistanceArray);
      CheckAbilities(Attacker, Defender);
    }
    /// <summary>
    /// Returns a recovery period rather than an amount: 0 means no recovery, 1 is the fastest, and
    /// larger values make RecoveryRest less likely to add a point. Example: a level cap of 30,
    /// level 10 and a constitution modifier of 2 give 18, which is halved to 9 for a non-inediate;
    /// each doubling property halves it again, down to at least 1.
    /// </summary>
    internal int LifeRecoveryRate(Character Character, PropertySet PropertySet)
   {
      // A character that is passing through a solid obstacle while having the passthrough property
      // does not recover.
      if (PropertyLookup.Passthrough.Found(PropertySet) && Character.IsPassthrough())
        return 0;

      // inediates with a compromised metabolism only recover when a recovery property takes effect.
      var IsInediate = Character.IsInediate();
      var InediateImpact = IsInediate && PropertyLookup.CompromisedMetabolism.Found(PropertySet);

      // A successful recovering property returns the fastest rate, except for compromised
      // inediates, who then fall through to the normal formula; without that success, compromised
      // inediates get 0.
      if (PropertyLookup.LifeRecovering.Found(PropertySet, P => RandomSupport.Hit(P.LifeRecoveryChance)))
      {
        if (!InediateImpact)
          return 1;
      }
      else if (InediateImpact)
      {
        return 0;
      }

      var Appetite = Character.Nutrition.Appetite;
      // A nonzero appetite override replaces the formula entirely.
      if ((Appetite?.RecoveryRateOverride ?? 0) != 0)
        return Appetite.RecoveryRateOverride;

      var Result = Manifest.Levelling.LevelCap - Character.Level - Character.GetActiveForm(false)[Manifest.Attributes.constitution].GetModifier().GetRank();

      // Integer division, so odd values round down: 9 becomes 4.
      if (!IsInediate)
        Result /= 2;

      foreach (var Property in PropertyLookup.LifeRecoveryDoubling.Scan(PropertySet))
        Result /= 2;

      if (Result < 1)
        Result = 1;

      return Result;
   }
    /// <summary>
    /// Same scheme as LifeRecoveryRate, driven by mana properties and the wisdom modifier instead
    /// of constitution.
    /// </summary>
    internal int ManaRecoveryRate(Character Character, PropertySet PropertySet)
   {
      if (PropertyLookup.Passthrough.Found(PropertySet) && Character.IsPassthrough())
        return 0;

      // inediates with a compromised metabolism only recover when a recovery property takes effect.
      var InediateImpact = Character.IsInediate() && PropertyLookup.CompromisedMetabolism.Found(PropertySet);

      if (PropertyLookup.ManaRecovering.Found(PropertySet, P => RandomSupport.Hit(P.ManaRecoveryChance)))
      {
        if (!InediateImpact)
          return 1;
      }
      else if (InediateImpact)
      {
        return 0;
      }

      var Appetite = Character.Nutrition.Appetite;
      if ((Appetite?.RecoveryRateOverride ?? 0) != 0)
        return Appetite.RecoveryRateOverride;

      var Result = Manifest.Levelling.LevelCap - Character.Level - Character.GetActiveForm(false)[Manifest.Attributes.wisdom].GetModifier().GetRank();

      if (!Character.IsInediate())
        Result /= 2;

      foreach (var Property in PropertyLookup.ManaRecoveryDoubling.Scan(PropertySet))
        Result /= 2;

      if (Result < 1)
        Result = 1;

      return Result;
   }
    /// <summary>
    /// Starts at 10 and doubles once for each decreased-metabolism property found: two such
    /// properties give 40.
    /// </summary>
    internal int NutritionConsumptionRate(Character Character)
    {
      var Result = 10;
      var PropertySet = GetPropertySet(Character);

      foreach (var Property in PropertyLookup.DecreasedMetabolism.Scan(PropertySet))
        Result *= 2;

      return Result;
    }

    /// <summary>
    /// Searches outward from the origin, up to MaximumRange, for a square accepted by SelectFunc.
    /// </summary>
    internal Square ConcentricFindSquare(Square OriginSquare, int MaximumRange, Func<Square, bool> SelectFunc = null)
    {
      return Generator.ExpandingFindSquare(OriginSquare, MaximumRange, SelectFunc);
    }
    /// <summary>
    /// Gives a resting character at most one life point and one mana point per call, each with a
    /// chance of one in (rate / 5 + 1). Example: a rate of 9 gives one in 2, rates from 1 to 4
    /// succeed on every call, and 0 never does. The property set is fetched at most once.
    /// </summary>
    internal void RecoveryRest(Character Character)
    {
      PropertySet PropertySet = null;

      // recover some life, based on the characteristic-based rate of recovery.
      var Life = Character.GetLife();
      if (!Life.IsFull())
      {
        PropertySet = GetPropertySet(Character);

        var LifeRate = LifeRecoveryRate(Character, PropertySet);

        if (LifeRate > 0 && RandomSupport.Hit(Chance.OneIn(LifeRate / 5 + 1)))
        {
          Life.Increment(1);

          // Filling life or mana may end the rest, so a rest stops as soon as either one becomes
          // full.
          if (Life.IsFull())
            EndRecoveryRest(Character);
        }
      }

      // recover some mana, based on the characteristic-based rate of recovery.
      var Mana = Character.GetMana();
      if (!Mana.IsFull())
      {
        if (PropertySet == null)
          PropertySet = GetPropertySet(Character);

        var ManaRate = ManaRecoveryRate(Character, PropertySet);

        if (ManaRate > 0 && RandomSupport.Hit(Chance.OneIn(ManaRate / 5 + 1)))
        {
          Mana.Increment(1);

          if (Mana.IsFull())
            EndRecoveryRest(Character);
        }
      }
    }
    /// <summary>
    /// Stops the character's own rest if it is resting. Otherwise it interrupts the player's prime,
    /// or the party leader's actor when the character has no actor, but only once that actor is
    /// full and every adjacent allied actor is able to move and is full too.
    /// </summary>
    internal void EndRecoveryRest(Character Character)
    {
      var CharacterActor = GetActor(Character);

      // this character has finished resting, so completely interrupt that actor (and its party while it is resting).
      if (CharacterActor != null && CharacterActor.Target.Resting)
      {
        CharacterActor.Target.Interrupt();
      }
      else // if this member is done, has its party finished resting?
      {
        // the player's prime takes priority over the party leader.
        var PartyActor = CharacterActor?.Player.Prime ?? GetActor(Character.Party?.Leader);
        if (PartyActor != null && PartyActor.Target.Resting && PartyActor.Character.GetLife().IsFull() && PartyActor.Character.GetMana().IsFull())
        {
          if (PartyActor.Character.Square != null && PartyActor.Character.Square.GetAdjacentSquares(1).Where(S => S.Character != null && IsActorAllied(S.Character)).All(S => !IsMotionless(S.Character) && S.Character.GetLife().IsFull() && S.Character.GetMana().IsFull()))
            PartyActor.Target.Interrupt();
        }
      }
    }

    /// <summary>
    /// Picks a random encounter entity that is not extinct and, unless the character is already
    /// polymorphed, differs from its current entity; returns null when none qualify.
    /// </summary>
    internal Entity RandomPolymorphEntity(Character Character)
    {
      return this.Manifest.Entities.List.Except(this.Adventure.World.GetExtinctEntities()).Where(E => E.IsEncounter && (Character.IsPolymorphed() || Character.Entity != E)).GetRandomOrNull();
    }
    /// <summary>
    /// Builds a constructed copy that takes half of the original's challenge, life and mana, with
    /// the original losing what the copy took. Example: 9 life gives the copy 4 and leaves 5; zero
    /// mana stays zero.
    /// </summary>
    internal Character ReplicateCharacter(Character OriginalCharacter)
    {
      var NewCharacter = new Character(null);
      NewCharacter.SetEntity(OriginalCharacter.Entity);
      NewCharacter.SetLevel(OriginalCharacter.Level);
      NewCharacter.SetExperience(OriginalCharacter.Experience);
      NewCharacter.SetGlyph(OriginalCharacter.Glyph);
      NewCharacter.SetName(OriginalCharacter.Name);
      NewCharacter.SetClass(OriginalCharacter.Class);
      NewCharacter.SetGender(OriginalCharacter.Gender);
      NewCharacter.SetDeceased(OriginalCharacter.Deceased);
      NewCharacter.SetNeutral(OriginalCharacter.Neutral);
      NewCharacter.SetRevenant(OriginalCharacter.Revenant);
      NewCharacter.SetPulsation(OriginalCharacter.Pulsation);
      NewCharacter.SetConstructed(true);
      NewCharacter.CurrentForm.Assign(OriginalCharacter.CurrentForm);
      NewCharacter.MaximumForm.Assign(OriginalCharacter.MaximumForm);
      NewCharacter.Nutrition.Assign(OriginalCharacter.Nutrition);
      NewCharacter.Karma.Assign(OriginalCharacter.Karma);
      NewCharacter.Knowledge.Assign(OriginalCharacter.Knowledge);
      NewCharacter.AcquiredTalentSet.Assign(OriginalCharacter.AcquiredTalentSet);

      foreach (var Resistance in OriginalCharacter.AcquiredResistances)
        NewCharacter.SetResistance(Resistance.Element, Resistance.Percent);

      foreach (var Competency in OriginalCharacter.Competencies)
        NewCharacter.ForceCompetency(Competency.Skill, null).Set(Competency.Qualification, Competency.Rating);

      // A challenge of 1 halves to 0, so no copy is made and the new character is discarded.
      var NewChallenge = OriginalCharacter.GetChallenge() / 2;
      if (NewChallenge <= 0)
        return null;

      NewCharacter.SetChallenge(NewChallenge);

      // For a polymorphed original, the base life and mana are copied whole, only the polymorph's
      // pools are split, and the original's challenge is not reduced.
      if (OriginalCharacter.IsPolymorphed())
      {
        NewCharacter.Life.Assign(OriginalCharacter.Life);
        NewCharacter.Mana.Assign(OriginalCharacter.Mana);

        NewCharacter.SetPolymorph(new Polymorph());
        NewCharacter.Polymorph.Assign(OriginalCharacter.Polymorph);
        NewCharacter.Polymorph.Life.Set(Math.Max(1, OriginalCharacter.Polymorph.Life.Points / 2), OriginalCharacter.Polymorph.Life.Total);
        NewCharacter.Polymorph.Mana.Set(Math.Max(0, OriginalCharacter.Polymorph.Mana.Points / 2), OriginalCharacter.Polymorph.Mana.Total);

        OriginalCharacter.Polymorph.Life.Decrement(NewCharacter.Polymorph.Life.Points);
        OriginalCharacter.Polymorph.Mana.Decrement(NewCharacter.Polymorph.Mana.Points);
      }
      else
      {
        NewCharacter.Life.Set(Math.Max(1, OriginalCharacter.Life.Points / 2), OriginalCharacter.Life.Total);
        NewCharacter.Mana.Set(Math.Max(0, OriginalCharacter.Mana.Points / 2), OriginalCharacter.Mana.Total);
        OriginalCharacter.SetChallenge(OriginalCharacter.Challenge - NewCharacter.Challenge);

        OriginalCharacter.Life.Decrement(NewCharacter.Life.Points);
        OriginalCharacter.Mana.Decrement(NewCharacter.Mana.Points);
      }

      return NewCharacter;
    }
    /// <summary>
    /// Places a copy on CreateSquare only when it can enter, moving it in from the original's
    /// square with the usual move delay.
    /// </summary>
    internal void ReplicateCharacter(Square CreateSquare, Character OriginalCharacter, Square OriginSquare)
    {
      var CloneCharacter = ReplicateCharacter(OriginalCharacter);
      if (CloneCharacter != null && CanEnter(CreateSquare, CloneCharacter))
      {
        var MoveDelay = GetMoveDelay(CloneCharacter);

        SetBusy(CloneCharacter, MoveDelay);

        MovingCharacter(CloneCharacter, CreateSquare, OriginSquare.AsDirection(CreateSquare), MoveDelay);

        this.Journal.CloneCharacter(OriginalCharacter);
      }
    }
    /// <summary>
    /// Rolls the clone count once, then tries to place each clone on a random unoccupied square
    /// next to CloneSquare. Constructed characters, which include all copies, and characters with 1
    /// life point or less are not cloned, and each clone halves the source again.
    /// </summary>
    internal void CloneCharacter(Character CloneCharacter, Square CloneSquare, Dice CloneDice)
    {
      var CloneCount = RandomSupport.Roll(CloneDice);
      if (CloneCharacter != null && !CloneCharacter.Constructed && CloneCharacter.GetLife().Points > 1)
      {
        for (; CloneCount > 0; CloneCount--)
        {
          var Distance = 1;
          Square SpawnSquare = null;

          // find a random square to spawn the clones into.
          while (SpawnSquare == null && Distance <= 1) // increment how close they can be to create on.
            SpawnSquare = CloneSquare.GetAdjacentSquares(Distance++).Where(S => !S.IsOccupied()).GetRandomOrNull();

          if (SpawnSquare != null)
            ReplicateCharacter(SpawnSquare, CloneCharacter, CloneCharacter.Square);
        }
      }
    }
    /// <summary>
    /// A travelling actor keeps going; any other actor is interrupted.
    /// </summary>
    internal void ActorHesitate(Character Character)
    {
      if (IsActor(Character) && !Character.Actor.Target.Travelling)
        ActorInterrupt(Character);
    }
    /// <summary>
    /// Interrupts every actor allied to the character that can observe it, and turns real-time mode
    /// off when the character is itself an actor below a quarter of its life.
    /// </summary>
    internal void ActorInterrupt(Character Character)
    {
      if (Character == null)
        return;

      foreach (var Actor in Adventure.GetActors())
      {
        if (Actor.Character.IsAllied(Character) && IsObservableCharacter(Actor.Character, Character))
        {
          Actor.Target.Interrupt();

          if (Actor.Character == Character && IsRealtime && Actor.Character.GetLife().IsBelow25Percent())
            IsRealtime = false;
        }
      }
    }
    /// <summary>
    /// Charms the head of a worm rather than its tail. A character cannot charm itself. The target
    /// is always neutralised and marked; actors stop there. Party members have their loyalty
    /// renewed, unless they are forever loyal. Other targets join the source's party unless already
    /// allied, not allowed, or resident, and the source gains half the karma reward, rounded down:
    /// 5 gives 2.
    /// </summary>
    internal void CharmCharacter(Character SourceCharacter, Character TargetCharacter, Clock Loyalty, Delay Duration)
    {
      var FinalCharacter = TargetCharacter;

      if (FinalCharacter.IsWormTail()) // finalise worm tails to the head.
        FinalCharacter = FinalCharacter.Worm.Head;

      if (SourceCharacter == FinalCharacter)
        return;

      NeutraliseCharacter(FinalCharacter, SourceCharacter);

      Story.Signing(Delay.HalfSecond, FinalCharacter.Square, Manifest.Glyphs.Icons.Party.Glyph, Colour.HotPink, true);

      if (IsActor(FinalCharacter))
        return;

      if (SourceCharacter.Party != null && SourceCharacter.Party == FinalCharacter.Party)
      {
        var JoinMember = SourceCharacter.Party.GetAlly(FinalCharacter);
        if (JoinMember != null && !JoinMember.IsForeverLoyal())
          JoinMember.SetLoyalty(Loyalty, Duration);
      }
      else
      {
        if (SourceCharacter.IsAllied(FinalCharacter))
          return;

        if (!AllowAlly(SourceCharacter))
          return;

        if (FinalCharacter.IsResident())
          return;

        JoinParty(SourceCharacter, FinalCharacter, Loyalty, Duration);

        var Karma = KarmaReward(SourceCharacter, FinalCharacter) / 2;
        if (Karma > 0)
          KarmaCharacter(SourceCharacter, Karma);
      }
    }
  }
}
