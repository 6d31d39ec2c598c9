/*
 * Answers whether a character can perform actions such as operating doors, jumping, blinking,
 * sliding, mounting, seeing or casting, and computes derived figures such as defence class, attack
 * class text, action delays and remaining turns. Most checks rest on GetPropertySet, which gathers
 * intrinsic talents, acquired talents, equipped item talents, transients and a steed's state, then
 * strips airborne properties when the character is held or motionless. The door, jump and blink
 * checks return false with an out Reason, where null means fail silently and a non-null value is a
 * message. Helpers also cycle a player's actors, choose keys, list coins and delegate prices and
 * carried assets.
 */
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
        /// Checks run in a fixed order and the first failure wins. A null Operation only asks
        /// whether the door is reachable and usable at all, so every operation-specific check below
        /// is skipped and an adjacent, unblocked door passes.
        /// </summary>
        internal bool CanOperateDoor(Square Square, Character ThisCharacter, DoorOperation? Operation, Asset Asset, out string Reason)
        {
            // A wall on the square rules out any door interaction, and no message is given.
            if (Square.Wall != null)
            {
                Reason = null;
                return false;
            }

            // Broken and secret doors are treated as no door, again with a null Reason.
            if (Square.Door == null || Square.Door.IsBroken || Square.Door.Secret)
            {
                Reason = null;
                return false;
            }

            // A rider may use the steed's ability instead. The steed must not itself be ridden,
            // which stops the recursion after one level, and it must share the rider's square and
            // be mobile. If the steed fails, its Reason is overwritten by whichever check below
            // ends this call.
            if (ThisCharacter.Steed != null && ThisCharacter.Steed.Steed == null && ThisCharacter.Square == ThisCharacter.Steed.Square && IsMobile(ThisCharacter.Steed) && CanOperateDoor(Square, ThisCharacter.Steed, Operation, Asset, out Reason))
                return true;

            // Offset from the character to the door square; range 1 allows the eight neighbours
            // and the character's own square.
            var Offset = ThisCharacter.Square.AsOffset(Square);

            if (!Offset.WithinRange(1))
            {
                Reason = null;
                return false;
            }

            // Diagonals are refused: an offset of (1,1) fails here while (1,0) or (0,-1) passes.
            if (Offset.X != 0 && Offset.Y != 0)
            {
                Reason = null;
                return false;
            }

            if (ThisCharacter.IsEngulfed())
            {
                Reason = Literal.STUCK;
                return false;
            }

            var Figure = ThisCharacter.GetFigure();

            // Animated characters skip the anatomy checks; everyone else needs limbs for any door
            // action.
            if (!Figure.Has(Manifest.Anatomies.limbs) && !ThisCharacter.IsAnimated())
            {
                Reason = Translation.GetAbsenceText(Manifest.Anatomies.limbs);
                return false;
            }

            // Hands are required for every operation except kicking, which only needs the limbs
            // checked above.
            if (Operation != null && Operation != DoorOperation.Kick && !Figure.Has(Manifest.Anatomies.hands) && !ThisCharacter.IsAnimated())
            {
                Reason = Translation.GetAbsenceText(Manifest.Anatomies.hands);
                return false;
            }

            if (Operation != null)
            {
                // Only the lock-related operations need a mind; opening, closing and kicking do
                // not.
                if (Operation == DoorOperation.Lock || Operation == DoorOperation.Unlock || Operation == DoorOperation.PickLock)
                {
                    if (IsMindless(ThisCharacter))
                    {
                        Reason = Translation.GetAbsenceText(Manifest.Anatomies.mind);
                        return false;
                    }
                }
            }

            if (Operation == DoorOperation.Kick)
            {
                // Characters smaller than Small may kick only with strength 18 or more, so
                // strength 17 fails with TOO_SMALL. Any character with strength 3 or less fails
                // the next check whatever its size.
                if (ThisCharacter.GetSize() < Size.Small && ThisCharacter.GetActiveForm(false)[Manifest.Attributes.strength].Score < 18)
                {
                    Reason = Literal.TOO_SMALL;
                    return false;
                }

                if (ThisCharacter.GetActiveForm(false)[Manifest.Attributes.strength].Score <= 3)
                {
                    Reason = Literal.TOO_WEAK;
                    return false;
                }

                if (Square.Door.Reinforced)
                {
                    Reason = Literal.REINFORCED;
                    return false;
                }
            }

            // A locked door tied to a specific key refuses every operation, kicking included,
            // unless the supplied asset is that key. The Reason is the key's name in upper case.
            if (Operation != null && Square.Door.IsLocked && Square.Door.Key != null)
            {
                if (Asset == null || Asset.Item != Square.Door.Key)
                {
                    Reason = Translation.GetName(Square.Door.Key).ToUpper();
                    return false;
                }
            }

            // A locked door with no specific key can be unlocked only with a skeleton key or
            // lockpick. Lock and PickLock are not tested here.
            if (Operation == DoorOperation.Unlock && Square.Door.IsLocked && Square.Door.Key == null)
            {
                if (Asset == null || (Asset.Item.Type != ItemType.SkeletonKey && Asset.Item.Type != ItemType.Lockpick))
                {
                    Reason = Literal.LOCKED;
                    return false;
                }
            }

            // Opening never works on a locked door; it has to be unlocked first.
            if (Operation == DoorOperation.Open && Square.Door.IsLocked)
            {
                Reason = Literal.LOCKED;
                return false;
            }

            // Every operation except Close needs a closed door, and Close needs an open one; a
            // mismatch fails silently.
            if (Operation != null && Operation != DoorOperation.Close && !Square.Door.IsClosed && !Square.Door.Secret)
            {
                Reason = null;
                return false;
            }
            else if (Operation == DoorOperation.Close && Square.Door.IsClosed && !Square.Door.Secret)
            {
                Reason = null;
                return false;
            }

            if (Operation == DoorOperation.Close)
            {
                // A door cannot close on anything: an occupant, a boulder, a wall or any asset on
                // the square blocks it.
                if (Square.Character != null || Square.Boulder != null || Square.Wall != null || Square.HasAssets())
                {
                    Reason = Literal.OBSTRUCTED;
                    return false;
                }
            }

            Reason = null;
            return true;
        }
        /// <summary>
        /// Takes a precomputed PropertySet so callers that already hold one avoid rebuilding it.
        /// WriteJournal only affects the attribute check, where it also logs the lack of ability.
        /// </summary>
        internal bool CanJump(Character Character, PropertySet PropertySet, out string Reason, bool WriteJournal = false)
        {
            // The jumping property must be present and the character must not be motionless.
            if (!PropertySet.Contains(Manifest.Jumping.Property) || PropertyLookup.Motionless.Found(PropertySet))
            {
                Reason = Literal.CANT_JUMP;
                return false;
            }

            if (IsLimbless(Character))
            {
                Reason = Translation.GetAbsenceText(Manifest.Anatomies.limbs);
                return false;
            }

            // FindLifting yields a property only for a lifting character that is not also flying,
            // so a levitating non-flyer cannot jump and the Reason names the lifting property.
            Property BlockingProperty = FindLifting(PropertySet);
            if (BlockingProperty != null)
            {
                Reason = Translation.GetName(BlockingProperty).ToUpper();
                return false;
            }

            // Being stuck blocks jumping, except when the character is trapped underground.
            if (Character.IsStuck() && !Character.IsTrappedUnderground())
            {
                Reason = Literal.STUCK;
                return false;
            }

            // A missing Appetite counts as not hungry. An inediate character ignores appetite
            // entirely.
            if ((Character.Nutrition.Appetite?.UnableAtWill ?? false) && !Character.IsInediate())
            {
                Reason = Literal.TOO_HUNGRY;
                return false;
            }

            var Requirement = Manifest.Jumping.Requirement;
            // The score must exceed the minimum; a score equal to MinimumScore fails.
            if (Character.GetActiveForm(false)[Requirement.Attribute].Score <= Requirement.MinimumScore)
            {
                if (WriteJournal)
                    Journal.LackAbility(Character, Requirement.Attribute, Literal.JUMP.ToLower());

                Reason = Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Requirement.Attribute).ToUpper());
                return false;
            }

            var Encumbrance = GetEncumbrance(Character);
            // Any encumbrance above index 0 prevents jumping, and the Reason names the encumbrance
            // level.
            if (Encumbrance.Index > 0)
            {
                Reason = Translation.GetName(Encumbrance).ToUpper();
                return false;
            }

            Reason = null;
            return true;
        }
        internal bool CanJump(Character Character, out string Reason, bool WriteJournal = false)
        {
            return CanJump(Character, GetPropertySet(Character), out Reason, WriteJournal);
        }
        internal bool CanBlink(Character Character, out string Reason, bool WriteJournal = false)
        {
            return CanBlink(Character, GetPropertySet(Character), out Reason, WriteJournal);
        }
        /// <summary>
        /// Same pattern as CanJump but fewer checks: no limb, lifting, stuck or encumbrance checks
        /// apply to blinking.
        /// </summary>
        internal bool CanBlink(Character Character, PropertySet PropertySet, out string Reason, bool WriteJournal = false)
        {
            if (!PropertySet.Contains(Manifest.Blinking.Property) || PropertyLookup.Motionless.Found(PropertySet))
            {
                Reason = Literal.CANT_BLINK;
                return false;
            }

            if ((Character.Nutrition.Appetite?.UnableAtWill ?? false) && !Character.IsInediate())
            {
                Reason = Literal.TOO_HUNGRY;
                return false;
            }

            var Requirement = Manifest.Blinking.Requirement;
            if (Character.GetActiveForm(false)[Requirement.Attribute].Score <= Requirement.MinimumScore)
            {
                if (WriteJournal)
                    Journal.LackAbility(Character, Requirement.Attribute, Literal.BLINK.ToLower());

                Reason = Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Requirement.Attribute).ToUpper());
                return false;
            }

            Reason = null;
            return true;
        }
        internal bool CanSlide(Character Character)
        {
            return Character.GetFigure().Has(Manifest.Sliding.Anatomy);
        }
        /// <summary>
        /// Sums several sources: the entity's base defence against the damage type, the special
        /// modifier, the promotion bonus, armour, dexterity, the encumbrance penalty,
        /// defence-modifying properties, impediment, and enchantments on DefenceBoost equipment. A
        /// null DamageType is passed straight to Defence.Against.
        /// </summary>
        internal int GetDefenceClass(Character Character, DamageType? DamageType)
        {
            var Result = Character.GetEntity().Defence.Against(DamageType);

            if (Character.Special != null && Character.Special.DefenceModifier != Modifier.Zero)
                Result += Character.Special.DefenceModifier.GetRank();

            Result += Character.GetPromotionBonus();

            // Only equipped armour with a positive quantity counts. An animated armour asset is
            // added through Union, which avoids counting it twice if it is also equipped.
            var ArmourArray = Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0 && A.Item.Armour != null).ToArray();

            if (Character.IsAnimatedAsset(A => A.Item.Armour != null))
                ArmourArray = ArmourArray.Union(Character.Animated.Asset).ToArray();

            var DexterityModifier = Character.GetActiveForm(false)[Manifest.Attributes.dexterity].GetModifier();

            // Without armour the full dexterity rank applies, uncapped.
            if (ArmourArray.Length == 0)
            {
                Result += DexterityModifier.GetRank();
            }
            else
            {
                // The dexterity cap starts unlimited. Armour worn without any qualification sets
                // it to 0 and costs 1 point. Qualified armour lowers it to the smallest positive
                // ArmourCapDexterityModifier among the pieces.
                var ArmourDexterityCap = int.MaxValue;
                var ArmourIndexTotal = 0;
                foreach (var Asset in ArmourArray)
                {
                    var Item = Asset.Item;
                    var Armour = Item.Armour;

                    // Each piece adds its own defence against the damage type plus its enchantment
                    // rank, with a missing enchantment counting as zero.
                    Result += Armour.Defence.Against(DamageType) + (Asset.Enchantment ?? Modifier.Zero).GetRank();

                    // Armour made by the character's own race gives +1.
                    if (Item.OriginRace != null && Character.Entity.Race == Item.OriginRace)
                        Result += 1;

                    var Qualification = Character.GetQualification(Armour.Skill);
                    if (Qualification == null)
                    {
                        Result -= 1;
                        ArmourDexterityCap = 0;
                    }
                    else
                    {
                        ArmourIndexTotal += Qualification.Index;

                        if (Armour.Skill.ArmourCapDexterityModifier > 0 && ArmourDexterityCap > Armour.Skill.ArmourCapDexterityModifier)
                            ArmourDexterityCap = Armour.Skill.ArmourCapDexterityModifier;
                    }
                }

                // Math.Min caps only a positive bonus. A dexterity rank of 3 with cap 1 adds 1,
                // but a rank of -2 with cap 0 still subtracts 2.
                Result += Math.Min(ArmourDexterityCap, DexterityModifier.GetRank());
                // Adds the average qualification index using integer division. Unqualified pieces
                // count in the divisor but add 0, so indices 2 and 1 give 3/2 = 1, and 2 plus one
                // unqualified piece gives 2/2 = 1.
                Result += ArmourIndexTotal / ArmourArray.Length;
            }

            var Encumbrance = GetEncumbrance(Character);
            // The penalty grows by two per level: index 1 costs 1, index 2 costs 3, index 3 costs
            // 5.
            if (Encumbrance.Index > 0)
                Result -= Encumbrance.Index * 2 - 1;

            var CharacterPropertySet = GetPropertySet(Character);

            foreach (var Property in PropertyLookup.DefenceModifying.Scan(CharacterPropertySet))
                Result += Property.DefenceModifier.GetRank();

            if (Character.IsImpeded())
                Result += Character.Punishment.Impediment.DefenceModifier.GetRank();

            foreach (var Asset in Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
            {
                if (Asset.Enchantment != null && Asset.Item.Equip != null && Asset.Item.Equip.DefenceBoost)
                    Result += Asset.Enchantment.Value.GetRank();
            }

            return Result;
        }
        internal string GetSpeedClass(Character Character)
        {
            return GetBaseSpeed(Character, false).GetClass();
        }
        /// <summary>
        /// Builds display text such as "5 | 3 ^ 4". The first value is the primary wield, the
        /// second the secondary wield when dual wielding, and the part after ^ is the quiver's
        /// thrown class.
        /// </summary>
        internal string GetAttackClass(Character Character)
        {
            bool ThrownEquipped = IsThrownEquipped(Character);
            bool RangedEquipped = IsRangedEquipped(Character);

            // Chooses the formula per asset: ranged if it is used with a launcher, thrown if it is
            // thrown, otherwise melee.
            int GetAttackClass(Asset Asset)
            {
                if (IsRangedEquipped(Character, Asset))
                    return GetRangedAttackClass(Character, Asset);
                else if (IsThrownEquipped(Character, Asset))
                    return GetThrownAttackClass(Character, Asset);
                else
                    return GetMeleeAttackClass(Character, Asset);
            }

            // An animated asset character shows only that asset's class.
            if (Character.IsAnimatedAsset())
                return GetAttackClass(Character.Animated.Asset).ToString();
            
            // Outside close combat, with a thrown weapon in the quiver and no ranged weapon, the
            // thrown class alone is shown.
            if (!IsCloseCombat(Character) && ThrownEquipped && !RangedEquipped)
                return GetThrownAttackClass(Character, Character.Inventory.GetEquippedAsset(Manifest.Slots.quiver)).ToString();

            var ProjectileAttackClass = ThrownEquipped && !RangedEquipped ? " ^ " + GetThrownAttackClass(Character, Character.Inventory.GetEquippedAsset(Manifest.Slots.quiver)).ToString() : "";

            if (IsDualWeapon(Character))
            {
                return GetAttackClass(GetPrimaryWield(Character)).ToString() + " | " + GetAttackClass(GetSecondaryWield(Character)).ToString() + ProjectileAttackClass;
            }
            else
            {
                return GetAttackClass(GetPrimaryWield(Character)).ToString() + ProjectileAttackClass;
            }
        }
        /// <summary>
        /// Melee adds the strength modifier, while the thrown and ranged variants below add
        /// dexterity to the same base.
        /// </summary>
        internal int GetMeleeAttackClass(Character Character, Asset Asset)
        {
            return GetBaseAttackClass(Character, Asset) + Character.GetActiveForm(false)[Manifest.Attributes.strength].GetModifier().GetRank();
        }

        internal int GetThrownAttackClass(Character Character, Asset Asset)
        {
            return GetBaseAttackClass(Character, Asset) + Character.GetActiveForm(false)[Manifest.Attributes.dexterity].GetModifier().GetRank();
        }

        internal int GetRangedAttackClass(Character Character, Asset Asset)
        {
            return GetBaseAttackClass(Character, Asset) + Character.GetActiveForm(false)[Manifest.Attributes.dexterity].GetModifier().GetRank();
        }

        internal Delay GetAttackDelay(Character Character)
        {
            return Delay.FromTurns(GetBaseSpeed(Character, true).GetTurns());
        }
        /// <summary>
        /// A mounted character moves at its steed's pace, including the steed's terrain effects.
        /// </summary>
        internal Delay GetMoveDelay(Character Character)
        {
            if (Character.Steed != null)
                return GetActionDelay(Character.Steed);
            else
                return GetActionDelay(Character);
        }
        /// <summary>
        /// Starts from the base speed and applies at most one terrain factor, sinking ground or
        /// ordinary ground speed, then turns the result into a whole-turn delay.
        /// </summary>
        internal Delay GetActionDelay(Character Character)
        {
            var Speed = GetBaseSpeed(Character, false);

            // The skill-based factor is used only when the character is sunken, the ground defines
            // a sunken skill, and the entity is at home on that substance.
            if (IsSunken(Character.Square, Character, GetPropertySet(Character)) && Character.Square.Floor.Ground.Sunken.Skill != null && Character.GetEntity().HasTerrain(Character.Square.Floor.Ground.Substance))
            {
                var Qualification = Character.GetQualification(Character.Square.Floor.Ground.Sunken.Skill);
                // An unqualified character moves at half rate. Otherwise the factor is 0.7 plus
                // 0.1 per qualification index, so index 1 gives about 0.8 and index 3 about 1.0.
                var Multiplier = Qualification == null ? 0.5f : 0.7f + (Qualification.Index * 0.1f);

                if (Multiplier != 1f)
                    Speed = Speed.FromRate(Math.Max(Rules.MinimumSpeedRate, Speed.GetRate() * Multiplier));
            }
            else
            {
                var PeripheryGround = Character.Square?.Floor?.Ground;
                // A ground multiplier of 0 means the ground has no speed effect. Airborne
                // characters are unaffected by ground speed.
                if (PeripheryGround != null && PeripheryGround.SpeedMultiplier != 0 && !IsAirborne(GetPropertySet(Character)))
                    Speed = Speed.FromRate(Math.Max(Rules.MinimumSpeedRate, Speed.GetRate() * PeripheryGround.SpeedMultiplier));
            }

            return Delay.FromTurns(Speed.GetTurns());
        }
        /// <summary>
        /// Counts the move actions that still fit before End, plus one. With 10 turns left and a
        /// 3-turn move delay the result is 10/3 + 1 = 4. It uses the move delay, so a rider is
        /// counted at its steed's pace.
        /// </summary>
        internal int RemainingTurns(Character Character, Clock End)
        {
            var TotalTurns = (End - Adventure.Clock).GetTurns();
            var ActionTurns = GetMoveDelay(Character).GetTurns();

            return TotalTurns / ActionTurns + 1;
        }
        internal string TransientRemainingTurns(Character Character, Transient Transient)
        {
            return RemainingTurns(Character, Transient.End).ToString();
        }
        /// <summary>
        /// True when any non-null skill of the item is one the character lacks; an item with no
        /// skills is never unskilled.
        /// </summary>
        internal bool IsUnskilled(Character Character, Asset Asset)
        {
            foreach (var Skill in Asset.Item.GetSkills())
            {
                if (Skill != null && !Character.IsSkilled(Skill))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// The buy and sell wrappers differ only in the flag passed to PlayerBasePrice.
        /// </summary>
        internal Gold PlayerBuyPrice(Character Character, Attribute Attribute, Skill Skill, Asset Asset, int PartialQuantity = 0)
        {
            return PlayerBasePrice(Character, Attribute, Skill, true, Asset, PartialQuantity);
        }
        internal Gold PlayerSellPrice(Character Character, Attribute Attribute, Skill Skill, Asset Asset, int PartialQuantity = 0)
        {
            return PlayerBasePrice(Character, Attribute, Skill, false, Asset, PartialQuantity);
        }
        /// <summary>
        /// Runs is the number of qualification steps below the last one, with no qualification
        /// counted as index -1. If the last index is 4, qualification 2 gives 2 runs and so 1.2,
        /// and no qualification gives 5 runs and so 1.5. DecreasingPercent mirrors this, giving 0.8
        /// and 0.5.
        /// </summary>
        internal float IncreasingPercent(Character Character, Skill Skill)
        {
            var Qualification = Character.GetQualification(Skill);
            var Runs = Manifest.Qualifications.Last.Index - (Qualification?.Index ?? -1);

            return 1.0f + (Runs * 0.1f);
        }
        internal float DecreasingPercent(Character Character, Skill Skill)
        {
            var Qualification = Character.GetQualification(Skill);
            var Runs = Manifest.Qualifications.Last.Index - (Qualification?.Index ?? -1);

            return 1.0f - (Runs * 0.1f);
        }
        /// <summary>
        /// Affinity needs a shared identity: the same entity, an entity in the same evolution line,
        /// or the same race. It is cancelled by mindlessness, by an ignore-affinity property, or by
        /// an ignore-affinity talent of the entity.
        /// </summary>
        internal bool HasAffinity(Character Character, PropertySet CharacterPropertySet, Entity AffinityEntity)
        {
            var Entity = Character.Entity;

            if (Entity == AffinityEntity || (Entity.Evolution != null && Entity.Evolution.Entities.Contains(AffinityEntity)) || (Entity.Race != null && AffinityEntity.Race == Entity.Race))
            {
                if (!IsMindless(Character) && !PropertyLookup.IgnoreAffinity.Found(CharacterPropertySet) && !Character.Entity.Startup.Talents.Any(T => T.IgnoreAffinity))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Seeing and hearing each need the organ in the current figure and no preventing property.
        /// </summary>
        internal bool CanSee(Character Character)
        {
            return (Character.GetFigure().Has(Manifest.Anatomies.eyes) && !PropertyLookup.VisionPrevented.Found(GetPropertySet(Character)));
        }
        internal bool CanHear(Character Character)
        {
            return (Character.GetFigure().Has(Manifest.Anatomies.ears) && !PropertyLookup.HearingPrevented.Found(GetPropertySet(Character)));
        }
        internal bool CanCast(Character Character)
        {
            return !IsMindless(Character) && !PropertyLookup.PreventCasting.Found(GetPropertySet(Character));
        }
        /// <summary>
        /// Rolls for a slip on slippery ground. It returns false without a roll when there is no
        /// ground, the ground is not slippery, or a bridge covers the square.
        /// </summary>
        internal bool CheckSlip(Character Character)
        {
            var Square = Character.Square;
            var Ground = Square?.Floor?.Ground;

            if (Ground == null)
                return false;

            var Slippery = Ground.Slippery;

            if (Slippery == null)
                return false;

            if (Square.Bridge != null)
                return false;

            var ThisFigure = Character.GetFigure();

            // Only exposed characters can slip. A character is exposed when its figure has the
            // anatomy the ground affects, cannot slide, is not native to the substance, lacks
            // complete resistance to its element, and is not airborne.
            var SlipExposed = ThisFigure.Has(Slippery.Anatomy) && !ThisFigure.Has(Manifest.Sliding.Anatomy) && !Character.GetEntity().HasTerrain(Ground.Substance) && !Character.HasCompleteResistance(Ground.Substance.Element) && !IsAirborne(GetPropertySet(Character));

            // The chance is 1 in half the current score of the relevant attribute; a score of 14
            // gives 1 in 7. A slip writes a journal entry, emits the ground's sound at the square
            // and makes the character exclaim.
            if (SlipExposed && RandomSupport.Hit(Chance.Of(1, Character.GetCurrentForm()[Slippery.Attribute].Score / 2)))
            {
                Journal.SlippedGround(Character, Ground);
                Story.Emitting(Character.Square, Slippery.Sonic, 5, false, false);
                ExclaimCharacter(Character, true);

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// A character can mount if its figure has the mounted anatomy, or if it is an animated
        /// mountable asset or fixture.
        /// </summary>
        internal bool CanMount(Character Character)
        {
            return Character.GetFigure().Has(Manifest.Anatomies.mounted) || Character.IsAnimatedAsset(A => A.Item.Mountable) || Character.IsAnimatedFixture(F => F.Feature.Mountable);
        }
        internal bool CanVision(Character Character)
        {
            return !PropertyLookup.VisionImpairing.Found(GetPropertySet(Character));
        }
        internal bool CanVoice(Character Character)
        {
            return !PropertyLookup.VoiceImpairing.Found(GetPropertySet(Character));
        }
        internal bool CanConcentrate(Character Character)
        {
            return !PropertyLookup.ConcentrationImpairing.Found(GetPropertySet(Character));
        }
        internal bool IsQuieted(Character Character)
        {
            return PropertyLookup.MovementQuieting.Found(GetPropertySet(Character));
        }
        /// <summary>
        /// A null character counts as not conscious, so callers may pass an empty slot.
        /// </summary>
        internal bool IsConscious(Character Character)
        {
            return (Character != null && !Character.Deceased && !PropertyLookup.Unconscious.Found(GetPropertySet(Character)));
        }
        /// <summary>
        /// A missing stuck state counts as not still, so only an actual still hold or
        /// motionlessness makes a character immobile.
        /// </summary>
        internal bool IsMobile(Character Character)
        {
            return (Character.GetStuck()?.IsStill() != true && !IsMotionless(Character));
        }
        internal bool IsMotionless(Character Character)
        {
            return (Character.Deceased || PropertyLookup.Motionless.Found(GetPropertySet(Character)));
        }
        internal bool IsInteractive(Character Character)
        {
            return (!IsMotionless(Character) && !IsMindless(Character));
        }
        /// <summary>
        /// Uses the supplied property set when there is one, to avoid rebuilding it. A boulder on
        /// the square means the character is not sunken.
        /// </summary>
        internal bool IsSunken(Square SunkenSquare, Character ThisCharacter, PropertySet ThisPropertySet)
        {
            if (ThisCharacter != null && SunkenSquare != null && SunkenSquare.IsSunken() && SunkenSquare.Boulder == null)
                return !IsAirborne(ThisPropertySet ?? GetPropertySet(ThisCharacter));
            else
                return false;
        }
        /// <summary>
        /// Gathers the talents that come with the character itself: entity talents, special
        /// talents, class feats earned so far, and an animated asset's equip talents.
        /// </summary>
        internal PropertySet GetIntrinsicSet(Character Character)
        {
            var ResultSet = new PropertySet();

            var CharacterEntity = Character.GetEntity();

            if (CharacterEntity != null)
                ResultSet.AddRange(CharacterEntity.Startup.Talents);

            if (Character.Special != null)
                ResultSet.AddRange(Character.Special.Startup.Talents);

            var Class = Character.GetClass();

            if (Class != null)
            {
                // Stops at the first feat above the character's level, so this relies on Feats
                // being ordered by level.
                foreach (var Feat in Class.Feats)
                {
                    if (Feat.Level > Character.Level)
                        break;

                    ResultSet.AddRange(Feat.Talents);
                }
            }

            if (Character.IsAnimatedAsset(A => A.Item.Equip?.Talents != null))
                ResultSet.AddRange(Character.Animated.Asset.Item.Equip.Talents);

            return ResultSet;
        }
        /// <summary>
        /// Adds acquired talents and the talents of equipped assets with positive quantity to the
        /// intrinsic set.
        /// </summary>
        internal PropertySet GetTalentSet(Character Character)
        {
            var ResultSet = GetIntrinsicSet(Character);

            ResultSet.AddSet(Character.AcquiredTalentSet);

            foreach (var Asset in Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
            {
                if (Asset.Item.Equip?.Talents != null)
                    ResultSet.AddRange(Asset.Item.Equip.Talents);
            }

            // Removes any condition property for which the set also holds one of its resisting
            // properties.
            foreach (var Immunity in PropertyLookup.ImmunityArray)
            {
                if (ResultSet.Contains(Immunity.ConditionProperty) && ResultSet.ContainsAny(Immunity.ResistPropertyArray))
                    ResultSet.Remove(Immunity.ConditionProperty);
            }

            return ResultSet;
        }
        /// <summary>
        /// Builds the full working property set; a null character yields an empty set. This is
        /// rebuilt on every call, including for a steed, so a mounted character's call also builds
        /// the steed's set.
        /// </summary>
        internal PropertySet GetPropertySet(Character Character)
        {
            if (Character == null)
                return new PropertySet();

            var ResultSet = GetTalentSet(Character);

            foreach (var Transient in Character.GetTransients())
                ResultSet.Add(Transient.Property);

            if (Character.Steed != null)
            {
                var OtherPropertySet = GetPropertySet(Character.Steed);

                // For each incompatible property the rider ends up matching the steed. The rider's
                // copy is dropped when the steed lacks it, and the steed's copy is added when the
                // steed has it.
                foreach (var Property in PropertyLookup.Incompatible.List)
                {
                    if (ResultSet.Contains(Property) && !OtherPropertySet.Contains(Property))
                        ResultSet.Remove(Property);
                    else if (OtherPropertySet.Contains(Property))
                        ResultSet.Add(Property);
                }
            }

            // Steering (flight) is lost when motionless or when stuck anywhere but underground.
            // Lifting is lost only when stuck, so a motionless levitator keeps its lifting
            // property.
            foreach (var Property in PropertyLookup.AirborneSteering.List)
            {
                if (ResultSet.Contains(Property) && (PropertyLookup.Motionless.Found(ResultSet) || (Character.IsStuck() && !Character.IsTrappedUnderground())))
                    ResultSet.Remove(Property);
            }

            foreach (var Property in PropertyLookup.AirborneLifting.List)
            {
                if (ResultSet.Contains(Property) && Character.IsStuck() && !Character.IsTrappedUnderground())
                    ResultSet.Remove(Property);
            }

            return ResultSet;
        }
        /// <summary>
        /// Teleporting at will needs both the teleporting and the anchoring properties.
        /// </summary>
        internal bool CanInvokeTeleport(Character Character)
        {
            return TeleportAtWill(GetPropertySet(Character));
        }
        /// <summary>
        /// Only an unpolymorphed character can invoke polymorph, either at will or through a
        /// special with at least one transformation.
        /// </summary>
        internal bool CanInvokePolymorph(Character Character)
        {
            if (!Character.IsPolymorphed())
            {
                if (PolymorphAtWill(GetPropertySet(Character)))
                    return true;

                if (Character.Special != null && Character.Special.Transformations.Count > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reverting is possible with at-will polymorph, with intrinsic polymorph talents, or when
        /// the current form is one of the special's transformations.
        /// </summary>
        internal bool CanRevertPolymorph(Character Character)
        {
            if (Character.IsPolymorphed())
            {
                if (PolymorphAtWill(GetPropertySet(Character)) || HasInstrinsicPolymorph(Character))
                    return true;

                if (Character.Special != null && Character.Special.Transformations.Contains(Character.Polymorph.Entity))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Both property groups must appear among the entity's startup talents, the same pair that
        /// PolymorphAtWill tests on the live set.
        /// </summary>
        internal bool HasInstrinsicPolymorph(Character Character)
        {
            return Character.Entity != null && Character.Entity.Startup.Talents.ContainsAny(PropertyLookup.CorporealPolymorphing.List) && Character.Entity.Startup.Talents.ContainsAny(PropertyLookup.CorporealShifting.List);
        }
        /// <summary>
        /// A character needs a square to reach anything. An engulfed character can always reach;
        /// otherwise lifting prevents reaching, but flying does not, because IsLifting is false
        /// while flying.
        /// </summary>
        internal bool CanReach(Character Character)
        {
            return Character.Square != null && (Character.IsEngulfed() || !IsLifting(GetPropertySet(Character)));
        }
        /// <summary>
        /// An engulfed character can reach only assets inside the engulfer's stomach pouch, not
        /// those on the square.
        /// </summary>
        internal bool CanReachAsset(Character Character, Asset Asset)
        {
            if (Character.IsEngulfed())
            {
                return Character.GetStuck().HoldingCharacter.Stomach.Pouch.Contains(Asset);
            }
            else
            {
                return CanReach(Character) && Character.Square.HasAsset(Asset);
            }
        }
        /// <summary>
        /// Steps backwards from Prime, wrapping from the start to the end of the list, and returns
        /// the first actor that is not motionless. Prime itself is checked last, and null means
        /// every actor is motionless.
        /// </summary>
        internal Actor PlayerBackActor(Player Player)
        {
            var ActorIndex = Player.Actors.IndexOf(Player.Prime);

            // NOTE: avoid infinite loops with actors in the stasis list.
            for (var i = Player.Actors.Count; i > 0; i--)
            {
                ActorIndex--;
                if (ActorIndex < 0)
                    ActorIndex = Player.Actors.Count - 1;

                var Actor = Player.Actors[ActorIndex];
                if (!IsMotionless(Actor.Character))
                    return Actor;
            }

            return null;
        }
        /// <summary>
        /// Same as PlayerBackActor but steps forwards, wrapping from the end back to index 0.
        /// </summary>
        internal Actor PlayerNextActor(Player Player)
        {
            var ActorIndex = Player.Actors.IndexOf(Player.Prime);

            for (var i = Player.Actors.Count; i > 0; i--)
            {
                ActorIndex++;
                if (ActorIndex >= Player.Actors.Count)
                    ActorIndex = 0;

                var Actor = Player.Actors[ActorIndex];
                if (!IsMotionless(Actor.Character))
                    return Actor;
            }

            return null;
        }
        /// <summary>
        /// Flying needs a steering property and no motionlessness.
        /// </summary>
        internal bool IsFlying(PropertySet PropertySet)
        {
            return PropertyLookup.AirborneSteering.Found(PropertySet) && !PropertyLookup.Motionless.Found(PropertySet);
        }
        /// <summary>
        /// Returns the lifting property that applies only when the character is not flying, since
        /// flight takes precedence over lifting.
        /// </summary>
        internal Property FindLifting(PropertySet PropertySet)
        {
            if (IsFlying(PropertySet))
                return null;

            return PropertyLookup.AirborneLifting.Find(PropertySet);
        }
        internal bool IsLifting(PropertySet PropertySet)
        {
            return PropertyLookup.AirborneLifting.Found(PropertySet) && !IsFlying(PropertySet);
        }
        /// <summary>
        /// Airborne covers both cases, lifting or flying.
        /// </summary>
        internal bool IsAirborne(PropertySet PropertySet)
        {
            return PropertyLookup.AirborneLifting.Found(PropertySet) || IsFlying(PropertySet);
        }
        internal bool TeleportAtWill(PropertySet PropertySet)
        {
            return PropertyLookup.SpatialTeleporting.Found(PropertySet) && PropertyLookup.SpatialAnchoring.Found(PropertySet);
        }
        internal bool PolymorphAtWill(PropertySet PropertySet)
        {
            return PropertyLookup.CorporealPolymorphing.Found(PropertySet) && PropertyLookup.CorporealShifting.Found(PropertySet);
        }
        /// <summary>
        /// Polymorph is blocked by either stabilising or shifting. Shifting is also one half of
        /// PolymorphAtWill.
        /// </summary>
        internal bool PolymorphBlocking(PropertySet PropertySet)
        {
            return PropertyLookup.CorporealStabilising.Found(PropertySet) || PropertyLookup.CorporealShifting.Found(PropertySet);
        }
        /// <summary>
        /// An animated key, lockpick or specific key asset acts as its own key; otherwise the asset
        /// in the keys slot is used.
        /// </summary>
        internal Asset GetReadyKey(Character Character)
        {
            if (Character.IsAnimatedAsset(A => A.Item.Type == ItemType.SkeletonKey || A.Item.Type == ItemType.Lockpick || A.Item.Type == ItemType.SpecificKey))
                return Character.Animated.Asset;
            else
                return Character.Inventory.GetEquippedAsset(Manifest.Slots.keys);
        }
        /// <summary>
        /// With no specific key required, only a usable skeleton key or lockpick as the ready key
        /// will do, and no other assets are searched.
        /// </summary>
        internal Asset GetSpecificKey(Character Character, Item Key)
        {
            var DefaultAsset = GetReadyKey(Character);

            if (Key == null)
            {
                if (DefaultAsset != null && DefaultAsset.Quantity > 0 && (DefaultAsset.Item.Type == ItemType.SkeletonKey || DefaultAsset.Item.Type == ItemType.Lockpick))
                    return DefaultAsset;
                else
                    return null;
            }
            else
            {
                // A matching ready key with stock wins. Otherwise owned stock of that exact item
                // is searched; since every candidate is the same item the type order ties, and
                // LastOrDefault takes the one with the greatest GetSanctity value.
                if (DefaultAsset != null && DefaultAsset.Item == Key && DefaultAsset.Quantity > 0)
                    return DefaultAsset;
                else
                    return Character.Inventory.GetOwnedAssets().Where(A => A.Item == Key && A.Quantity > 0).OrderByDescending(A => A.Item.Type).ThenBy(A => A.GetSanctity()).LastOrDefault();
            }
        }
        /// <summary>
        /// Yields the equipped purse first, if any, then every carried coin asset.
        /// </summary>
        internal IEnumerable<Asset> GetPurseCoins(Character Character)
        {
            // NOTE: currently only does a single purse type.

            var PurseAsset = Character.Inventory.GetEquippedAsset(Manifest.Slots.purse);

            if (PurseAsset != null)
                yield return PurseAsset;

            foreach (var Asset in Character.Inventory.GetCarriedAssets().Where(A => A.Item.Type == ItemType.Coin))
                yield return Asset;
        }
        /// <summary>
        /// Both carried-asset methods hand the work straight to Generator.
        /// </summary>
        internal void GainCarriedAsset(Character Character, Asset Asset)
        {
           Generator.GainCarriedAsset(Character, Asset);
        }
        internal void LoseCarriedAsset(Character Character, Asset Asset)
        {
            Generator.LoseCarriedAsset(Character, Asset);
        }
    }
}
