/*
 * Holds the character-facing rules of the engine: elements acting on squares and items, the karma
 * and hostility that follow harm, movement and effect animations that carry worm tails along,
 * resurrection and reviving of corpses, digging, turning objects into living characters, beam
 * paths, workbench accidents and item conversion. The square-level ApplyElement runs terrain and
 * barrier reactions, then offers each asset in turn to the asset-level overload. Digging ends by
 * calling that same square-level pass, and RegretCharacter always ends in CondemnCharacter. The
 * movement helpers queue their Story animations before MoveCharacter, so the animations still
 * start from the character's old square. Methods share the Adventure set through SetAdventure.
 */
using Inv.Support;
using Pathos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// Returns true when the element hatched, destroyed or changed the asset, and false when
        /// nothing happened. An egg hatches on its own element and is otherwise destroyed. A
        /// destructible item is hit only when its item is weak to the element: a light is doused, a
        /// container springs its trap or has its lock broken, and any other item has a one-in-three
        /// chance of being destroyed.
        /// </summary>
        internal bool ApplyElement(Character SourceCharacter, Square Square, Asset Asset, Element Element)
        {
            // Assets with a zero quantity are skipped and report no change.
            if (Asset.Quantity > 0)
            {
                if (Asset.IsEgg())
                {
                    if (Asset.Egg.Element == Element)
                    {
                        // Hatch runs only when the element matches the egg's element; every other
                        // element destroys the egg instead.
                        Hatch(SourceCharacter, Square, Asset);
                        return true;
                    }
                    else
                    {
                        // Removal from the square is tried first. The source character's
                        // belongings are tried only when the square did not hold the asset and a
                        // source character exists; if neither removal succeeds, the egg is left
                        // alone and false is returned.
                        if (Square.StripAsset(Asset) || (SourceCharacter != null && StripAsset(null, SourceCharacter, Asset)))
                        {
                            // The item's impact sound is preferred, and the asset's drop sound is
                            // used when the item has none.
                            Story.Emitting(Square, Asset.Item.Impact?.Sonic ?? Asset.DropSonic, 1, false, false);

                            Story.Invoking(Delay.HalfSecond, Square, Asset, Inv.Colour.Black);

                            if (SourceCharacter != null)
                            {
                                Journal.DestroyAsset(SourceCharacter, Asset, Element);

                                // A character egg counts as harming that character, with possible
                                // karma loss. A plain egg only lets onlookers that share an
                                // affinity with the hatchling entity condemn the source.
                                if (Asset.IsCharacterEgg())
                                    RegretCharacter(SourceCharacter, Asset.Character);
                                else
                                    CondemnCharacter(SourceCharacter, Asset.Egg.Hatchling);
                            }

                            return true;
                        }
                        else
                            return false;
                    }
                }
                else if (Asset.IsDestructible())
                {
                    if (Asset.Item.HasWeakness(Element))
                    {
                        // The light check comes before the container check, so an asset that is
                        // both a light and a container is only doused. Dousing leaves the result
                        // false, so the square-level loop goes on to the next asset.
                        if (Asset.Light != null)
                        {
                            DouseAsset(SourceCharacter, Asset, Element);
                        }
                        else if (Asset.Container != null)
                        {
                            // A trapped container only springs its trap, even when it is also
                            // locked. A container that is neither trapped nor locked falls through
                            // to a false result.
                            if (Asset.Container.Trapped)
                            {
                                TrappedContainer(SourceCharacter, Element, Asset, Square);

                                return true;
                            }
                            else if (Asset.Container.Locked)
                            {
                                // The lock is cleared and the container is marked broken in one
                                // step, so it opens without a key afterwards.
                                Asset.Container.Locked = false;
                                Asset.Container.Broken = true;

                                return true;
                            }
                        }
                        else
                        {
                            // When this roll fails, the item survives and the method falls through
                            // to return false.
                            var IsDestroyed = RandomSupport.Hit(Chance.OneIn3);

                            if (IsDestroyed)
                            {
                                if (Square.StripAsset(Asset) || (SourceCharacter != null && StripAsset(null, SourceCharacter, Asset)))
                                {
                                    Story.Emitting(Square, Asset.Item.Impact?.Sonic ?? Asset.DropSonic, 1, false, false);

                                    Story.Invoking(Delay.HalfSecond, Square, Asset, Inv.Colour.Black);

                                    if (SourceCharacter != null)
                                    {
                                        Journal.DestroyAsset(SourceCharacter, Asset, Element);
                                        // RegretAsset acts only on corpses and eggs, so destroying
                                        // an ordinary item adds the journal entry but no karma
                                        // change.
                                        RegretAsset(SourceCharacter, Asset);
                                    }

                                    return true;
                                }
                                else
                                    return false;
                            }
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Every matching terrain reaction and every matching barrier reaction is rolled against
        /// its own chance, so several can fire in one call. The assets are then offered one at a
        /// time, and the loop stops at the first one that reports a change, so at most one asset is
        /// affected per call.
        /// </summary>
        internal void ApplyElement(Character SourceCharacter, Square Square, Element Element)
        {
            // With no floor, the terrain step is skipped and only the barrier and asset steps run.
            var SquareGround = Square.Floor?.Ground;
            if (SquareGround != null && SquareGround.Reactions.Count > 0)
            {
                // Terrain responds to this.
                foreach (var React in SquareGround.Reactions.Where(R => R.Element == Element && RandomSupport.Hit(R.Chance)))
                {
                    // Apply the reaction effects.
                    ApplyEffects(new Interaction(SourceCharacter, Square), React.Apply.Effects);
                }
            }

            // The barrier step runs even when terrain reactions already fired on this square.
            var SquareBarrier = Square.Wall?.Barrier;
            if (SquareBarrier != null && SquareBarrier.Reactions.Count > 0)
            {
                // Barrier responds to this.
                foreach (var React in SquareBarrier.Reactions.Where(R => R.Element == Element && RandomSupport.Hit(R.Chance)))
                {
                    // Apply the reaction effects.
                    ApplyEffects(new Interaction(SourceCharacter, Square), React.Apply.Effects);
                }
            }

            foreach (var Asset in Square.GetAssets())
            {
                // Stopping at the first true result means that, in a pile, only the first asset
                // the element affects is hatched, destroyed or broken.
                if (ApplyElement(SourceCharacter, Square, Asset, Element))
                    return;
            }
        }
        /// <summary>
        /// Returns true when the character stands in sunken ground or in an active spill, and both
        /// checks can apply in the same call. Sunken ground may train its skill and always applies
        /// its entry effects, while the spill applies its volatile's effects.
        /// </summary>
        internal bool CheckTerrain(Character Character, bool InitialCheck)
        {
            var IsSubmerged = false;

            // IsSunken is given the character's property set, so properties can keep a character
            // out of sunken terrain even on a sunken square.
            if (Character.Square != null && IsSunken(Character.Square, Character, GetPropertySet(Character)))
            {
                IsSubmerged = true;

                var SquareFloor = Character.Square.Floor;
                if (SquareFloor != null)
                {
                    var Sunken = SquareFloor.Ground.Sunken;

                    // The skill is trained on the steed when the character is mounted and on the
                    // character otherwise, with a one-in-five chance on each call.
                    if (Sunken.Skill != null && RandomSupport.Hit(Chance.OneIn5))
                        ImproveCompetency(Character.Steed ?? Character, Sunken.Skill, false);

                    // The sound plays only on the initial check, while the sunk effects below
                    // apply on every call.
                    if (InitialCheck)
                        Story.Emitting(Character.Square, Sunken.Sonic, 5, false, false);

                    // Apply the sunk effects.
                    ApplyEffects(new Interaction(Character), Sunken.EnterApply.Effects);
                }
            }

            // A spill counts only while IsActive reports true for the current adventure clock.
            if (Character.Square != null && Character.Square.Spill is Spill ThisSpill && ThisSpill.IsActive(Adventure.Clock))
            {
                IsSubmerged = true;

                Story.Emitting(Character.Square, ThisSpill.Volatile.Sonic, 2, false, false);

                // Apply the spill effects.
                ApplyEffects(new Interaction(Character, ThisSpill.Volatile.Name), ThisSpill.Volatile.Apply.Effects);
            }

            return IsSubmerged;
        }
        /// <summary>
        /// Destroying a device only costs the character its KarmaCost. With no character, nothing
        /// happens.
        /// </summary>
        internal void DestroyDevice(Character Character, Device Device)
        {
            if (Character != null)
                KarmaCharacter(Character, Device.KarmaCost);
        }
        /// <summary>
        /// Harming yourself returns early, with no regret and no condemnation. An affinity with the
        /// victim's entity costs 200 karma and takes precedence over alliance, which costs 100, so
        /// at most one penalty applies. Condemnation by onlookers follows in every other case, even
        /// when no regret was recorded.
        /// </summary>
        internal void RegretCharacter(Character Offender, Character Victim)
        {
            if (Offender == Victim)
                return;

            var VictimEntity = Victim.GetEntity();
            if (HasAffinity(Offender, GetPropertySet(Offender), VictimEntity))
            {
                Journal.Regret(Offender, Victim);
                KarmaCharacter(Offender, -200);
            }
            else if (Offender.IsAllied(Victim))
            {
                Journal.Regret(Offender, Victim);
                KarmaCharacter(Offender, -100);
            }

            // other actors that have condemn affinity with this character may also condemn.
            CondemnCharacter(Offender, VictimEntity);
        }
        /// <summary>
        /// With no offender, nothing happens. Corpses and character eggs are treated as harm to the
        /// character inside them, plain eggs only through their hatchling entity, and any other
        /// asset has no moral effect.
        /// </summary>
        internal void RegretAsset(Character Offender, Asset Asset)
        {
            if (Offender != null)
            {
                if (Asset.IsCorpse() || Asset.IsCharacterEgg())
                    RegretCharacter(Offender, Asset.Character);
                else if (Asset.IsEgg())
                    CondemnCharacter(Offender, Asset.Egg.Hatchling);
            }
        }
        /// <summary>
        /// Gathers witnesses from the offender's steed and rider and from the characters on the
        /// squares returned by GetAdjacentSquares(10). A witness must be alive, neutral, share an
        /// affinity with the victim entity and be able to observe the offender. Each witness either
        /// leaves the offender's party or turns hostile to the offender. An offender with no square
        /// triggers nothing.
        /// </summary>
        internal void CondemnCharacter(Character Offender, Entity VictimEntity)
        {
            var OffenderSquare = Offender.Square;
            if (OffenderSquare == null)
                return;

            // A set is used so that a witness found twice is condemned only once, for example a
            // steed that is also on a neighbouring square.
            var CondemnSet = new HashSet<Character>();

            // GetActor gives null for characters that are not actors, and the null-conditional
            // calls then skip the steed and rider checks.
            var OffenderActor = GetActor(Offender);

            CondemnCheck(OffenderActor?.Character.Steed);
            CondemnCheck(OffenderActor?.Character.Rider);

            foreach (var Adjacent in Offender.Square.GetAdjacentSquares(10))
                CondemnCheck(Adjacent.Character);

            foreach (var Condemn in CondemnSet)
            {
                Journal.Condemn(Condemn, Offender, VictimEntity);

                // Dismissal needs the offender to be an actor allied with the witness. Every other
                // witness, including any witness of a non-actor offender, is made hostile instead.
                var ConvictionActor = OffenderActor;
                if (ConvictionActor != null && ConvictionActor.Character.IsAllied(Condemn))
                    DismissAlly(Condemn);
                else
                    MakeHostile(Offender, Condemn, false);
            }

            // The local function adds to CondemnSet and compares against Offender from the
            // enclosing method, so it is valid only inside this call.
            void CondemnCheck(Character CheckCharacter)
            {
                if (CheckCharacter != Offender && CheckCharacter != null && !CheckCharacter.Deceased && CheckCharacter.Neutral && HasAffinity(CheckCharacter, GetPropertySet(CheckCharacter), VictimEntity) && IsObservableCharacter(CheckCharacter, Offender))
                    CondemnSet.Add(CheckCharacter);
            }
        }
        /// <summary>
        /// The fling animation for the head and every tail segment is queued while Character.Square
        /// is still the origin. MoveCharacter then relocates the character.
        /// </summary>
        internal void FlingingCharacter(Character Character, Square ToSquare, Delay Delay)
        {
            Story.Flinging(Delay, Character.Square, ToSquare, Character);

            if (Character.IsWormHead())
            {
                foreach (var Tail in Character.Worm.Tails)
                    Story.Flinging(Delay, Tail.Square, ToSquare, Tail);
            }

            MoveCharacter(Character, ToSquare);
        }
        /// <summary>
        /// This mirrors FlingingCharacter with the squish animation, and SlidingCharacter reuses it
        /// for the movement.
        /// </summary>
        internal void SquishingCharacter(Character Character, Square ToSquare, Delay Delay)
        {
            Story.Squishing(Delay, Character.Square, ToSquare, Character);

            if (Character.IsWormHead())
            {
                foreach (var Tail in Character.Worm.Tails)
                    Story.Squishing(Delay, Tail.Square, ToSquare, Tail);
            }

            MoveCharacter(Character, ToSquare);
        }
        /// <summary>
        /// Each tail segment is animated toward the square that the segment ahead of it held before
        /// the move. With the head at A and tails T1 at C and T2 at D, T1 steps from C toward A and
        /// T2 from D toward C. After moving, AutoPickup lets the character collect items on the new
        /// square.
        /// </summary>
        internal void MovingCharacter(Character Character, Square Square, Direction Direction, Delay Delay)
        {
            Story.Moving(Delay, Character, Direction);

            if (Character.IsWormHead() && Character.Square != null)
            {
                var NextSquare = Character.Square;

                foreach (var Tail in Character.Worm.Tails)
                {
                    // Tail segments after the first one without a square are not animated.
                    if (Tail.Square == null)
                        break;

                    Story.Moving(Delay, Tail, Tail.Square.AsDirection(NextSquare));

                    // NextSquare trails one segment behind, so each tail uses the previous
                    // segment's old square as its target.
                    NextSquare = Tail.Square;
                }
            }

            MoveCharacter(Character, Square);
            AutoPickup(Character);
        }
        /// <summary>
        /// Counts a blink in the actor's conduct, fades out the head and its tails, and plays the
        /// blink sound at the origin before the move. No fade-in is queued here.
        /// </summary>
        internal void BlinkingCharacter(Character Character, Square Square, Delay Delay)
        {
            ConductCount(Character, C => C.Blinks);

            Story.FadingOut(Delay, Character, Character.Square);

            if (Character.IsWormHead())
            {
                foreach (var Tail in Character.Worm.Tails)
                    Story.FadingOut(Delay, Tail, Tail.Square);
            }

            Story.Emitting(Character.Square, Manifest.Blinking.Sonic, 5, false, false);

            MoveCharacter(Character, Square);
        }
        /// <summary>
        /// Counts a slide in conduct, then plays a sound at the origin, the squish movement, and
        /// the same sound at the destination. The character's own sound is used when GetSonic
        /// returns one.
        /// </summary>
        internal void SlidingCharacter(Character Character, Square Square, Delay Delay)
        {
            ConductCount(Character, C => C.Slides);

            Story.Emitting(Character.Square, Character.GetSonic() ?? Manifest.Sliding.Sonic, 5, false, false);

            SquishingCharacter(Character, Square, Delay);

            Story.Emitting(Square, Character.GetSonic() ?? Manifest.Sliding.Sonic, 5, false, false);

        }
        /// <summary>
        /// Queues an in-place action animation only and never moves the character. Direction.None
        /// is passed on to every tail; any other direction makes each tail face the segment ahead
        /// of it.
        /// </summary>
        internal void OperatingCharacter(Character Character, Direction Direction, Delay Delay)
        {
            Story.Operating(Delay, Character, Direction);

            if (Character.IsWormHead())
            {
                var NextSquare = Character.Square;

                foreach (var Tail in Character.Worm.Tails)
                {
                    Story.Operating(Delay, Tail, Direction == Direction.None ? Direction.None : Tail.Square.AsDirection(NextSquare));

                    NextSquare = Tail.Square;
                }
            }
        }
        /// <summary>
        /// The square is chosen in order: the character's own square, then LastSquare, then the
        /// world start, and an exception is thrown when all are null. The method then deletes every
        /// corpse of this character throughout the world, restores the character's vital state and
        /// attributes, places it on the map, re-outfits it from its class backpack and makes any
        /// cursed equipment mundane.
        /// </summary>
        internal void ResurrectCharacter(Character Character, Square LastSquare)
        {
            var ResurrectSquare = Character.Square ?? LastSquare ?? Adventure.World.Start ?? throw new Exception("Cannot find a resurrection square.");
            var ResurrectMap = ResurrectSquare.Map;

            // If the ressurect square is occupied by another character, find another resurrect place.
            if (ResurrectSquare.Character != null && ResurrectSquare.Character != Character)
            {
                // Searches outward up to 10 with no filter for a replacement square. When one is
                // found, the character is put there.
                ResurrectSquare = ConcentricFindSquare(ResurrectSquare, 10, null);
                if (ResurrectSquare != null)
                {
                    // You're safe! Put the character here.
                    Character.SetSquare(ResurrectSquare);
                }
                else
                {
                    // Couldn't find an empty square, so remove the blocking character temporarily.
                    ResurrectMap.TakeCharacter(Character.Square.Character);
                }
            }

            // Find any corpses of this character anywhere in the world and remove them.
            foreach (var Map in Adventure.World.Maps)
            {
                // Every square of every map is scanned, because the character's corpse may lie
                // anywhere, including inside containers or in another actor's pack.
                foreach (var Square in Map.GetSquares())
                {
                    // Remove corpse from boulder prisons.
                    if (Square.Boulder?.Prisoner == Character)
                        Square.SetBoulder(null);

                    // Returns true only when the asset is itself this character's corpse. For a
                    // container that is not a match, its stash is searched recursively and
                    // matching corpses are removed from the stash, while the container itself is
                    // kept.
                    bool CheckForRemoval(Asset Asset)
                    {
                        var IsCorpseMatch = Asset.IsCorpse() && Asset.Character == Character;

                        if (!IsCorpseMatch && Asset.Container != null)
                        {
                            // Look for corpses of this character stashed in containers.
                            foreach (var ContainerAsset in Asset.Container.Stash.GetAssets())
                            {
                                if (CheckForRemoval(ContainerAsset))
                                    Asset.Container.Stash.Remove(ContainerAsset);
                            }
                        }

                        return IsCorpseMatch;
                    }

                    foreach (var Asset in Square.GetAssets())
                    {
                        if (CheckForRemoval(Asset))
                            Square.RemoveAsset(Asset);
                    }

                    // Look for corpses carried by the Actors.
                    var Actor = Square.Character;
                    // Only the character standing on the square is checked for carried corpses,
                    // and such a corpse is removed through LoseCarriedAsset.
                    if (Actor != null)
                    {
                        foreach (var Asset in Actor.Inventory.GetCarriedAssets())
                        {
                            if (CheckForRemoval(Asset))
                                LoseCarriedAsset(Actor, Asset);
                        }
                    }
                }
            }

            // The character is no longer deceased before its vitals, karma and nutrition are
            // reset, so those resets apply to a living character.
            Character.SetDeceased(false);

            // Restore hit points, mana and nutrition.
            Character.Life.Reset();
            Character.Mana.Reset();
            Generator.ResetKarma(Character);
            Generator.ResetNutrition(Character);

            // Clears the polymorph, punishment, affliction and revenant flag, so the character
            // comes back in its own form with none of these.
            Character.Unstuck();
            Character.SetPolymorph(null);
            Character.SetPunished(null);
            Character.SetAfflicted(null);
            Character.SetRevenant(false);

            Character.RemoveTransients();

            Character.Activity.Reset();

            // Restore attributes to maximum.
            foreach (var Attribute in Manifest.Attributes.List)
            {
                // Scores below the maximum are raised to it, and scores already above the maximum
                // are kept.
                var Score = Character.CurrentForm[Attribute];
                var Maximum = Character.MaximumForm[Attribute];

                if (Score.Score < Maximum.Score)
                    Score.Score = Maximum.Score;

                // The floor of 1 covers any attribute whose maximum is below 1.
                if (Score.Score < 1)
                    Score.Score = 1;
            }

            // Place the Character on the map to trigger some events.
            ResurrectMap.PlaceCharacter(Character);

            // Put on some clothes.
            foreach (var Backpack in Character.GetReachAssets())
            {
                // Only a reachable backpack of the character's class item that belongs to this
                // character is taken. The outfit comes from the first one found, and the loop
                // stops there.
                if (Character.Class != null && Character.Class.Backpack == Backpack.Item && Backpack.Character == Character)
                {
                    TakeAsset(Character, Backpack, 0);

                    Generator.OutfitCharacter(Character);
                    break;
                }
            }

            // Every cursed equipped asset has its sanctity set to mundane.
            foreach (var Cursed in Character.Inventory.GetEquippedAssets().Where(A => A.IsCursed()))
                Cursed.SetSanctity(Manifest.Sanctities.Mundane);

            Journal.ResurrectCharacter(Character);
        }
        /// <summary>
        /// Plays an in-place action animation with Direction.None and a cannot-reach caption, then
        /// records the failure in the journal by glyph and name.
        /// </summary>
        internal void CannotReachObject(Character Character, Delay Delay, Glyph ObjectGlyph, string ObjectName)
        {
            OperatingCharacter(Character, Direction.None, Delay);
            Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_REACH);
            Journal.CannotReachObject(Character, ObjectGlyph, ObjectName);
        }
        /// <summary>
        /// Same as CannotReachObject, but the journal entry names the asset itself.
        /// </summary>
        internal void CannotReachAsset(Character Character, Delay Delay, Asset Asset)
        {
            OperatingCharacter(Character, Direction.None, Delay);
            Story.Caption(Character.Square, Inv.Colour.White, Literal.CANT_REACH);
            Journal.CannotReachAsset(Character, Asset);
        }
        /// <summary>
        /// Acts on the target square in a fixed order: the occupant, then the wall, boulder, door
        /// and fixture, then floor creation. It finishes with ForceZone and the square-level
        /// ApplyElement. Nothing happens when there is no target square.
        /// </summary>
        internal void Digging(Interaction Interaction, Element DiggingElement)
        {
            var SourceCharacter = Interaction.SourceCharacter;
            var SourceSquare = Interaction.SourceSquare;
            var TargetSquare = Interaction.TargetSquare;
            if (TargetSquare != null)
            {
                // With no source character, the animations use a half-second delay.
                var Delay = SourceCharacter != null ? GetActionDelay(SourceCharacter) : Pathos.Delay.HalfSecond;

                var TargetActor = TargetSquare.Character;
                if (TargetActor != null)
                {
                    var TargetEntity = TargetActor.GetEntity();

                    // An occupant whose entity has any reactions gets only those that match the
                    // element and win their roll. Material weakness is checked only when the
                    // entity has no reactions at all, so an entity with reactions to other
                    // elements takes no damage.
                    if (TargetEntity.Reactions.Count > 0)
                    {
                        var React = new Interaction(SourceCharacter, (Asset)null, TargetActor, (Asset)null, Interaction.Cause);
                        foreach (var Reaction in TargetEntity.Reactions.Where(R => R.Element == DiggingElement && RandomSupport.Hit(R.Chance)))
                            ApplyEffects(React, Reaction.Apply.Effects);
                    }
                    else if (TargetActor.GetMaterial().Weaknesses.Contains(DiggingElement))
                    {
                        // The damage is 8d6 + 8, so it ranges from 16 to 56.
                        HarmCharacter(SourceCharacter, TargetActor, Interaction.Direction, DiggingElement, DiceExtension.d6(8) + 8, Modifier.Zero, Interaction.Cause);
                    }
                }

                var TargetWall = TargetSquare.Wall;
                if (TargetWall != null)
                {
                    // A permanent wall is only flashed in gold with a fizzle and stays in place.
                    if (TargetWall.IsPermanent())
                    {
                        Story.Revealing(Delay, TargetSquare, TargetWall.Glyph, Inv.Colour.Gold);
                        Story.Emitting(TargetSquare, Manifest.Sonics.Fizzle, 5, false, false);
                    }
                    else
                    {
                        RemoveWall(TargetSquare, Delay);
                    }
                }

                if (TargetSquare.Boulder != null)
                {
                    // The boulder breaks only when the digger and the boulder are both sunken or
                    // both not sunken, and its block is weak to the element. When there is a
                    // source character, its properties decide whether it counts as sunken.
                    if (((SourceCharacter != null) ? IsSunken(SourceSquare, SourceCharacter, GetPropertySet(SourceCharacter)) : SourceSquare.IsSunken()) == TargetSquare.IsSunken() && TargetSquare.Boulder.Block.Weaknesses.Contains(DiggingElement))
                        BreakBoulder(SourceCharacter, TargetSquare, false, true);
                }

                var TargetDoor = TargetSquare.Door;
                if (TargetDoor != null && TargetDoor.Gate.Weaknesses.Contains(DiggingElement))
                {
                    // A weak door is always revealed, even when it resists the dig.
                    TargetDoor.SetSecret(false);

                    if (TargetDoor.Reinforced)
                    {
                        Story.Revealing(Delay, TargetSquare, TargetDoor.Glyph, Inv.Colour.Gold);
                        Story.Emitting(TargetSquare, Manifest.Sonics.Fizzle, 5, false, false);
                    }
                    else if (TargetDoor.IsTrapped)
                    {
                        TrappedDoor(Interaction.SourceCharacter, TargetSquare);
                    }
                    else if (TargetDoor.IsClosed)
                    {
                        // A closed door is broken, and a door already broken is removed, so
                        // digging twice clears a closed door. An open door is only revealed.
                        TargetDoor.SetState(DoorState.Broken);
                    }
                    else if (TargetDoor.IsBroken)
                    {
                        TargetSquare.SetDoor(null);
                    }
                }

                // Fixture uses flagged for digging motion fire their effects, with the fixture
                // included in the interaction.
                if (TargetSquare.Fixture != null)
                {
                    // Uncover traps that are being dug around.
                    foreach (var Use in TargetSquare.Fixture.Feature.Uses.Where(U => U.Motion.Digging))
                    {
                        var React = new Interaction(Interaction.SourceSquare, Interaction.SourceCharacter, Interaction.SourceAsset, TargetSquare.Fixture, Interaction.TargetSquare, Interaction.TargetCharacter, Interaction.TargetAsset, Interaction.Cause);
                        ApplyEffects(React, Use.Apply.Effects);
                    }
                }

                if (TargetSquare.Floor == null)
                {
                    // Floor is created only where there is none and the zone does not restrict
                    // access.
                    if (TargetSquare.Zone == null || !TargetSquare.Zone.IsAccessRestricted())
                    {
                        // Lift underlying floor terrain.
                        if (SourceSquare != null)
                        {
                            // When the source square has no floor, the nearest square with a floor
                            // within 10 of it supplies the ground that is copied to the target.
                            if (SourceSquare.Floor == null)
                                SourceSquare = ConcentricFindSquare(SourceSquare, 10, S => S.Floor != null);

                            if (SourceSquare?.Floor != null)
                                TargetSquare.SetFloor(new Floor(SourceSquare.Floor.Ground));

                            // The new floor becomes lit when any square returned by
                            // GetAdjacentSquares(1) is lit.
                            if (TargetSquare.GetAdjacentSquares(1).Any(S => S.Lit))
                                TargetSquare.SetLit(true);
                        }
                    }
                }

                ForceZone(TargetSquare);
                // The element is applied last, so the reactions and assets of the newly changed
                // square respond to the dig.
                ApplyElement(SourceCharacter, TargetSquare, DiggingElement);
            }
        }
        /// <summary>
        /// Allies are always observable. Anyone else must be on a square that the viewer's square
        /// can observe, and an engulfed viewer can see only its engulfer. Even then, the
        /// vision-prevented property hides the character. A null character is never observable.
        /// </summary>
        internal bool IsObservableCharacter(Character ViewCharacter, Character ThisCharacter)
        {
            if (ThisCharacter != null)
            {
                if (ViewCharacter.IsAllied(ThisCharacter))
                    return true;
                else if (ThisCharacter.Square != null && ViewCharacter.Square != null && ViewCharacter.Square.IsObservable(ThisCharacter.Square) && (!ViewCharacter.IsEngulfed() || ViewCharacter.IsEngulfedBy(ThisCharacter)))
                    return !PropertyLookup.VisionPrevented.Found(GetPropertySet(ViewCharacter));
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Does nothing unless the asset is a light with remaining charges and a weakness to the
        /// element. Remaining charges are halved with integer division, so 5 becomes 2 and 1
        /// becomes 0, and reaching 0 switches the light off.
        /// </summary>
        internal void DouseAsset(Character Character, Asset Asset, Element Element)
        {
            if (Asset != null && Asset.Light != null && Asset.Charges != null && Asset.Charges.Remaining > 0 && Asset.Item.HasWeakness(Element))
            {
                Asset.Charges.Remaining /= 2;

                Journal.DamageAsset(Character, Asset, Element);

                if (Asset.Charges.Remaining <= 0)
                    Asset.Light.Set(false);
            }
        }
        /// <summary>
        /// Non-animate entities are left unchanged. Otherwise the character records the asset as
        /// its source and takes the item's glyph. It gets first-level competency in the item's
        /// skills, full resistance to the elements of its utility uses, and their wanted properties
        /// as talents, and then it is promoted.
        /// </summary>
        internal void AnimateAsset(Character Character, Asset Asset, int LevelAdjustment)
        {
            if (!Character.Entity.IsAnimate)
                return;

            Character.SetAnimated(new Animated(Asset));

            Character.SetGlyph(Asset.Item.Glyph);

            // Increase skill level for the animated asset's item skills.
            foreach (var Skill in Asset.Item.GetSkills())
                Character.ForceCompetency(Skill, Manifest.Qualifications.First);

            // Adopt item resistances and talents.
            foreach (var Use in Asset.Item.Uses)
            {
                if (Use.Utility != null)
                {
                    // A resistance of 100 is set for each element, so a later use with the same
                    // element overwrites an earlier one with the same value.
                    if (Use.Utility.Precept.Element != null)
                        Character.SetResistance(Use.Utility.Precept.Element, 100);

                    // Unwanted properties are skipped, so an animated item does not inherit its
                    // drawbacks as talents.
                    if (Use.Utility.Precept.Property != null && !Use.Utility.Precept.Property.Unwanted)
                        Character.AcquiredTalentSet.Add(Use.Utility.Precept.Property);
                }
            }

            // +1, +2 or +3x to every attribute depending on Attunement
            Generator.PromoteCharacter(Character, LevelAdjustment);
        }
        /// <summary>
        /// The boulder version records the source and glyph and promotes the character, with no
        /// skills, resistances or talents.
        /// </summary>
        internal void AnimateBoulder(Character Character, Boulder Boulder, int LevelAdjustment)
        {
            if (!Character.Entity.IsAnimate)
                return;

            Character.SetAnimated(new Animated(Boulder));

            Character.SetGlyph(Boulder.GetGlyph());

            // +1, +2 or +3x to every attribute depending on Attunement
            Generator.PromoteCharacter(Character, LevelAdjustment);
        }
        /// <summary>
        /// The glyph comes from the trap's device.
        /// </summary>
        internal void AnimateTrap(Character Character, Trap Trap, int LevelAdjustment)
        {
            if (!Character.Entity.IsAnimate)
                return;

            Character.SetAnimated(new Animated(Trap));

            Character.SetGlyph(Trap.Device.Glyph);

            // +1, +2 or +3x to every attribute depending on Attunement
            Generator.PromoteCharacter(Character, LevelAdjustment);
        }
        /// <summary>
        /// Works like AnimateBoulder, but uses the fixture's glyph.
        /// </summary>
        internal void AnimateFixture(Character Character, Fixture Fixture, int LevelAdjustment)
        {
            if (!Character.Entity.IsAnimate)
                return;

            Character.SetAnimated(new Animated(Fixture));

            Character.SetGlyph(Fixture.Glyph);

            // +1, +2 or +3x to every attribute depending on Attunement
            Generator.PromoteCharacter(Character, LevelAdjustment);
        }
        /// <summary>
        /// P100 KILL CON for revenent.
        /// Corpse must be in Character Reach or Table assets.
        /// </summary>
        internal void ReviveDead(Character SourceCharacter, Character TargetCharacter, Square TargetSquare, Asset TargetAsset, int Percent, Property CorruptProperty, Dice CorruptDice, bool Revenant)
        {
            // All of the target character, square and asset must be present, and the asset must be
            // a corpse, or nothing happens.
            if (TargetCharacter != null && TargetSquare != null && TargetAsset != null && TargetAsset.IsCorpse())
            {
                var LandingSquare = TargetSquare.IsOccupied() ? ConcentricFindSquare(TargetSquare, 10, null) : TargetSquare; // Revive dead always places the revived character to the corpse square when not occupied.
                if (LandingSquare != null)
                {
                    var DeadCharacter = TargetAsset.Character;

                    // A corpse that is already a revenant cannot be revived again.
                    if (DeadCharacter.Revenant)
                    {
                        Story.Caption(TargetSquare, Inv.Colour.White, Literal.FAILED);
                        return;
                    }

                    if (DeadCharacter.GetActiveForm()[Manifest.Attributes.constitution].Score <= 1)
                    {
                        // Corpse has decayed too much.
                        Story.Caption(TargetSquare, Inv.Colour.White, Literal.FAILED);
                        return;
                    }

                    // The deceased flag is cleared before the constitution erosion, so the check
                    // below counts the attempt as failed if the erosion leaves the character
                    // deceased again.
                    DeadCharacter.SetDeceased(false);

                    ErodeAbility(new Interaction(DeadCharacter), Manifest.Attributes.constitution);

                    // Succeeded!
                    if (!DeadCharacter.Deceased)
                    {
                        // Remove the corpse.
                        if (TargetCharacter.Inventory.HasAsset(TargetAsset))
                            LoseCarriedAsset(TargetCharacter, TargetAsset);
                        else if (CanReachAsset(TargetCharacter, TargetAsset))
                            TargetCharacter.ReachAsset(TargetAsset);
                        else if (TargetSquare.HasAsset(TargetAsset))
                            TargetSquare.RemoveAsset(TargetAsset);

                        // A replicated corpse or a revenant revival marks the character as a
                        // revenant and clears its affliction.
                        if (TargetAsset.Replicated || Revenant)
                        {
                            DeadCharacter.SetRevenant(true);
                            DeadCharacter.SetAfflicted(null);
                        }

                        // Full life and mana come back for a replicated corpse, a revival at 100
                        // percent, or a corrupting revival of a character that is not neutral.
                        if (TargetAsset.Replicated || Percent == 100 || (CorruptProperty != null && !DeadCharacter.Neutral))
                        {
                            DeadCharacter.Life.Reset();
                            DeadCharacter.Mana.Reset();
                        }
                        else
                        {
                            // If HP is 0 after partial resurrection, restore to 1.
                            DeadCharacter.Life.Set(Math.Max(1, (int)Math.Floor(DeadCharacter.Life.Total * (Percent / 100f))));
                            DeadCharacter.Mana.Set(Math.Max(0, (int)Math.Floor(DeadCharacter.Mana.Total * (Percent / 100f))));
                        }

                        foreach (var Ability in DeadCharacter.CurrentForm.Abilities)
                        {
                            // Apply Least Ability Score to be 1 when revived state is amnesia.
                            if (Ability.Score < 1)
                                Ability.Score = 1;
                        }

                        Generator.ResetKarma(DeadCharacter);
                        Generator.ResetNutrition(DeadCharacter);

                        // Scarab or Revenge.
                        if (CorruptProperty != null)
                        {
                            if (IsActorAllied(DeadCharacter))
                                DismissAlly(DeadCharacter);

                            ExtendTransient(TargetCharacter, DeadCharacter, CorruptProperty, CorruptDice);

                            Generator.NeutraliseCharacter(DeadCharacter, false);
                        }
                        else if (Revenant && TargetCharacter != null)
                        {
                            // In a revenant revival, a party leader loses leadership and its party
                            // link while staying an ally, and any other member is removed from its
                            // party.
                            var DeadParty = DeadCharacter.Party;
                            if (DeadParty != null)
                            {
                                if (DeadParty.Leader == DeadCharacter)
                                {
                                    // They will still be an ally but no more leader.
                                    DeadParty.SetLeader(null);
                                    DeadCharacter.Party = null;
                                }
                                else
                                    DeadParty.RemoveAlly(DeadCharacter);
                            }

                            // The revenant joins the target character's party only when AllowAlly
                            // permits it, and it loses its residency first.
                            if (AllowAlly(TargetCharacter))
                            {
                                if (DeadCharacter.IsResident())
                                    DeadCharacter.SetResident(null);

                                // All resurrect in normal party.
                                JoinParty(TargetCharacter, DeadCharacter, Clock.Zero, Delay.Zero);
                            }
                        }

                        // Reviving a hostile character costs the source the karma it would have
                        // earned for defeating it.
                        if (SourceCharacter != null && IsHostile(SourceCharacter, DeadCharacter))
                            // You lose karma for reviving your enemy.
                            KarmaCharacter(SourceCharacter, -KarmaReward(SourceCharacter, DeadCharacter));

                        // Resurrect the character on the landing square.
                        DeadCharacter.SetSquare(null);
                        MoveCharacter(DeadCharacter, LandingSquare);

                        ConductCount(SourceCharacter, C => C.Animations);

                        IfActor(DeadCharacter, Actor => Actor.Conduct.Revive());

                        // The revived character stays busy for its move delay, and the fade-in
                        // runs over the same delay.
                        var ReviveDelay = GetMoveDelay(DeadCharacter);

                        SetBusy(DeadCharacter, ReviveDelay);

                        Story.FadingIn(ReviveDelay, DeadCharacter);
                    }
                }
            }
        }
        /// <summary>
        /// The warp sound and screen vibration play only while some site is not yet warped.
        /// WarpMaker runs in every case.
        /// </summary>
        internal void Warp(Square Square)
        {
            var IsRevealed = Adventure.World.Sites.All(S => S.Warped);

            if (!IsRevealed)
            {
                // Play the normal warp animation.
                Story.Emitting(Square, Manifest.Sonics.Warp, 40, false, false);
                Story.Vibrating(Delay.OneSecond, null, true);
            }

            var WarpMaker = new WarpMaker(this);
            WarpMaker.Execute();
        }
        /// <summary>
        /// Experience equals the defender's challenge, plus a bonus when the attacker is not
        /// ignorant and EncounterEntity returns true. Karma follows: an allied actor that defeats
        /// an allied actor loses ten times the reward, and any other attacker gains the reward.
        /// Self-defeat or a null attacker changes nothing.
        /// </summary>
        internal void DefeatCharacter(Character Attacker, Character Defender)
        {
            // Calculate experience gain.
            if (Attacker != null && Attacker != Defender)
            {
                var Experience = Defender.GetChallenge();

                if (!Attacker.IsIgnorant() && Attacker.Knowledge.EncounterEntity(Defender.GetEntity()))
                    Experience = Math.Max(1, Experience + Math.Min(Experience, Attacker.GetActiveForm()[Manifest.Attributes.intelligence].GetModifier().GetRank()));

                IfActor(Attacker, Actor =>
                {
                    Actor.Conduct.Kill(Defender.GetEntity());

                    // Revenants still have the kill counted, but they earn no experience and show
                    // no XP caption.
                    if (!Actor.Character.Revenant)
                    {
                        Actor.Conduct.Earn(Experience);
                        Story.Caption(Defender.Square, Inv.Colour.White, Experience + " XP");
                    }
                });

                if (!Attacker.Revenant)
                    GainExperience(Attacker, Experience);

                var DefeatKarma = KarmaReward(Attacker, Defender);

                // You lose karma for killing an ally.
                if (IsActorAllied(Attacker) && IsActorAllied(Defender))
                {
                    // Ten times the karma reward is lost when an ally kills an ally.
                    Journal.Regret(Attacker, Defender);
                    KarmaCharacter(Attacker, -DefeatKarma * 10);
                }
                else
                    KarmaCharacter(Attacker, DefeatKarma);
            }
        }
        /// <summary>
        /// Records the accident in the journal, then sets off the accident's explosion and effects
        /// on the character's square, with the fixture as the source.
        /// </summary>
        internal void ApplyAccident(Character Character, Fixture Fixture, WorkbenchAccident Accident)
        {
            Journal.FixtureAccident(Character, Fixture, Accident);

            ApplyExplosion(new Interaction(Character.Square, null, null, Fixture, Character.Square, Character, null), Delay.HalfSecond, Accident.Explosion, 10, Accident.Apply.Effects);
        }
        /// <summary>
        /// Rolls 1 to the entropy limit and triggers only when the roll is at or below the
        /// fixture's entropy surplus. The roll then picks a band: with a limit of 100 and 3
        /// accidents, each band is 100 / 4 = 25. A roll of 10 gives index 0, the first accident, a
        /// roll of 30 gives index 1, and a roll of 80 gives 3, which is past the table, so the
        /// fixture is destroyed.
        /// </summary>
        internal void EntropyCheck(Character Character, Square Square, Fixture Fixture)
        {
            var Limit = Entropy.Limit.GetUnits();

            var Roll = RandomSupport.Roll(DiceExtension.d(1, Limit));

            // Entropy triggered?
            if (Roll <= Fixture.Surplus.Entropy.GetUnits())
            {
                // Which accident table?
                var Linear = Fixture.Feature.Workbench.Accidents.Count + 1;
                var Band = Limit / Linear;

                var Quotient = Roll / Band;
                if (Quotient < Fixture.Feature.Workbench.Accidents.Count)
                {
                    // Apply accident effects.
                    ApplyAccident(Character, Fixture, Fixture.Feature.Workbench.Accidents[Quotient]);
                }
                else
                {
                    DestroyFixture(Square, Character, Square, Character, Delay.HalfSecond);
                }
            }
        }
        /// <summary>
        /// Other methods read Adventure for the clock, the world and its maps, so it must be set
        /// before they run.
        /// </summary>
        internal void SetAdventure(Adventure Adventure)
        {
            this.Adventure = Adventure;
        }
        /// <summary>
        /// A single roll against the character's resistance chance for this one element.
        /// </summary>
        internal bool CheckResistance(Character Character, Element Element)
        {
            var ResistanceChance = Character.GetResistanceChance(Element);
            return RandomSupport.Hit(ResistanceChance);
        }
        internal bool CheckResistance(Character Character, IEnumerable<Element> Elements)
        {
            // Any stops at the first element whose roll succeeds, so the later elements are not
            // rolled.
            return Elements.Any(E => RandomSupport.Hit(Character.GetResistanceChance(E)));
        }
        /// <summary>
        /// Lazily yields each square the beam enters, for up to Range.GetSquares() steps. Bounces
        /// and reflections use up steps too. The same BeamSegment instance is changed and yielded
        /// each time, so a caller that keeps the yielded objects ends up with one instance holding
        /// the last values.
        /// </summary>
        internal IEnumerable<BeamSegment> CastBeamSegments(Cast Cast, Square NextSquare, Direction NextDirection, Range Range)
        {
            var Result = new BeamSegment();

            for (int Index = 0; Index < Range.GetSquares(); Index++)
            {
                var Square = NextSquare;

                NextSquare = NextSquare.Adjacent(NextDirection);

                // Penetrating casts skip the blocked-square check. A non-bouncing cast stops at
                // the first blocked square.
                if (!Cast.Penetrates && IsFailedAccess(NextSquare))
                {
                    if (!Cast.Bounces)
                        break;

                    // diagonals are big trouble!
                    var Offset = DirectionSupport.AsOffset(NextDirection);
                    // An orthogonal beam reverses and steps back off the blocked square, or reuses
                    // the current square when there is no next square.
                    if (Offset.X == 0 || Offset.Y == 0)
                    {
                        NextDirection = DirectionSupport.Reverse(NextDirection);
                        NextSquare = NextSquare != null ? NextSquare.Adjacent(NextDirection) : Square;
                    }
                    else
                    {
                        // For a diagonal, the two orthogonal neighbours decide the bounce. When
                        // both or neither are blocked, the beam reverses. When only the horizontal
                        // one is blocked, it deflects into the vertical neighbour, and the reverse
                        // case goes into the horizontal one. For example, a beam moving north-east
                        // with a wall to the east continues into the square to the north.
                        var XSquare = Square.Adjacent(new Offset(Offset.X, 0));
                        var YSquare = Square.Adjacent(new Offset(0, Offset.Y));
                        // this direction is actually opposite to what NW really should be.
                        var XFail = IsFailedAccess(XSquare);
                        var YFail = IsFailedAccess(YSquare);
                        if (XFail == YFail)
                        {
                            NextDirection = DirectionSupport.Reverse(NextDirection);
                            NextSquare = NextSquare != null ? NextSquare.Adjacent(NextDirection) : Square;
                        }
                        else if (XFail)
                        {
                            NextDirection = DirectionSupport.Deflect(NextDirection, false);
                            NextSquare = YSquare;
                        }
                        else if (YFail)
                        {
                            NextDirection = DirectionSupport.Deflect(NextDirection, true);
                            NextSquare = XSquare;
                        }
                    }
                }

                // Even penetrating casts stop at permanent walls, and a missing square ends the
                // beam.
                if (NextSquare == null || (Cast.Penetrates && NextSquare.Wall != null && NextSquare.Wall.IsPermanent()))
                    break;

                // A reflective occupant turns the beam back without its square being yielded, and
                // that step is still counted.
                if (Cast.Reflects && NextSquare.Character != null && PropertyLookup.Reflective.Found(GetPropertySet(NextSquare.Character)))
                    NextDirection = DirectionSupport.Reverse(NextDirection);
                else
                {
                    Result.Square = NextSquare;
                    Result.Direction = NextDirection;

                    yield return Result;
                }
            }
        }
        /// <summary>
        /// Only actors keep conduct counters, so the count is ignored for null characters and for
        /// characters that are not actors.
        /// </summary>
        internal void ConductCount(Character Character, Func<Conduct, Counter> CounterFunction)
        {
            if (Character != null)
            {
                var Actor = GetActor(Character);
                if (Actor != null)
                    CounterFunction(Actor.Conduct).Increment();
            }
        }
        /// <summary>
        /// When the new item has no storage, the contents are first placed on the square. A porter
        /// is released when the new item has no confinement. The asset always ends up as a mundane
        /// instance of the target item.
        /// </summary>
        internal void ConvertAsset(Square Square, Character Character, Asset ThisAsset, Item TargetItem)
        {
            if (ThisAsset.Container != null && TargetItem.Storage == null)
            {
                foreach (var Asset in ThisAsset.Container.Stash.RemoveAll())
                    PlaceAsset(Character, Square, Asset, false);
            }

            if (ThisAsset.IsPorter() && !TargetItem.Confinement)
                ReleaseAsset(ThisAsset, Square, false);

            ThisAsset.Convert(TargetItem, Manifest.Sanctities.Mundane);
        }
        /// <summary>
        /// Each call strips one layer, in priority order: the alias, then a sanctity other than
        /// uncursed, then the enchantment, the charges, a downgrade to a lesser item, and finally a
        /// polymorph on the held character. A cursed +2 asset with an alias needs three calls to
        /// lose the alias, the curse and the enchantment.
        /// </summary>
        internal void ResetAsset(Square Square, Character Character, Asset ThisAsset)
        {
            if (ThisAsset.Alias != null)
                ThisAsset.SetAlias(null);
            else if (!ThisAsset.IsUncursed())
                ThisAsset.SetSanctity(Manifest.Sanctities.Mundane);
            else if (ThisAsset.Enchantment is Modifier ThisEnchantment && ThisEnchantment != Modifier.Zero)
                ThisAsset.SetEnchantment(Modifier.Zero);
            else if (ThisAsset.Charges is Charges ThisCharge && ThisCharge.Remaining > 0)
                ThisCharge.Remaining = 0;
            else if (ThisAsset.Item.DowngradeItem != null)
                ConvertAsset(Square, Character, ThisAsset, ThisAsset.Item.DowngradeItem);
            else if (ThisAsset.Character != null && ThisAsset.Character.IsPolymorphed())
            {
                // Don't revert if the corpse is corrupt and can drop a corpse with polymorph being the corpse.
                if (!ThisAsset.IsCorpse() || ThisAsset.Character.Entity.MayDropCorpse())
                {
                    // The weight is recalculated after the held character returns to its own form.
                    UnpolymorphCharacter(ThisAsset.Character, true);
                    ThisAsset.ResetCalculatedWeight();
                }
            }
        }
    }
}
