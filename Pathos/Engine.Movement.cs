/*
 * Movement and terrain rules for the engine: whether a square can be entered, moved into or
 * swapped onto, and how boulders, walls, fixtures, traps and hidden things react to characters.
 * Each movement action follows the same pattern. It takes a delay, marks the actor busy, and picks
 * a target square with CanEnter or CanMove. It then either shows a blocked caption through
 * OperatingCharacter or moves the actor with a Story-animated helper, followed by AutoPickup. Map
 * changes go through Generator, visuals and sounds through Story, and messages through Journal.
 * All of these read and change the Square's Character, Boulder, Trap, Door, Wall and Fixture
 * fields.
 */
using Inv;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// The character (or, with none given, anyone) can stand on the square: it is not void, holds
        /// no boulder or other character, and needs phasing only for one that can phase.
        /// </summary>
        internal bool CanEnter(Square Square, Character Character = null, PropertySet PropertySet = null)
        {
            // The square's own occupant does not block it, so a character's current square counts
            // as enterable for that character. With no character given, any occupant blocks.
            if (Square == null || Square.IsVoid() || Square.Boulder != null || (Square.Character != null && Square.Character != Character))
                return false;

            // The property set is looked up only for a square that needs phasing. Without a
            // character such a square is always refused.
            return !Square.RequiresPhasing() || (Character != null && PropertyLookup.Passthrough.Found(PropertySet ?? GetPropertySet(Character)));
        }
        /// <summary>
        /// CanEnter from the character's square, without squeezing diagonally past a doorway or
        /// between walls.
        /// </summary>
        internal bool CanMove(Square Square, Character Character, PropertySet PropertySet = null)
        {
            // A character with no square yet is not held to the diagonal rule below.
            var FromSquare = Character.Square;

            // The squeeze rule applies only to an adjacent target, where the step's direction must
            // be interactable from the character's square. A square two away, such as a jump's
            // landing, skips it. Phasing overrides the rule.
            return CanEnter(Square, Character, PropertySet) && (FromSquare == null || !FromSquare.IsAdjacent(Square) || FromSquare.IsInteractable(FromSquare.AsDirection(Square)) || PropertyLookup.Passthrough.Found(PropertySet ?? GetPropertySet(Character)));
        }
        /// <summary>
        /// Adjacency is not checked here. Only the direction from the character's square to the
        /// other's square must be interactable.
        /// </summary>
        internal bool CanSwap(Character Character, PropertySet PropertySet, Character Other, PropertySet OtherSet)
        {
            // Phasing is checked both ways: each side must be able to phase if the other is in a
            // phasing state. Mounted, ridden, worm-bearing or engulfing characters are never
            // swapped.
            return !IsHostile(Character, Other) && IsMobile(Other) && Other.Steed == null && Other.Rider == null && Other.Worm == null && !Other.IsEngulfing()
                && (!Other.IsPassthrough() || PropertyLookup.Passthrough.Found(PropertySet)) && (!Character.IsPassthrough() || PropertyLookup.Passthrough.Found(OtherSet))
                && Character.Square.IsInteractable(Character.Square.AsDirection(Other.Square));
        }
        /// <summary>
        /// A loose boulder rolls on when the square beyond it, away from the character, is open.
        /// </summary>
        internal bool CanPushBoulder(Square Square, Character Character, PropertySet PropertySet)
        {
            // A rigid boulder never moves, whatever lies beyond it.
            var Boulder = Square.Boulder;
            if (Boulder == null || Boulder.Rigid)
                return false;

            // The push continues in the direction from the pusher to the boulder. For example, a
            // pusher west of the boulder sends it east.
            var Direction = Character.Square.AsDirection(Square);
            var NextSquare = Square.Adjacent(Direction);

            // Both steps, from pusher to boulder and from boulder onward, must be interactable.
            // CanEnter without a character rejects any occupant or a square that needs phasing. A
            // square with items also stops the boulder.
            return NextSquare != null && Character.Square.IsInteractable(Direction) && Square.IsInteractable(Direction) && CanEnter(NextSquare) && !NextSquare.HasAssets();
        }
        /// <summary>
        /// A boulder rolling onto a trap fills the trap's hole (both go) or crushes the device.
        /// </summary>
        internal void MoveBoulder(Character Character, Square FromSquare, Square ToSquare, Boulder Boulder)
        {
            // The boulder is moved before the trap check, so the trap rule sees it on the
            // destination. ToSquare is read null-tolerantly.
            Boulder.Move(FromSquare, ToSquare);

            var Trap = ToSquare?.Trap;
            if (Trap != null && (Trap.Device.BoulderRemoval || Trap.Device.CrushedByBoulder))
            {
                // Both kinds of trap are removed. Only a hole-filling device also takes the
                // boulder away with it.
                Generator.RemoveTrap(ToSquare);

                if (Trap.Device.BoulderRemoval)
                    Generator.RemoveBoulder(ToSquare);

                // Messages go only to a known mover. A boulder moved with no character changes the
                // trap silently.
                if (Character != null)
                {
                    if (Trap.Device.BoulderRemoval)
                        Journal.FillWithBoulder(Character, Boulder, Trap.Device);
                    else
                        Journal.CrushWithBoulder(Character, Boulder, Trap.Device);
                }
            }
        }
        /// <summary>
        /// A prisoner's belongings fall out; its corpse too when DropCorpses, and its death counts for
        /// the breaker when CountKill.
        /// </summary>
        internal void BreakBoulder(Character Character, Square Square, bool DropCorpses, bool CountKill)
        {
            var Boulder = Square.Boulder;
            if (Boulder == null)
                return;

            // The boulder is removed before its prisoner's things are landed, so they fall onto a
            // square without it.
            Generator.RemoveBoulder(Square);

            Story.Emitting(Square, Boulder.GetSonic(), 10, false, false);
            Story.Revealing(Delay.HalfSecond, Square, Boulder.GetGlyph(), Colour.Black);

            if (Character != null)
                Journal.DisintegrateBoulder(Character, Boulder);

            var Prisoner = Boulder.Prisoner;
            if (Prisoner != null)
            {
                foreach (var Asset in Prisoner.Inventory.RemoveAllAssets())
                    LandAsset(Character, Square, Asset, true);

                // The corpse is created for the prisoner's entity, and only when that entity may
                // drop one.
                if (DropCorpses && Prisoner.GetEntity().MayDropCorpse())
                    LandAsset(Character, Square, Generator.CreateAsset(Square, Prisoner.GetEntity().Corpse.Item, 1, Prisoner, null), true);

                // DefeatCharacter runs with the breaker as the one credited, which may be null
                // when no character broke it.
                if (CountKill)
                    DefeatCharacter(Character, Prisoner);
            }
        }

        /// <summary>
        /// Appears on the farthest enterable square up to four along the direction.
        /// </summary>
        internal void BlinkCharacter(Character Character, Direction Direction)
        {
            // The delay is taken and the actor made busy before the outcome, so a blocked blink
            // still costs its turn.
            var Delay = GetMoveDelay(Character);
            var BlinkDirection = AimDirection(Character, Direction);

            SetBusy(Character, Delay);

            // The path between squares is not checked, so a blink can pass walls. For example, if
            // squares 1 and 2 are open, 3 is a wall and 4 is open, the actor lands on 4. Off-map
            // squares are null, and CanEnter rejects them.
            var BlinkSquare = Enumerable.Range(1, 4).Select(D => Character.Square.Adjacent(BlinkDirection, D)).LastOrDefault(S => CanEnter(S, Character));
            if (BlinkSquare == null)
            {
                OperatingCharacter(Character, BlinkDirection, Delay);
                Story.Caption(Character.Square, Colour.White, Literal.BLOCKED);
            }
            else
            {
                BlinkingCharacter(Character, BlinkSquare, Delay);
                Story.FadingIn(Delay, Character);
                AutoPickup(Character);
            }
        }
        /// <summary>
        /// Leaps two squares, or one when the second is blocked, over anything that does not stop it.
        /// </summary>
        internal void JumpCharacter(Character Character, Direction Direction)
        {
            var Delay = GetMoveDelay(Character);
            var JumpDirection = AimDirection(Character, Direction);

            SetBusy(Character, Delay);

            // The square jumped over may hold a creature or boulder but must not be a failed
            // access, such as a solid wall or a shut door.
            var OverSquare = Character.Square.Adjacent(JumpDirection);
            // The two-square landing uses CanMove. Because that square is not adjacent, the
            // diagonal squeeze rule does not apply to it. The fallback single step does apply it.
            // A null square fails inside CanEnter before any adjacency test runs.
            var JumpSquare = OverSquare != null && !IsFailedAccess(OverSquare) && CanMove(OverSquare.Adjacent(JumpDirection), Character) ? OverSquare.Adjacent(JumpDirection) : CanMove(OverSquare, Character) ? OverSquare : null;
            if (JumpSquare == null)
            {
                OperatingCharacter(Character, JumpDirection, Delay);
                Story.Caption(Character.Square, Colour.White, Literal.BLOCKED);
            }
            else
            {
                Story.Emitting(Character.Square, Manifest.Jumping.Sonic, 5, false, false);
                FlingingCharacter(Character, JumpSquare, Delay);
                AutoPickup(Character);
            }
        }
        /// <summary>
        /// Moves a square, squeezing under a shut door to the square beyond it.
        /// </summary>
        internal void SlideCharacter(Character Character, Direction Direction)
        {
            var Delay = GetMoveDelay(Character);
            var SlideDirection = AimDirection(Character, Direction);

            SetBusy(Character, Delay);

            var SlideSquare = Character.Square.Adjacent(SlideDirection);
            // Only one shut door is skipped, and the actor never stands on the door square itself.
            if (SlideSquare?.Door != null && SlideSquare.Door.IsClosed)
                SlideSquare = SlideSquare.Adjacent(SlideDirection);

            // CanEnter is used rather than CanMove, so a slide can cut diagonally past doorways.
            if (!CanEnter(SlideSquare, Character))
            {
                OperatingCharacter(Character, SlideDirection, Delay);
                Story.Caption(Character.Square, Colour.White, Literal.BLOCKED);
            }
            else
            {
                SlidingCharacter(Character, SlideSquare, Delay);
                AutoPickup(Character);
            }
        }
        /// <summary>
        /// Reaches along the direction, up to ten squares, for the examined thing: an item is fetched
        /// to the character's square, and a creature or boulder is pushed one square further away.
        /// </summary>
        internal void TelekinesisCharacter(Character Character, Direction Direction, Examine Examine)
        {
            var Delay = GetActionDelay(Character);

            // The turn is spent and the operating animation shown before the search, even when the
            // attempt fizzles.
            SetBusy(Character, Delay);
            OperatingCharacter(Character, Direction, Delay);

            // Holds matches whichever of asset, character or boulder the examined thing names.
            bool Holds(Square Square) => (Examine.Asset != null && Square.HasAsset(Examine.Asset)) || (Examine.Character != null && Square.Character == Examine.Character) || (Examine.Boulder != null && Square.Boulder == Examine.Boulder);

            // The scan stops at the map edge but not at walls or doors. The first square within
            // ten that holds the target wins.
            var Square = Enumerable.Range(1, 10).Select(D => Character.Square.Adjacent(Direction, D)).TakeWhile(S => S != null).FirstOrDefault(Holds);
            var BeyondSquare = Square?.Adjacent(Direction);

            // An item takes priority. It is taken off its square and landed on the caster's square
            // wherever it was found.
            if (Square != null && Examine.Asset != null)
            {
                Square.RemoveAsset(Examine.Asset);
                Story.Projecting(Delay, Square, Character.Square, Examine.Asset);
                LandAsset(Character, Character.Square, Examine.Asset);
            }
            else if (Square != null && Examine.Character != null && CanMove(BeyondSquare, Examine.Character))
            {
                // Pushing a creature makes it hostile and costs it the same delay as the caster.
                MakeHostile(Character, Examine.Character);
                SetBusy(Examine.Character, Delay);
                FlingingCharacter(Examine.Character, BeyondSquare, Delay);
            }
            else if (Square != null && Examine.Boulder != null && CanEnter(BeyondSquare) && !BeyondSquare.HasAssets())
            {
                MoveBoulder(Character, Square, BeyondSquare, Examine.Boulder);
                Story.Emitting(BeyondSquare, Examine.Boulder.GetSonic(), 20);
                Story.Rolling(Delay, null, BeyondSquare, Examine.Boulder, Direction);
            }
            else
            {
                // Fizzling covers every failure: nothing found, or no room to push.
                FizzleCharacter(Character);
            }
        }
        /// <summary>
        /// The rider steps off onto the square, leaving the steed on its own.
        /// </summary>
        internal void Dismount(Character Character, Square Square, Delay Delay)
        {
            // The steed and its square are read before Character.Dismount, so both are at hand
            // after it.
            var Steed = Character.Steed;
            var SteedSquare = Steed.Square;

            Character.Dismount();
            SetBusy(Character, Delay);
            // The rider's move is animated in the direction from the steed's square to the chosen
            // square.
            MovingCharacter(Character, Square, SteedSquare.AsDirection(Square), Delay);

            // Once the rider has moved off it, the steed's square is given back to the steed as
            // its occupant.
            SteedSquare.Character = Steed;
        }
        /// <summary>
        /// A forced dismount onto the nearest enterable square; with none the rider stays on.
        /// </summary>
        internal void Dismount(Character Character)
        {
            // Any enterable square within ten rings is accepted, including diagonal ones.
            var Square = ConcentricFindSquare(Character.Square, 10, S => CanEnter(S, Character));
            if (Square != null)
                Dismount(Character, Square, GetActionDelay(Character));
        }
        /// <summary>
        /// A character left inside a wall or shut door without the means to phase is thrown out to the
        /// nearest square it can stand on, which takes its turn.
        /// </summary>
        internal bool CheckEjection(Character Character, PropertySet PropertySet)
        {
            // Nothing happens to a character that is not in a phasing state, or that still has the
            // means to phase.
            if (!Character.IsPassthrough() || PropertyLookup.Passthrough.Found(PropertySet))
                return false;

            // With no free square within ten, the character stays where it is and false is
            // returned, the same as when no ejection was needed.
            var EjectSquare = ConcentricFindSquare(Character.Square, 10, S => CanEnter(S, Character, PropertySet));
            if (EjectSquare == null)
                return false;

            // The eviction spends a move delay, which is why a true result means the turn is
            // taken.
            var Delay = GetMoveDelay(Character);
            SetBusy(Character, Delay);
            FlingingCharacter(Character, EjectSquare, Delay);

            return true;
        }
        internal bool IsTrappedButCanEscape(Character Character)
        {
            // A trap met underground is never escapable here. Otherwise the character escapes by
            // having any of the holding trap's escape properties.
            return Character.IsTrapped() && !Character.IsTrappedUnderground() && GetPropertySet(Character).ContainsAny(Character.GetStuck().HeldSquare.Trap.Device.EscapeProperties);
        }
        /// <summary>
        /// Beams and casts stop here: off the map, no floor, a solid wall or a shut or secret door.
        /// </summary>
        internal bool IsFailedAccess(Square Square)
        {
            // An illusionary wall lets beams pass. A secret door blocks even when it is open.
            return Square == null || Square.Floor == null || (Square.Wall != null && !Square.Wall.IsIllusionary()) || (Square.Door != null && (Square.Door.IsClosed || Square.Door.Secret));
        }

        /// <summary>
        /// The wall's barrier leaves its underlay as floor, and the square joins a zone.
        /// </summary>
        internal void RemoveWall(Square Square, Delay Delay)
        {
            var Wall = Square.Wall;
            if (Wall == null)
                return;

            Story.Revealing(Delay, Square, Wall.Glyph, Colour.Black);

            // A missing floor is supplied from the barrier's underlay before the wall goes, so the
            // square is never left without floor.
            if (Square.Floor == null)
                Generator.PlaceFloor(Square, Wall.Barrier.Underlay);

            Generator.RemoveWall(Square);
            // The zone is forced first. The neighbouring void and walls within one square are then
            // repaired so the shapes around the opening are redrawn.
            ForceZone(Square);

            var Region = Square.SurroundingRegion(1);
            Generator.RepairVoid(Square.Map, Region);
            Generator.RepairWalls(Square.Map, Region);
        }
        /// <summary>
        /// Its contents fall out and the feature's destruction effects go off.
        /// </summary>
        internal void DestroyFixture(Square SourceSquare, Character SourceCharacter, Square TargetSquare, Character TargetCharacter, Delay Delay)
        {
            var Fixture = TargetSquare.Fixture;
            if (Fixture == null)
                return;

            // The message is sent before anything is removed, while the fixture is still on the
            // square.
            if (SourceCharacter != null)
                Journal.BreakFixture(SourceCharacter, Fixture);

            Story.Emitting(TargetSquare, Fixture.Feature.Sonic, 10, false, false);
            Story.Revealing(Delay, TargetSquare, Fixture.Glyph, Colour.Black);

            if (Fixture.Container != null)
            {
                // Contents land on the target square before the fixture is removed, so nothing is
                // lost with it.
                foreach (var Asset in Fixture.Container.Stash.RemoveAll())
                    LandAsset(SourceCharacter, TargetSquare, Asset, true);
            }

            Generator.RemoveFixture(TargetSquare);

            var Feature = Fixture.Feature;
            // The interaction keeps the fixture object after its removal. It is the source of the
            // destruction effects.
            var Interaction = new Interaction(SourceSquare, SourceCharacter, null, Fixture, TargetSquare, TargetCharacter, null);
            // Exactly one carrier is used: an explosion if the feature has one, otherwise a
            // strike, otherwise the effects alone. The same effect list goes with each.
            if (Feature.DestroyExplosion != null)
                ApplyExplosion(Interaction, Delay, Feature.DestroyExplosion, 10, Feature.DestroyApply.Effects);
            else if (Feature.DestroyStrike != null)
                ApplyStrike(Interaction, Delay, Feature.DestroyStrike, 10, Feature.DestroyApply.Effects);
            else
                ApplyEffects(Interaction, Feature.DestroyApply.Effects);
        }

        internal void PlaceTrap(Square Square, Character Character, Device Device, bool Revealed)
        {
            // A null device places nothing.
            if (Device != null)
                Generator.PlaceTrap(Square, Device, Revealed);
        }
        /// <summary>
        /// An ordinary trigger, with no asset and not deliberate, so escape properties still apply.
        /// </summary>
        internal void TrapSquare(Character Character, Square Square) => TrapSquare(Character, Square, null, false);
        /// <summary>
        /// Sets off the trap on the square against whoever stands there (or an asset dropped on it).
        /// The occupant's escape properties avoid it unless the trap is set off on purpose. Each
        /// trigger uses one of the trap's charges, and an exhausted trap is gone.
        /// </summary>
        internal void TrapSquare(Character Character, Square Square, Asset Asset, bool Deliberate)
        {
            var Trap = Square.Trap;
            if (Trap == null)
                return;

            var Device = Trap.Device;
            var Victim = Square.Character;
            // The escape check only protects an occupant on a non-deliberate trigger. An unescaped
            // trap is always revealed from here on.
            if (Victim != null && !Deliberate && GetPropertySet(Victim).ContainsAny(Device.EscapeProperties))
                return;

            Trap.SetRevealed(true);
            Trap.Trigger();

            Story.Emitting(Square, Device.TriggerSonic, Device.Audibility, false, false);
            Story.Revealing(Delay.HalfSecond, Square, Device.Glyph, Colour.Red);

            if (Victim != null)
            {
                Journal.TriggerTrap(Victim, Device);
                ActorInterrupt(Victim);
            }

            // The trigger sequence runs for the character who set it off, or else for the victim.
            if (Trap.TriggerSequence != null)
                ExecuteSequence(Character ?? Victim, Trap.TriggerSequence);

            var Interaction = new Interaction(Square, Character, Asset, null, Square, Victim, Asset, Device.Name);

            if (Device.Explosion != null)
                ApplyExplosion(Interaction, Delay.HalfSecond, Device.Explosion, Device.Audibility, Device.TriggerApply.Effects);
            else if (Device.Strike != null)
                ApplyStrike(Interaction, Delay.HalfSecond, Device.Strike, Device.Audibility, Device.TriggerApply.Effects);
            else
                ApplyEffects(Interaction, Device.TriggerApply.Effects);

            // Dropping a boulder takes priority over missiles, and only happens when the square
            // has no boulder already.
            if (Device.MissileBlock != null && Square.Boulder == null)
            {
                Generator.PlaceBoulder(Square, Device.MissileBlock);
                ImpactBoulder(Square, Character, Victim, Device.Difficulty, Device.Audibility, Device.Name);
            }
            else if (ProbabilitySupport.ToProbability(Device.Missiles, M => M.Frequency).GetRandomOrNull() is Missile Missile)
            {
                var MissileAsset = Generator.CreateAsset(Square, Missile.Item, 1, null, null);

                if (Victim != null && !Victim.Deceased)
                {
                    // The device's difficulty stands for the attacker's skill against the victim's
                    // defence for the missile's damage type.
                    var AttackResult = AttackRoll(Device.Difficulty, GetDefenceClass(Victim, MissileAsset.Item.Weapon?.DamageType), Manifest.Qualifications.First);
                    // Damage uses the weapon's element, falling back to the element of the
                    // missile's material.
                    if (AttackResult.Hit)
                        ImpactCharacter(Interaction, DamageCheck(Victim, MissileAsset.Item.Weapon?.DamageElement ?? MissileAsset.GetMaterial().Element, AttackResult.Damage(MissileAsset.DamageDice())), Delay.HalfSecond);
                }

                // The missile lands on the square whether it hit, missed or had no victim.
                LandAsset(Character, Square, MissileAsset, true);
            }

            // Sticking and descent need the victim still alive and still on this square, since the
            // effects above may have killed or moved it.
            if (Victim != null && !Victim.Deceased && Victim.Square == Square)
            {
                if (Device.StuckDice != null)
                    Victim.SetStuck(RandomSupport.Roll(Device.StuckDice.Value));

                if (Device.Descent && Square.Map.Level != null)
                {
                    // Descent goes to the next level index of the same site. If that level or a
                    // landing square is missing, the victim stays.
                    var DescentLevel = Square.Map.Level.Site.GetLevel(Square.Map.Level.Index + 1);
                    var DescentSquare = DescentLevel != null ? RandomTeleportCharacterSquare(DescentLevel.Map, null, Victim) : null;
                    if (DescentSquare != null)
                        TeleportCharacter(Victim, DescentSquare);
                }
            }

            // The trap is exhausted only if it is still this square's trap, since the effects may
            // already have replaced or removed it.
            if (Trap.Triggered <= 0 && Square.Trap == Trap)
            {
                ApplyEffects(Interaction, Device.ExhaustApply.Effects);
                Square.SetTrap(null);
            }
        }
        internal Delay GetTrapDelay(Character Character, Device Device)
        {
            // An unskilled character takes twice the action delay.
            return GetActionDelay(Character) * (Character.GetQualification(Device.UntrapSkill) != null ? 1 : 2);
        }
        /// <summary>
        /// Ten in twenty, less the device difficulty, plus the attribute rank and twice the skill
        /// index (-1 when unskilled).
        /// </summary>
        internal Chance OperateTrapChance(Character Character, Device Device)
        {
            // For example, a difficulty of 4, a rank of +1 and a skill index of 1 give 10 - 4 + 1
            // + 2 = 9. An unskilled character has -2 from the skill term instead.
            var Score = 10 - Device.Difficulty + (Device.UntrapAttribute != null ? Character.GetActiveForm(false)[Device.UntrapAttribute].GetModifier().GetRank() : 0) + 2 * (Character.GetQualification(Device.UntrapSkill)?.Index ?? -1);

            // The clamp to 1..19 keeps every attempt both possible and fallible: a score of 9
            // means 9 in 20.
            return Chance.Of(Math.Clamp(Score, 1, 19), 20);
        }
        internal void RevealTrap(Character Character, Square Square)
        {
            var Trap = Square.Trap;
            Trap.SetRevealed(true);
            Story.Revealing(Delay.HalfSecond, Square, Trap.Device.Glyph, Colour.Red);

            // Revealing a manually disarmable trap practises its untrap skill, including when a
            // search finds it.
            if (Character != null && Trap.Device.ManualUntrap)
                ImproveCompetency(Character, Trap.Device.UntrapSkill, false);
        }
        internal void RevealDoorTrap(Square Square)
        {
            // The door and its trap must exist, since there is no null check here.
            Square.Door.Trap.SetRevealed(true);
            Story.Revealing(Delay.HalfSecond, Square, Square.Door.Trap.Device.Glyph, Colour.Red);
        }
        internal void RevealContainerTrap(Square Square, Asset Asset)
        {
            // The asset must have a trapped container, since there is no null check here.
            Asset.Container.Trap.SetRevealed(true);
            Story.Revealing(Delay.HalfSecond, Square, Asset.Container.Trap.Device.Glyph, Colour.Red);
        }
        internal void RevealDoor(Square Square, Delay Delay)
        {
            Generator.RevealDoor(Square);
            Story.Revealing(Delay, Square, Square.Door.Glyph, Colour.Gold);
        }
        /// <summary>
        /// A searcher finds what the square hides with a chance of (10 + the searching attribute rank
        /// + twice the searching skill index) in twenty; a find practises the skill.
        /// </summary>
        internal bool SearchSquare(Character Character, Square Square)
        {
            var Searching = Manifest.Searching;
            // For example, rank 0 and no skill give 10 + 0 - 2 = 8, so 8 in 20. The clamp reaches
            // 20, so a high score makes a search certain, unlike disarming.
            var Score = 10 + Character.GetActiveForm(false)[Searching.Attribute].GetModifier().GetRank() + 2 * (Character.GetQualification(Searching.Skill)?.Index ?? -1);
            // A failed roll returns at once, with no delay, caption or practice.
            if (!RandomSupport.Hit(Chance.Of(Math.Clamp(Score, 1, 20), 20)))
                return false;

            var Result = false;
            var Delay = GetActionDelay(Character);

            // One successful roll finds every hidden thing on the square together.
            if (Square.Wall != null && Square.Wall.IsIllusionary())
            {
                RemoveWall(Square, Delay);
                Result = true;
            }

            if (Square.Door != null && Square.Door.Secret)
            {
                RevealDoor(Square, Delay);
                Story.Caption(Square, Colour.White, Literal.DOOR);
                Result = true;
            }

            if (Square.Door?.Trap != null && !Square.Door.Trap.Revealed)
            {
                RevealDoorTrap(Square);
                Story.Caption(Square, Colour.White, Literal.TRAP);
                Result = true;
            }

            if (Square.Trap != null && !Square.Trap.Revealed)
            {
                RevealTrap(Character, Square);
                Story.Caption(Square, Colour.White, Literal.TRAP);
                Result = true;
            }

            // The list is copied first because revealing works on each container while the
            // square's assets are being listed.
            foreach (var Asset in Square.GetAssets().Where(A => A.Container != null && A.Container.Trapped && !A.Container.Trap.Revealed).ToArray())
            {
                RevealContainerTrap(Square, Asset);
                Story.Caption(Square, Colour.White, Literal.TRAP);
                Result = true;
            }

            // The searcher never reveals itself.
            if (Square.Character != null && Square.Character != Character && Square.Character.IsConcealed())
            {
                RevealCharacter(Square.Character);
                Result = true;
            }

            // Practice is one point and only on a find. A found trap may also practise the untrap
            // skill through RevealTrap.
            if (Result)
                ImproveCompetency(Character, Searching.Skill, false);

            return Result;
        }
    }
}
