/*
 * Runs item and movement actions for characters: enchanting and recharging assets, eating,
 * breaking lock tools, operating doors, stepping, swapping places, assigning zones, lighting areas
 * and measuring load and dodge. ApplyEnchantment first spends its adjustment walking an item's
 * upgrade or downgrade chain through ConvertAsset, and only then changes charges or the
 * enchantment value, handing failures at the limits to DestructAsset. OperateDoor hands every lock
 * or unlock attempt on to OperateLock, which may break the pick or key. MoveDirection,
 * GetDodgeClass and GetEncumbrance all read the load level that TotalCapacity feeds. Light spreads
 * its change through ApplyLocality. Visible and audible results go to Story, and log entries go to
 * Journal.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// A positive Adjustment raises and a negative one lowers. Each rank of Adjustment is first
        /// spent moving the item one step along its upgrade or downgrade chain. Only what is left
        /// then changes sanctity, charges or the enchantment value. For example, with +2 on item A,
        /// where B downgrades to A and nothing downgrades to B, the asset becomes B, Adjustment
        /// drops to +1, and the enchantment then rises by 1. When Disenchant is set, a change that
        /// would leave a negative enchantment is skipped.
        /// </summary>
        internal void ApplyEnchantment(Character SourceCharacter, Character TargetCharacter, Asset EnchantAsset, Modifier Adjustment, bool Disenchant)
        {
            var EnchantDelay = Delay.HalfSecond;
            // This is taken before the loops use up Adjustment, so the reported direction and
            // colour follow the requested change. A zero adjustment counts as an imbue.
            var IsImbueEnchant = Adjustment >= Modifier.Zero;
            // Compared against the current item later on. A difference means at least one
            // conversion happened, which affects rediscovery, re-slotting and whether a recharge
            // is reported.
            var OldItem = EnchantAsset.Item;
            var IsConverted = false;

            // An upgrade is found by reverse lookup: the first manifest item whose DowngradeItem
            // is the asset's current item. It reads EnchantAsset.Item on every call, so it follows
            // the asset after each conversion.
            Item FindEnchantmentUpgradeItem() => Manifest.Items.List.FirstOrDefault(I => I.DowngradeItem == EnchantAsset.Item); // the item that downgrades to this one.
            var UpgradeItem = FindEnchantmentUpgradeItem();
            // Each step along the chain costs one rank. The loop ends when the chain runs out or
            // the adjustment is used up.
            while (UpgradeItem != null && Adjustment > Modifier.Zero)
            {
                ConvertAsset(TargetCharacter.Square, TargetCharacter, EnchantAsset, UpgradeItem);

                IsConverted = true;

                Adjustment--;

                // find the next upgrade item chain.
                UpgradeItem = FindEnchantmentUpgradeItem();
            }

            // The downgrade chain is read straight from the current item. This loop only runs for
            // a negative adjustment, because the upgrade loop never drives Adjustment below zero.
            var DowngradeItem = EnchantAsset.Item.DowngradeItem;
            while (DowngradeItem != null && Adjustment < Modifier.Zero)
            {
                ConvertAsset(TargetCharacter.Square, TargetCharacter, EnchantAsset, DowngradeItem);

                IsConverted = true;

                Adjustment++;

                // find the next downgrade item chain.
                DowngradeItem = EnchantAsset.Item.DowngradeItem;
            }

            // Only a rank left over after conversions changes sanctity. A positive rest lifts a
            // curse to mundane and a negative rest strips a blessing. A fully spent adjustment
            // leaves sanctity as it was.
            if (Adjustment > Modifier.Zero && EnchantAsset.HasSanctity && EnchantAsset.IsCursed())
                EnchantAsset.SetSanctity(Manifest.Sanctities.Mundane);

            if (Adjustment < Modifier.Zero && EnchantAsset.HasSanctity && EnchantAsset.IsBlessed())
                EnchantAsset.SetSanctity(Manifest.Sanctities.Mundane);

            // A converted item that is equipped becomes known to its wearer. If the new item
            // belongs in a different slot, it is taken off. Any released stack that still has
            // quantity goes back into the carried inventory.
            if (OldItem != EnchantAsset.Item)
            {
                if (TargetCharacter.Inventory.IsEquipped(EnchantAsset))
                {
                    // because we're equipped, then we know that this asset is known.
                    DiscoverAsset(TargetCharacter, EnchantAsset);

                    var Equipment = TargetCharacter.Inventory.GetEquipment(EnchantAsset);
                    if (Equipment != null)
                    {
                        // see if the new item needs to be equipped to a different slot.
                        var NewSlot = Generator.GetSlot(TargetCharacter, EnchantAsset.Item);
                        if (Equipment.Slot != NewSlot)
                        {
                            var ReleaseAsset = RemoveEquipmentAsset(TargetCharacter, Equipment, 0);
                            if (ReleaseAsset != null && ReleaseAsset.Quantity > 0)
                                TargetCharacter.Inventory.Carried.Add(ReleaseAsset);
                        }
                    }
                }
            }

            // An asset with no quantity left gets no further change or report.
            if (EnchantAsset.Quantity == 0)
                return;

            // Assets without an enchantment value take the recharge path instead of an enchantment
            // change.
            if (!EnchantAsset.Enchantment.HasValue) // recharge
            {
                // if the asset has expiring components, attempt to recharge it.
                if (EnchantAsset.Charges != null)
                {
                    // The new capacity is the old capacity plus the remaining rank, never below 1.
                    // For example, capacity 5 with a rank of -2 gives 3, and 4 remaining charges
                    // become Math.Max(0, 4-2) = 2 out of 3. A positive or zero rest instead
                    // refills to the new capacity, so capacity 5 with +1 becomes 6 of 6.
                    var MaximumCharges = EnchantAsset.Charges.Capacity + Adjustment.GetRank();
                    if (MaximumCharges <= 0)
                        MaximumCharges = 1;

                    if (Adjustment < Modifier.Zero)
                        EnchantAsset.Charges.Set(Math.Max(0, EnchantAsset.Charges.Remaining + Adjustment.GetRank()), MaximumCharges);
                    else
                        EnchantAsset.Charges.Set(MaximumCharges);
                }

                // Assets with neither charges nor a conversion are left with no message or effect.
                if (EnchantAsset.Charges != null || OldItem != EnchantAsset.Item) // if either charges or an item upgrade was successfully applied, then it's OK to report the recharge.
                {
                    Journal.EnchantAsset(TargetCharacter, EnchantAsset, IsImbueEnchant, false);
                    Story.Invoking(EnchantDelay, TargetCharacter.Square, EnchantAsset, IsImbueEnchant ? Inv.Colour.Green : Inv.Colour.Black);
                }
            }
            else if (Adjustment != Modifier.Zero || OldItem != EnchantAsset.Item)
            {
                // The leftover adjustment is added to the current value. The limits come from the
                // grade of the item as it is after any conversion.
                var NewAdjustment = EnchantAsset.Enchantment.Value + Adjustment;
                var Minimum = EnchantAsset.Item.Grade.MinimumEnchantment;
                var Maximum = EnchantAsset.Item.Grade.MaximumEnchantment;

                // A disenchant that would push the value below zero is ignored entirely, so
                // nothing is reported.
                var SkipDisenchant = Disenchant && NewAdjustment < Modifier.Zero;
                if (!SkipDisenchant)
                {
                    // Only an asset already at its limit and pushed past it is lost or reset. One
                    // below the limit is clamped instead. For example, with a maximum of +5, +3
                    // raised by 4 becomes +5, but +5 raised by 1 triggers this branch.
                    if ((EnchantAsset.Enchantment.Value == Minimum && NewAdjustment < Minimum) ||
                        (EnchantAsset.Enchantment.Value == Maximum && NewAdjustment > Maximum))
                    {
                        // When a conversion already happened, an asset at its limit is left
                        // unchanged and nothing is reported.
                        if (!IsConverted) // converted items don't destruct.
                        {
                            if (EnchantAsset.Item.Grade.Indestructible)
                            {
                                // An indestructible asset is reset to zero instead. The report
                                // uses the opposite direction and colour from the requested
                                // change.
                                EnchantAsset.SetEnchantment(Modifier.Zero);
                                Journal.EnchantAsset(TargetCharacter, EnchantAsset, !IsImbueEnchant, false);
                                Story.Invoking(EnchantDelay, TargetCharacter.Square, EnchantAsset, IsImbueEnchant ? Inv.Colour.Black : Inv.Colour.Green);
                            }
                            else
                            {
                                // The asset is stripped from the target before the destruction
                                // effect is shown on the target's square.
                                StripAsset(SourceCharacter, TargetCharacter, EnchantAsset);
                                DestructAsset(TargetCharacter, TargetCharacter.Square, EnchantAsset, Inv.Colour.Red);
                            }
                        }
                    }
                    else
                    {
                        // clamp the new enchantment.
                        if (NewAdjustment < Minimum)
                            NewAdjustment = Minimum;
                        else if (NewAdjustment > Maximum)
                            NewAdjustment = Maximum;

                        EnchantAsset.SetEnchantment(NewAdjustment);

                        Journal.EnchantAsset(TargetCharacter, EnchantAsset, IsImbueEnchant, false);
                        Story.Invoking(EnchantDelay, TargetCharacter.Square, EnchantAsset, IsImbueEnchant ? Inv.Colour.Green : Inv.Colour.Black);
                        // The caption shows only the rank left after conversions, such as +1 after
                        // a two-step request that used one rank on an upgrade.
                        if (Adjustment != Modifier.Zero) // don't report the rank if this was only an item conversion.
                            Story.Caption(TargetCharacter.Square, Inv.Colour.White, Adjustment.ToString(), false);
                    }
                }
            }
        }
        /// <summary>
        /// Presentation only: a fizzle sound, a half-second invoke in the given colour and a
        /// journal entry flagged as destruction. It changes no asset state itself.
        /// </summary>
        internal void DestructAsset(Character Character, Square Square, Asset Asset, Inv.Colour Colour)
        {
            Story.Emitting(Square, Manifest.Sonics.Fizzle, 5, false);
            Story.Invoking(Delay.HalfSecond, Square, Asset, Colour);
            Journal.EnchantAsset(Character, Asset, false, true);
        }
        /// <summary>
        /// The use is logged and nutrition applied first. A consumed asset is then removed through
        /// the caller-supplied RemoveAction. Any effects of corpses, eggs, tins and porters run
        /// last, reading the asset's fields after it has been removed.
        /// </summary>
        internal void ConsumeAsset(Character Character, Asset UseAsset, Asset UseWith, Use Use, Delay UseDelay, Action<Asset> RemoveAction)
        {
            Journal.UseAsset(Character, UseAsset, UseWith, Use, false, false);

            NutritionCharacter(Character, UseAsset.GetNutrition());

            // A corpse or porter carrying a character drops that character's whole inventory at
            // the eater's feet. A container drops its stash. Both are removed whole. Any other
            // asset loses one unit and is removed only once its quantity reaches zero.
            if (Use.Consumed)
            {
                if (UseAsset.Character != null)
                {
                    foreach (var VomitAsset in UseAsset.Character.Inventory.RemoveAllAssets())
                        DropAsset(Character, VomitAsset, UseDelay);

                    RemoveAction(UseAsset);
                }
                else if (UseAsset.Container != null)
                {
                    DropStash(Character, UseAsset.Container.Stash, UseDelay);

                    RemoveAction(UseAsset);
                }
                else
                {
                    UseAsset.Split(1);
                    if (UseAsset.Quantity <= 0)
                        RemoveAction(UseAsset);
                }
            }

            // Assets that hold a character use that character's entity. The eater encounters the
            // entity, receives its conveyance effects and then the regret consequence. Replicated
            // assets skip the effects but still trigger the encounter and regret.
            if (UseAsset.IsCorpse() || UseAsset.IsCharacterEgg() || UseAsset.IsPorter())
            {
                // NOTE: this is not an ideal way of executing consume effects.

                var UseCharacter = UseAsset.Character;
                var Entity = UseCharacter.GetEntity();

                EncounterEntity(Character, Entity);

                if (!UseAsset.Replicated)
                    ApplyEffects(new Interaction(Character.Square, Character, UseAsset, null, Character.Square, Character, null, null), Entity.Conveyance.Effects);

                RegretCharacter(Character, UseCharacter);
            }
            else if (UseAsset.IsEgg())
            {
                // Eggs apply their hatchling's conveyance effects unless replicated, and always
                // condemn the eater for that hatchling.
                if (!UseAsset.Replicated)
                    ApplyEffects(new Interaction(Character.Square, Character, UseAsset, null, Character.Square, Character, null, null), UseAsset.Egg.Hatchling.Conveyance.Effects);

                CondemnCharacter(Character, UseAsset.Egg.Hatchling);
            }
            else if (UseAsset.IsTin())
            {
                // Tins work like eggs, but use the tinned entity's conveyance effects and
                // condemnation.
                if (!UseAsset.Replicated)
                    ApplyEffects(new Interaction(Character.Square, Character, UseAsset, null, Character.Square, Character, null, null), UseAsset.Tin.Conveyance.Effects);

                CondemnCharacter(Character, UseAsset.Tin);
            }
        }
        /// <summary>
        /// The struggle is counted toward the character's conduct before the struggle itself is
        /// performed.
        /// </summary>
        internal void StruggleCharacter(Character Character)
        {
            ConductCount(Character, C => C.Struggles);

            Character.Struggle();
        }
        /// <summary>
        /// Called after every lock attempt. Only a destructible lockpick or skeleton key can be
        /// affected; a null or any other asset does nothing. The chance of breaking is one in
        /// SkillDivisor plus ChanceDivisor. For example, an unskilled character with a cursed
        /// lockpick gets 0 + 5/2 = 2, so it breaks one time in 2. A blessed skeleton key used at
        /// qualification index 1 gives 8 + 20 = 28, so one time in 28.
        /// </summary>
        internal void OperateLock(Character Character, Asset OperateAsset)
        {
            if (OperateAsset != null && (OperateAsset.Item.Type == ItemType.Lockpick || OperateAsset.Item.Type == ItemType.SkeletonKey) && OperateAsset.IsDestructible())
            {
                var CompetencySkill = OperateAsset.Item.UtilitySkill;
                var SkillQualification = Character.GetQualification(CompetencySkill);
                // This is zero when the character has no qualification in the item's skill, and
                // grows by 4 for each qualification index.
                var SkillDivisor = ((SkillQualification?.Index ?? -1) + 1) * 4;

                // Integer halving means a cursed lockpick gives 2 and a cursed skeleton key gives
                // 5.
                var ChanceDivisor = OperateAsset.Item.Type == ItemType.Lockpick ? 5 : 10;

                if (OperateAsset.IsBlessed())
                    ChanceDivisor *= 2;
                else if (OperateAsset.IsCursed())
                    ChanceDivisor /= 2;

                // Animated characters never break their lock tools.
                if (!Character.IsAnimated() && RandomSupport.Hit(Chance.OneIn(SkillDivisor + ChanceDivisor)))
                {
                    OperateAsset.Split(1);

                    // A broken unit that empties the stack is removed from its equipment slot if
                    // worn, otherwise from the carried inventory.
                    if (OperateAsset.Quantity <= 0)
                    {
                        var Equipment = Character.Inventory.GetEquipment(OperateAsset);
                        if (Equipment != null)
                            Equipment.RemoveAsset(OperateAsset);
                        else
                            LoseCarriedAsset(Character, OperateAsset);
                    }

                    Journal.BreakAsset(Character, OperateAsset);

                    // Breaking a tool still trains its skill, by 10 plus the intelligence modifier
                    // rank, with a minimum of 1.
                    ImproveCompetency(Character, CompetencySkill, Math.Max(1, 10 + Character.GetActiveForm(false)[Manifest.Attributes.intelligence].GetModifier().GetRank()));
                }
                else
                {
                    ImproveCompetency(Character, CompetencySkill, false);
                }
            }
        }
        /// <summary>
        /// Applies the requested door action. Afterwards, a character whose properties prevent
        /// vision has its remembered view of the door square forced and reset.
        /// </summary>
        internal void OperateDoor(Character OperateCharacter, Square OperateSquare, Delay OperateDelay, Direction DoorDirection, DoorOperation DoorOperation, Asset KeyAsset)
        {
            var OperateDoor = OperateSquare.Door;

            switch (DoorOperation)
            {
                case DoorOperation.Open:
                case DoorOperation.Close:
                    // Broken or secret doors ignore open and close requests. So does a door
                    // already in the requested state, and then no time passes and no noise is
                    // made.
                    if (!(OperateDoor.IsBroken || OperateDoor.Secret))
                    {
                        var NewState = DoorOperation == DoorOperation.Open ? DoorState.Open : DoorState.Closed;
                        if (NewState != OperateDoor.State)
                        {
                            OperateDoor.SetState(NewState);
                            // A real open or close costs one delay unit, makes the door's sound,
                            // and alerts adjacent squares unless the character is quieted.
                            SetBusy(OperateCharacter, Delay.One);

                            Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);
                            if (!IsQuieted(OperateCharacter))
                                AlertArea(OperateSquare, Range.Sq1);
                        }
                    }
                    break;

                case DoorOperation.Lock:
                case DoorOperation.Unlock:
                    var LockDoor = DoorOperation == DoorOperation.Lock;
                    // Lock and unlock attempts always cost OperateDelay, whether they succeed or
                    // not.
                    SetBusy(OperateCharacter, OperateDelay);

                    // A lockpick only works on doors that have no specific key.
                    if (KeyAsset != null && KeyAsset.Item.Type == ItemType.Lockpick && OperateDoor.Key == null)
                    {
                        var CompetencySkill = KeyAsset.Item.UtilitySkill;

                        // A character who is not animated and not skilled in the pick fails two
                        // times in three, gets the UNSKILLED caption and has its action
                        // interrupted.
                        if (!OperateCharacter.IsAnimated() && !OperateCharacter.IsSkilled(CompetencySkill) && RandomSupport.Hit(Chance.TwoIn3))
                        {
                            Story.Invoking(OperateDelay, OperateSquare, KeyAsset, Inv.Colour.Black);
                            Story.Caption(OperateSquare, Inv.Colour.White, Literal.UNSKILLED);

                            Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);
                            ActorInterrupt(OperateCharacter);
                        }
                        else
                        {
                            OperatingCharacter(OperateCharacter, DoorDirection, OperateDelay);

                            Story.Invoking(OperateDelay, OperateSquare, KeyAsset, Inv.Colour.White);
                            Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);
                            Story.Caption(OperateSquare, Inv.Colour.White, LockDoor ? Literal.LOCKED : Literal.UNLOCKED);

                            if (LockDoor)
                            {
                                Journal.LockedDoor(OperateCharacter, OperateDoor);
                                // When locking, the journal entry is written before the state
                                // change. When unlocking, the state changes first and the entry
                                // follows.
                                OperateDoor.SetState(DoorState.Locked);
                            }
                            else
                            {
                                OperateDoor.SetState(DoorState.Closed);
                                Journal.UnlockedDoor(OperateCharacter, OperateDoor);
                            }
                        }
                    }
                    else
                    {
                        if (KeyAsset != null)
                        {
                            // A skeleton key fits any keyless door. A keyed door needs exactly its
                            // own key item. Any other key gets the IMPOSSIBLE result.
                            if ((OperateDoor.Key == null && KeyAsset.Item.Type == ItemType.SkeletonKey) || (OperateDoor.Key != null && KeyAsset.Item == OperateDoor.Key))
                            {
                                Story.Invoking(OperateDelay, OperateSquare, KeyAsset, Inv.Colour.White);

                                if (LockDoor)
                                {
                                    OperateDoor.SetState(DoorState.Locked);
                                    Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);
                                    OperatingCharacter(OperateCharacter, DoorDirection, OperateDelay);

                                    Story.Caption(OperateSquare, Inv.Colour.White, Literal.LOCKED);

                                    Journal.LockedDoor(OperateCharacter, OperateDoor);
                                }
                                else
                                {
                                    // Unlocking picks one random non-ingesting use of the key.
                                    // With none, or on a reinforced door, the door is simply
                                    // unlocked to closed. Otherwise the key's use effects are cast
                                    // toward the door instead of the plain unlock.
                                    var KeyUse = KeyAsset.Item.Uses.Where(U => !U.Motion.Ingesting)
                                                                    .GetRandomOrNull();
                                    if (KeyUse == null || OperateDoor.Reinforced)
                                    {
                                        OperateDoor.SetState(DoorState.Closed);

                                        Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);
                                        OperatingCharacter(OperateCharacter, DoorDirection, OperateDelay);

                                        Story.Caption(OperateSquare, Inv.Colour.White, Literal.UNLOCKED);

                                        Journal.UnlockedDoor(OperateCharacter, OperateDoor);
                                    }
                                    else
                                    {
                                        // NOTE: some keys have dual-purpose uses.
                                        CastEffects(OperateCharacter, KeyAsset, null, null, KeyUse.Cast, OperateDelay, DoorDirection, KeyUse.Apply.Effects);

                                        // If the acting player's target is the door square, that
                                        // target is interrupted so it is picked again after the
                                        // door changes.
                                        IfActor(OperateCharacter, Actor =>
                                        {
                                            // the door opens, the target is potentially run off.
                                            if (Actor.Target.Square == OperateSquare)
                                                Actor.Target.Interrupt();
                                        });
                                    }
                                }
                            }
                            else
                            {
                                Story.Invoking(OperateDelay, OperateSquare, KeyAsset, Inv.Colour.Black);

                                Story.Caption(OperateSquare, Inv.Colour.White, Literal.IMPOSSIBLE);
                                Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);

                                ActorInterrupt(OperateCharacter);
                            }
                        }
                        else
                        {
                            // An attempt with no key at all still costs the delay, makes noise and
                            // interrupts the actor.
                            Story.Caption(OperateSquare, Inv.Colour.White, Literal.IMPOSSIBLE);
                            Story.Emitting(OperateSquare, OperateDoor.Sonic, 10, false);

                            ActorInterrupt(OperateCharacter);
                        }
                    }

                    // Runs after success and failure alike, so the pick or key can break and its
                    // skill can improve on every attempt.
                    OperateLock(OperateCharacter, KeyAsset);
                    break;

                case DoorOperation.Kick:
                    Kick(OperateCharacter, DoorDirection);
                    break;

                default:
                    // Any new DoorOperation value needs its own case here, or it throws at
                    // runtime.
                    throw new Exception("DoorOperation not handled: " + DoorOperation);
            }

            if (PropertyLookup.VisionPrevented.Found(GetPropertySet(OperateCharacter)))
            {
                IfActor(OperateCharacter, Actor =>
                {
                    Actor.Player.GetMemory(OperateSquare.Map).ForceLocation(OperateSquare).Reset();
                });
            }
        }
        /// <summary>
        /// Time is spent and a move is counted before the outcome is known. The first matching case
        /// then decides what happens: overloaded, motionless steed, slip, escapable trap, jump from
        /// an underground trap, stuck, normal step, or a failed bump. The mover is revealed at the
        /// end in every case.
        /// </summary>
        internal void MoveDirection(Character Character, Direction Direction, Delay MovingDelay)
        {
            // The aimed direction can differ from the requested one, and every later branch uses
            // it. Adjacent can yield no square, so each use is null-checked.
            var AimingDirection = AimDirection(Character, Direction);
            var AimingSquare = Character.Square.Adjacent(AimingDirection, 1);

            SetBusy(Character, MovingDelay);

            ConductCount(Character, C => C.Moves);

            // At the heaviest load level the character cannot move at all and only gets the load
            // level's name as a caption.
            if (GetEncumbrance(Character) == Manifest.Encumbrances.Last)
            {
                ActorInterrupt(Character);
                Story.Caption(Character.Square, Inv.Colour.White, Translation.GetName(Manifest.Encumbrances.Last).ToUpper());

                OperatingCharacter(Character, Direction.None, MovingDelay);
            }
            else if (Character.Steed != null && IsMotionless(Character.Steed))
            {
                // A motionless steed blocks the move. The turn is spent waking it instead.
                ActorHesitate(Character);
                WakeCharacter(Character.Steed);

                OperatingCharacter(Character, Direction.None, MovingDelay);
            }
            else if (CheckSlip(Character)) // "It is slippery."
            {
                ActorHesitate(Character);

                OperatingCharacter(Character, AimingDirection, MovingDelay);
            }
            else if (IsTrappedButCanEscape(Character) && AimingSquare != null && CanMove(AimingSquare, Character))
            {
                // Freeing the character from the trap happens before the step, so the move is not
                // blocked by being stuck.
                Character.EscapeStuck();

                MovingCharacter(Character, AimingSquare, AimingDirection, MovingDelay);
            }
            else if (Character.IsTrappedUnderground() && AimingSquare != null && CanMove(AimingSquare, Character)
                && CanJump(Character, out _))
            {
                // Leaving an underground trap needs a possible jump onto an enterable square as
                // well.
                Character.EscapeStuck();
                Story.Caption(Character.Square, Inv.Colour.White, Literal.JUMP);

                MovingCharacter(Character, AimingSquare, AimingDirection, MovingDelay);
            }
            else if (Character.IsStuck())
            {
                // No need to cancel the knowledge, as we have not moved this turn yet.
                ActorHesitate(Character);

                // A stuck character spends the turn struggling, which is counted toward conduct.
                StruggleCharacter(Character);

                OperatingCharacter(Character, AimingDirection, MovingDelay);
            }
            else if (AimingSquare != null && CanMove(AimingSquare, Character))
            {
                MovingCharacter(Character, AimingSquare, AimingDirection, MovingDelay);
            }
            else
            {
                // No need to cancel the knowledge, as we failed to move.

                OperatingCharacter(Character, AimingDirection, MovingDelay);

                // Bumping into a living, concealed occupant reveals and wakes it, and the mover
                // then hesitates.
                if (AimingSquare != null && AimingSquare.Character != null && !AimingSquare.Character.Deceased && AimingSquare.Character.IsConcealed())
                {
                    RevealCharacter(AimingSquare.Character);
                    WakeCharacter(AimingSquare.Character);
                }

                ActorHesitate(Character);
            }

            RevealCharacter(Character);
        }
        /// <summary>
        /// Gives a square without a zone one randomly chosen neighbouring zone. If no neighbour
        /// qualifies, it creates a new zone.
        /// </summary>
        internal void ForceZone(Square ForceSquare)
        {
            if (ForceSquare.Zone == null)
            {
                // Zoneless neighbours are dropped, and each neighbouring zone is counted once.
                var AdjacentZoneArray = ForceSquare.GetAdjacentSquares(1).Select(S => S.Zone).ExceptNull().Distinct().ToArray();

                var AvailableZone = AdjacentZoneArray.Where(SearchZone =>
                {
                    if (SearchZone.IsAccessRestricted() || SearchZone.IsSpawnRestricted())
                        return false;

                    // For zones at least 5 squares wide, the square must lie within the zone's
                    // left-to-right span. For example, with edges at X 10 and 20, X 21 is
                    // rejected. Narrower zones skip this check and can grow outward. The same rule
                    // holds vertically.
                    if (SearchZone.BoundaryWidth >= 5)
                    {
                        if (ForceSquare.X < SearchZone.BoundaryLeft || ForceSquare.X > SearchZone.BoundaryRight)
                            return false;
                    }

                    if (SearchZone.BoundaryHeight >= 5)
                    {
                        if (ForceSquare.Y < SearchZone.BoundaryTop || ForceSquare.Y > SearchZone.BoundaryBottom)
                            return false;
                    }

                    return !SearchZone.IsBounded(ForceSquare);
                }).GetRandomOrNull();

                if (AvailableZone == null)
                {
                    // A new zone takes the highest difficulty among the neighbouring zones, or 0
                    // when the square has no zoned neighbours.
                    AvailableZone = ForceSquare.Map.AddZone();
                    AvailableZone.SetDifficulty(AdjacentZoneArray.Length > 0 ? AdjacentZoneArray.Max(Z => Z.GetDifficulty()) : 0);
                }

                AvailableZone.AddSquare(ForceSquare);
            }
        }
        /// <summary>
        /// The three drop checks all need an unobstructed square with no door unless it is broken.
        /// Each also needs no existing object of its own kind. Traps and fixtures also need no
        /// passage, but boulders may sit on one.
        /// </summary>
        internal bool CanDropBoulder(Square Square)
        {
            return !Square.IsObstructed(false) && Square.Boulder == null && (Square.Door == null || Square.Door.IsBroken);
        }
        internal bool CanDropTrap(Square Square)
        {
            return !Square.IsObstructed(false) && Square.Trap == null && Square.Passage == null && (Square.Door == null || Square.Door.IsBroken);
        }
        internal bool CanDropFixture(Square Square)
        {
            return !Square.IsObstructed(false) && Square.Fixture == null && Square.Passage == null && (Square.Door == null || Square.Door.IsBroken);
        }
        internal IEnumerable<Use> GetUses(Character Character, Asset Asset)
        {
            // A character who knows the item loses the uses meant for unidentified items, and one
            // who does not loses the identified-only uses.
            var IgnoreMode = Character.IsKnown(Asset.Item) ? Mode.Unidentified : Mode.Identified;

            // Eating or drinking uses stay only if the item is an ingested kind anyway, or if the
            // character's diet allows it.
            return Asset.Item.Uses.Where(U => U.Mode != IgnoreMode)
                                  .Where(U => !U.Motion.Ingesting || Asset.Item.IsIngested() || CanIngest(Character, Asset)); // NOTE: a bit wasteful.
        }
        /// <summary>
        /// An asset is edible when its material is in the diet. A diet tied to a specific anatomy
        /// also accepts corpses or tins whose figure has that anatomy.
        /// </summary>
        internal bool CanIngest(Character Character, Asset Asset)
        {
            var Diet = Character.GetDiet();

            if (Diet.Materials.Contains(Asset.GetMaterial()))
                return true;

            if (Diet.SpecificAnatomy != null)
            {
                if (Asset.IsCorpse() && Asset.Character.GetFigure().Has(Diet.SpecificAnatomy))
                    return true;
                if (Asset.IsTin() && Asset.Tin.Figure.Has(Diet.SpecificAnatomy))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Swaps two characters' squares. The partner moves into the source's square with the
        /// source's busy delay, and has its pending decision cancelled.
        /// </summary>
        internal void ExchangeCharacter(Character SourceCharacter, Character SwapCharacter)
        {
            if (Inv.Assert.IsEnabled)
            {
                Inv.Assert.CheckNotNull(SourceCharacter, nameof(SourceCharacter));
                Inv.Assert.CheckNotNull(SwapCharacter, nameof(SwapCharacter));
                Inv.Assert.Check(SourceCharacter != SwapCharacter, "May not exchange the same character.");
            }

            var SourceSquare = SourceCharacter.Square;
            // The source square must be vacated first so the partner can be placed on it.
            SourceCharacter.Move(null);

            var TargetSquare = SwapCharacter.Square;

            var Movement = GetBusy(SourceCharacter);
            SetBusy(SwapCharacter, Movement);

            MoveCharacter(SwapCharacter, SourceSquare);

            Story.Cancel(SwapCharacter);
            Story.Flinging(Movement, TargetSquare, SourceSquare, SwapCharacter);

            AutoPickup(SwapCharacter);
            SwapCharacter.Decision.Cancel();
            // If the source cannot enter the partner's old square, the nearest enterable square
            // within 10 is used. When none is found, it stays as it was.
            if (!CanEnter(TargetSquare, SourceCharacter))
                TargetSquare = ConcentricFindSquare(TargetSquare, 10, null) ?? TargetSquare;

            MoveCharacter(SourceCharacter, TargetSquare);
            AutoPickup(SourceCharacter);

            Story.Flinging(Movement, SourceSquare, TargetSquare, SourceCharacter);

            // An unallied source with negative karma angers the partner. So does swapping with an
            // unallied partner who keeps the square the source moves onto.
            if (!IsActorAllied(SourceCharacter) && SourceCharacter.Karma.Score < 0)
                MakeHostile(SourceCharacter, SwapCharacter, false);
            else if (!IsActorAllied(SwapCharacter) && SwapCharacter.IsResidentKeeper(TargetSquare))
                MakeHostile(SourceCharacter, SwapCharacter, false);
        }
        /// <summary>
        /// True only for a corpse of a character that the given character counts as tame and
        /// allied.
        /// </summary>
        internal bool IsLoyalCorpse(Character Character, Asset Asset)
        {
            return Asset.IsCorpse() && Character.IsTameAllied(Asset.Character);
        }
        /// <summary>
        /// Runs ApplyAction over the squares the locality covers. A null target does nothing.
        /// Square covers the target once. Zone covers the target and then its whole zone, so the
        /// target is visited twice. Area adds squares within 5 that are not void and not obscured
        /// from the target, so overlaps repeat. Map, Level, Site and World do not call the target
        /// directly.
        /// </summary>
        internal void ApplyLocality(Square TargetSquare, Locality Locality, Action<Square> ApplyAction)
        {
            if (TargetSquare != null)
            {
                switch (Locality)
                {
                    case Locality.Square:
                        ApplyAction(TargetSquare);
                        break;

                    case Locality.Zone:
                        ApplyAction(TargetSquare);
                        ApplyZone(TargetSquare.Zone);
                        break;

                    case Locality.Area:
                        ApplyAction(TargetSquare);

                        ApplyZone(TargetSquare.Zone);

                        foreach (var AreaSquare in TargetSquare.GetAdjacentSquares(5))
                        {
                            if (!AreaSquare.IsVoid() && !AreaSquare.IsObscuredFrom(TargetSquare))
                                ApplyAction(AreaSquare);
                        }

                        break;

                    case Locality.Map:
                        ApplyMap(TargetSquare.Map);
                        break;

                    case Locality.Level:
                        ApplyLevel(TargetSquare.Map.Level);
                        break;

                    case Locality.Site:
                        // A map without a level makes Site and World reach a null, which the
                        // helpers skip.
                        ApplySite(TargetSquare.Map.Level?.Site);
                        break;

                    case Locality.World:
                        ApplyWorld(TargetSquare.Map.Level?.Site.World);
                        break;

                    default:
                        throw EnumHelper.UnexpectedValueException(Locality);
                }
            }

            // Expects a zoned square, which Light ensures by checking Zone before calling.
            void ApplyZone(Zone SourceZone)
            {
                foreach (var ZoneSquare in SourceZone.AllSquares())
                    ApplyAction(ZoneSquare);
            }
            void ApplyMap(Map Map)
            {
                if (Map != null)
                {
                    foreach (var MapSquare in Map.AllTileSquares())
                        ApplyAction(MapSquare);
                }
            }
            void ApplyLevel(Level Level)
            {
                if (Level != null)
                {
                    foreach (var LevelMap in Level.Maps)
                        ApplyMap(LevelMap);
                }
            }
            void ApplySite(Site Site)
            {
                if (Site != null)
                {
                    foreach (var SubLocality in Site.Levels)
                        ApplyLevel(SubLocality);
                }
            }
            void ApplyWorld(World World)
            {
                // Every site held by the world is visited through its keys.
                if (World != null)
                {
                    foreach (var SubLocality in World.Keys)
                        ApplySite(World[SubLocality]);
                }
            }
        }
        /// <summary>
        /// Only squares whose lit state actually changes are updated and flashed, white for light
        /// and black for dark. A source square without a zone does nothing.
        /// </summary>
        internal void Light(Square SourceSquare, Locality Locality, bool IsLit)
        {
            if (SourceSquare != null && SourceSquare.Zone != null)
            {
                var LitColour = IsLit ? Inv.Colour.White : Inv.Colour.Black; // brightness.

                ApplyLocality(SourceSquare, Locality, TargetSquare =>
                {
                    if (TargetSquare.Lit != IsLit)
                    {
                        TargetSquare.SetLit(IsLit);

                        Story.Flashing(Delay.HalfSecond, TargetSquare, LitColour);
                    }
                });
            }
        }
        internal bool CanDestroy(Asset Asset, Element Element)
        {
            // Items with no equip data or no resistance list count as not resisting the element.
            return Asset.IsDestructible() && Asset.Quantity > 0 && !(Asset.Item.Equip?.Resistances?.Contains(Element) ?? false);
        }
        /// <summary>
        /// With no dual-wielding qualification the character never improves. Otherwise the chance
        /// is rating plus one out of the number of qualification levels. For example, with 5
        /// levels, rating 1 gives 2 out of 5.
        /// </summary>
        internal Chance IsDualImprovementChance(Character Character)
        {
            var SkillQuality = Character.GetQualification(Manifest.Skills.dual_wielding);
            if (SkillQuality == null)
                return Chance.Never;
            else
                return Chance.Of(SkillQuality.Rating + 1, Manifest.Qualifications.List.Count); // extremely minute.
        }
        /// <summary>
        /// Builds a nutrition label. An unknown item shows only "≈???". An undivined one shows its
        /// approximate base value with "≈". A divined one shows its exact value with "+", in N0
        /// format with group separators. The label ends with "!" for a corpse of an allied or
        /// affine character, "*" for other consume consequences, or nothing.
        /// </summary>
        internal string ConsumeNutrition(Character Consumer, Motion Motion, Asset Asset)
        {
            // HACK: do not reveal true compatibility.
            if (!Consumer.IsKnown(Asset.Item))
                return "≈???";

            string Result;
            if (!Asset.Divined)
                Result = "≈" + Asset.BaseNutrition().ToString("N0");
            else
                Result = "+" + Asset.GetNutrition().ToString("N0");

            var Compatibility = Asset.Character != null && (HasAffinity(Consumer, GetPropertySet(Consumer), Asset.Character.GetEntity()) || Consumer.IsAllied(Asset.Character)) ? "!"
                              : Asset.HasConsumeConsequences(Motion) ? "*" : "";

            return Result + Compatibility;
        }
        /// <summary>
        /// Grapples are rechecked, for the source too when there is one, only when the generator
        /// reports that neutralising took effect.
        /// </summary>
        internal void NeutraliseCharacter(Character TargetCharacter, Character SourceCharacter)
        {
            if (Generator.NeutraliseCharacter(TargetCharacter, true))
            {
                CheckGrapple(TargetCharacter);

                if (SourceCharacter != null)
                    CheckGrapple(SourceCharacter);
            }
        }
        /// <summary>
        /// A rider's load is measured on its steed, and the steed counts half the rider's body
        /// weight plus everything the rider carries. A stomach adds half the weight of any consumed
        /// body, its contents, and the pouch. Each load level spans half the capacity. For example,
        /// 120 units carried against a capacity of 100 gives 240/100 = 2, which is clamped to the
        /// manifest's range.
        /// </summary>
        internal Encumbrance GetEncumbrance(Character Character, out Weight CarryWeight, out Weight CarryCapacity)
        {
            if (Character.Steed != null)
                return GetEncumbrance(Character.Steed, out CarryWeight, out CarryCapacity);

            CarryCapacity = TotalCapacity(Character);
            CarryWeight = Character.TotalWeight();

            if (Character.Rider != null)
            {
                CarryWeight += (Character.Rider.GetWeight() / 2) + Character.Rider.TotalWeight();
            }

            if (Character.Stomach != null)
            {
                if (Character.Stomach.Consumed != null)
                    CarryWeight += (Character.Stomach.Consumed.GetWeight() / 2) + Character.Stomach.Consumed.TotalWeight();
                CarryWeight += Character.Stomach.Pouch.TotalWeight();
            }

            if (CarryWeight <= Weight.Zero)
            {
                // A character carrying nothing is always at the lightest level, even with no
                // capacity.
                return Manifest.Encumbrances.First;
            }
            else if (CarryCapacity <= Weight.OneUnit)
            {
                // A capacity of one unit or less puts any load at the heaviest level, which also
                // avoids dividing by zero below.
                return Manifest.Encumbrances.Last;
            }
            else
            {
                var Result = CarryWeight.GetUnits() * 2 / CarryCapacity.GetUnits();

                if (Result < Manifest.Encumbrances.First.Index)
                    Result = Manifest.Encumbrances.First.Index;
                else if (Result > Manifest.Encumbrances.Last.Index)
                    Result = Manifest.Encumbrances.Last.Index;

                return Manifest.Encumbrances.List[Result];
            }
        }
        internal Encumbrance GetEncumbrance(Character Character)
        {
            return GetEncumbrance(Character, out _, out _);
        }
        /// <summary>
        /// The inverse of the level calculation: level 2 with a capacity of 100 starts at 50 × 2 =
        /// 100 units.
        /// </summary>
        internal Weight GetThreshold(Character Character, Encumbrance Encumbrance)
        {
            return Weight.FromUnits((TotalCapacity(Character).GetUnits() / 2) * Encumbrance.Index);
        }

        internal Weight TotalCapacity(Character Character)
        {
            // Strength is adjusted by any appetite modifier and scaled by the rules multiplier.
            var Result = Rules.EncumbranceCapacityMultiplier * (Character.GetActiveForm(false)[Manifest.Attributes.strength].Score + (Character.Nutrition.Appetite?.StrengthModifier ?? 0));

            // Animated characters add their full body weight plus ten pounds per level. Others add
            // a third of their body weight, rounded down to whole ten-pound steps.
            if (Character.IsAnimated())
                Result += Character.GetWeight() + Weight.FromUnits(Character.Level * Weight.TenPounds.GetUnits());
            else
                Result += ((Character.GetWeight() / 3) / Weight.TenPounds.GetUnits()) * Weight.TenPounds.GetUnits();

            // Enchanted items with a capacity bonus add their rank times their factor, so a
            // negative enchantment lowers capacity. This counts the animated asset itself and
            // every equipped asset that still has quantity.
            void Aggregate(Asset WithAsset)
            {
                if (WithAsset.Enchantment != null && WithAsset.Item.HasCapacityBonus)
                    Result += WithAsset.Enchantment.Value.GetRank() * WithAsset.Item.CapacityBonusFactor;
            }

            if (Character.IsAnimatedAsset())
                Aggregate(Character.Animated.Asset);

            foreach (var EquippedAsset in Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0))
                Aggregate(EquippedAsset);

            // Negative enchantments can drive the total below zero, so it is floored.
            if (Result < Weight.Zero)
                Result = Weight.Zero;

            return Result;
        }
        internal int GetDodgeClass(Character Character)
        {
            var CharacterSize = Character.GetSize();

            // NOTE: the average dodge class is 10 for an average sized character.

            var CalculateDodgeClass = 15 - (int)CharacterSize; // tiny is the best dodge class, humongous is the worst.

            CalculateDodgeClass += Character.GetActiveForm(false)[Manifest.Attributes.dexterity].GetModifier().GetRank();

            var Encumbrance = GetEncumbrance(Character);
            // Load costs 2 × index − 1, so level 1 costs 1, level 2 costs 3 and level 3 costs 5.
            // The lightest level costs nothing.
            if (Encumbrance.Index > 0)
                CalculateDodgeClass -= (Encumbrance.Index * 2) - 1;

            var Properties = GetPropertySet(Character);
            // Each defence-modifying property adds its rank, which can be negative.
            foreach (var Property in PropertyLookup.DefenceModifying.Scan(Properties))
                CalculateDodgeClass += Property.DefenceModifier.GetRank();

            return CalculateDodgeClass;
        }
        /// <summary>
        /// These overloads forward with no operation and no asset, and discard the out value of the
        /// full overload.
        /// </summary>
        internal bool CanOperateDoor(Square Square, Character ThisCharacter)
        {
            return CanOperateDoor(Square, ThisCharacter, null, null);
        }
        internal bool CanOperateDoor(Square Square, Character ThisCharacter, DoorOperation? Operation, Asset Asset)
        {
            return CanOperateDoor(Square, ThisCharacter, Operation, Asset, out _);
        }
    }
}
