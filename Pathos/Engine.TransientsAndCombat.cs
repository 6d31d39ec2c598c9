/*
 * Picks teleport destinations, turns characters friendly or hostile, and keeps karma and nutrition
 * scores. It also adds and removes timed properties, resolves attack and damage rolls and
 * retaliations, performs kicks, springs door and container traps, and lets porter occupants out.
 * Most methods compare property sets taken from GetPropertySet before and after a change, and they
 * report through Journal for messages and Story for captions, sounds and symbols. Hits pass from
 * ImpactCharacter to StrikeCharacter, then back to RetaliationCharacter with the interaction
 * reversed. An unprovoked attack passes from MakeHostile to KarmaCharacter, where KarmaReward adds
 * to the penalty. Kick calls AimDirection, NutritionAtWillCost and MakeHostile in that order.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Inv;
using Inv.Support;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// Returns null when no zone qualifies; otherwise returns a random enterable square in a
        /// random qualifying zone. Each zone is tested for at least one square the character can
        /// enter, so the second pick at the next step will find one.
        /// </summary>
        internal Square RandomTeleportCharacterSquare(Map Map, Square FromSquare, Character Character)
        {
            // The difficulty cap is the highest difficulty around the starting square plus 5, so a
            // start at difficulty 7 allows zones up to 12. With no starting square there is no cap
            // and every zone on the map is a candidate.
            var FromDifficulty = FromSquare != null ? Generator.MaximumDifficulty(FromSquare) + 5 : (int?)null;

            // Zones come from within 30 squares of the starting square, with duplicates removed so
            // each zone has one chance. Without a starting square they come from the whole map.
            // Access-restricted zones are always excluded.
            var Zone = (FromSquare?.GetVicinityZones(30).Distinct() ?? Map.Zones).Where(Z => !Z.IsAccessRestricted() && (!FromDifficulty.HasValue || FromDifficulty.Value >= Z.GetDifficulty()) && Z.Squares.Any(C => CanEnter(C, Character))).GetRandomOrNull();
            if (Zone == null)
                return null;

            var Square = Zone.Squares.Where(S => CanEnter(S, Character)).GetRandomOrNull();
            if (Square == null)
                return null;

            return Square;
        }
        internal Square RandomTeleportAssetSquare(Map Map, Asset Asset)
        {
            // Prefers a random other map on the same level and falls back to the current map when
            // the level has no other maps or the map has no level.
            var TeleportMap = Map.Level != null ? Map.Level.GetMaps().Except(Map).GetRandomOrNull() ?? Map : Map;

            // The zone must hold at least one unobstructed square, so the square pick below only
            // returns null if the map has no such zone at all.
            var Zone = TeleportMap.Zones.Where(Z => Z.Squares.Any(C => !C.IsObstructed(false))).GetRandomOrNull();
            if (Zone == null)
                return null;

            var Square = Zone.Squares.Where(S => !S.IsObstructed(false)).GetRandomOrNull();
            if (Square == null)
                return null;

            return Square;
        }
        internal void RevealCharacter(Character Character)
        {
            Character.SetConcealed(null);
        }
        /// <summary>
        /// Turns the target neutral toward the player, along with its neutral party leader and
        /// allies, and then binds the target to the source's party for Duration, starting at the
        /// current clock.
        /// </summary>
        internal void MakeFriendly(Character SourceCharacter, Character TargetCharacter, Delay Duration)
        {
            void ExecuteFriendly(Character Friendly)
            {
                // Runs the TurnedFriendly script only for a character that is still alive and has
                // a script.
                Generator.NeutraliseCharacter(Friendly, true);

                if (!Friendly.Deceased && Friendly.Script != null)
                    ExecuteSequence(Friendly, Friendly.Script.TurnedFriendly.Sequence);
            }

            ExecuteFriendly(TargetCharacter);

            // The leader is converted only if it is a different character, still neutral and not
            // an actor. Allies other than the target are converted only if they are still neutral.
            if (TargetCharacter.Party != null)
            {
                var PartyLeader = TargetCharacter.Party.Leader;
                if (PartyLeader != null && PartyLeader != TargetCharacter && PartyLeader.Neutral && !IsActor(PartyLeader))
                    ExecuteFriendly(PartyLeader);

                foreach (var PartyAlly in TargetCharacter.Party.GetAllies())
                {
                    var AlliedCharacter = PartyAlly.Character;
                    if (AlliedCharacter != TargetCharacter && AlliedCharacter.Neutral)
                        ExecuteFriendly(AlliedCharacter);
                }
            }

            JoinParty(SourceCharacter, TargetCharacter, Adventure.Clock, Duration);
        }
        /// <summary>
        /// Handles the fallout when Attacker hits Defender. A player actor can't be made hostile,
        /// and an attack between two actors only reveals the defender. An unprovoked player-side
        /// attack on a neutral costs karma and turns the victim and its neutral party against the
        /// attacker.
        /// </summary>
        internal void MakeHostile(Character Attacker, Character Defender, bool Accidental = false)
        {
            var AttackerIsActor = IsActor(Attacker);
            var DefenderIsActor = IsActor(Defender);

            if (!AttackerIsActor || !DefenderIsActor)
            {
                IfActor(Defender, Actor => ActorInterrupt(Defender));

                // The null and self checks come after IfActor, so an actor defender is still
                // interrupted even when no hostility is applied.
                if (!DefenderIsActor && Attacker != null && Defender != null && Attacker != Defender) // you can't make a PC hostile.
                {
                    // Both flags count actors and anything allied to an actor, so an actor's pet
                    // attacking still counts as a player attack.
                    var PlayerAttacks = IsActorAllied(Attacker);
                    var DefenderProtected = IsActorAllied(Defender);

                    if (Defender.Neutral && PlayerAttacks)
                    {
                        // This is the light branch, costing 5 karma and leaving the defender
                        // neutral. It applies when any actor's class kind matches the defender, or
                        // when the defender is a protected ally hit by accident or by a non-actor.
                        if (Adventure.GetActors().Any(A => Defender.IsKindOf(A.Target.Class.Kind)) || (DefenderProtected && (Accidental || !AttackerIsActor)))
                        {
                            KarmaCharacter(Attacker, -5);
                        }
                        else
                        {
                            // An unprovoked attack starts at 50 karma. Hitting your own ally also
                            // dismisses it and adds its KarmaReward, so a level 9 ally struck by a
                            // level 5 attacker costs 50 + 30 = 80.
                            int KarmaPenalty = 50;

                            if (DefenderProtected)
                            {
                                DismissAlly(Defender);

                                KarmaPenalty += KarmaReward(Attacker, Defender);
                            }
                            else
                            {
                                ExclaimCharacter(Defender, false);
                            }

                            // Only deliberate attacks count as a conduct violation; accidental
                            // hits still cost karma.
                            if (!Accidental)
                                ConductCount(Attacker, C => C.Violations);

                            // A false argument reverses the friendly neutralisation done in
                            // MakeFriendly.
                            Generator.NeutraliseCharacter(Defender, false); // turn on defender.

                            KarmaCharacter(Attacker, -KarmaPenalty); // unprovoked attack.

                            if (Defender.Party != null)
                            {
                                var PartyLeader = Defender.Party.Leader;
                                if (PartyLeader != null && PartyLeader != Defender && PartyLeader.Neutral && !IsActor(PartyLeader))
                                    Generator.NeutraliseCharacter(PartyLeader, false);

                                foreach (var PartyAlly in Defender.Party.GetAllies())
                                {
                                    var AlliedCharacter = PartyAlly.Character;
                                    if (AlliedCharacter != Defender && AlliedCharacter.Neutral)
                                        Generator.NeutraliseCharacter(AlliedCharacter, false);
                                }
                            }
                        }
                    }
                }
            }

            // Any attack on a non-null defender ends its concealment, whichever branches ran.
            if (Defender != null)
                RevealCharacter(Defender);
        }
        internal void MakeHostile(Interaction Interaction, bool Accidental = false)
        {
            MakeHostile(Interaction.SourceCharacter, Interaction.TargetCharacter, Accidental);
        }
        internal void ExtendTransient(Character Extender, Character Character, Property Property, Dice DurationDice)
        {
            var TransientCharacter = Character;

            // A worm's tail segment carries no transients of its own, so the property goes on the
            // worm's head.
            if (TransientCharacter.IsWormTail())
                TransientCharacter = TransientCharacter.Worm.Head;

            var ParityElement = Property.ParityElement;
            var ImmunityResistCondition = PropertyLookup.ImmunityArray.Find(I => I.ConditionProperty == Property)?.ResistPropertyArray;

            // The property is refused when the character resists its parity element. It is also
            // refused when the character holds any property listed to resist this condition in the
            // immunity table.
            if ((ParityElement != null && CheckResistance(TransientCharacter, ParityElement)) || (ImmunityResistCondition != null && GetPropertySet(TransientCharacter).ContainsAny(ImmunityResistCondition)))
            {
                Story.Caption(TransientCharacter.Square, Colour.White, Literal.RESISTS);
            }
            else
            {
                // if the character doesn't currently have it, or doesn't have enough of it.
                if (!GetPropertySet(TransientCharacter).Contains(Property) || TransientCharacter.HasTransient(Property))
                {
                    // Duration is the dice roll times ten turns, so a roll of 3 extends the
                    // property by 30 turns. The if above skips properties the character has only
                    // from a permanent source.
                    var Delay = Pathos.Delay.FromTurns(RandomSupport.Roll(DurationDice) * 10);

                    ExtendTransient(Extender, TransientCharacter, Property, Delay);
                }
            }
        }
        internal void ExtendTransient(Character Extender, Character Character, Property Property, Delay Delay)
        {
            // Property sets are taken before and after the change, so the start message and
            // interrupt fire only when the property becomes newly active. Re-extending an active
            // transient stays silent.
            var BeforeProperties = GetPropertySet(Character);
            {
                Character.ExtendTransient(Property, Episode.FromDelay(Adventure.Clock, Delay)); // assumes it's already a transient property.
            }
            var AfterProperties = GetPropertySet(Character);

            // if it wasn't active before, but active now.
            if (!BeforeProperties.Contains(Property) && AfterProperties.Contains(Property))
            {
                // An interrupting property stops the actor's ongoing activity the moment it
                // starts.
                if (Property.TransientInterrupting)
                    ActorInterrupt(Character);

                Journal.StartTransient(Character, Property);
            }

            // Any property present before but gone after the extension is passed to
            // CheckLostProperty, so its loss is handled like a removal.
            var LostProperties = BeforeProperties.Except(AfterProperties);

            CheckLostProperty(Extender, Character, LostProperties);
        }
        internal void RemoveTransient(Character Remover, Character Character, Property Property)
        {
            // Characters without this property as a transient are left untouched. This includes
            // characters who have it permanently.
            if (Character.HasTransient(Property))
            {
                Character.RemoveTransient(Property);

                // The stop message is written only when no other source still grants the property.
                if (!GetPropertySet(Character).Contains(Property))
                {
                    Journal.StopTransient(Character, Property);

                    if (Property.CorporealPolymorphing)
                    {
                        var Properties = GetPropertySet(Character);

                        // Losing a polymorphing transient reverts the form only when no other
                        // polymorphing or stabilising property remains.
                        if (!PropertyLookup.CorporealPolymorphing.Found(Properties) && !PropertyLookup.CorporealStabilising.Found(Properties)) 
                            UnpolymorphCharacter(Character, false);
                    }

                    CheckLostProperty(Remover, Character, new PropertySet(new[] { Property }));
                }

                // This runs whenever a transient was removed, even if the property lives on from
                // another source. Removing the last unwanted transient can therefore end a rest
                // once life and mana are full.
                IfActor(Character, Actor =>
                {
                    // stop resting once fully healed.
                    if (Actor.Target.Resting && Character.GetLife().IsFull() && Character.GetMana().IsFull() && !Character.GetTransients().Any(T => T.Property.Unwanted))
                        Actor.Target.Interrupt();
                });
            }
        }
        /// <summary>
        /// Karma changes in revenants and zero changes are ignored. A negative change to an already
        /// negative score may trigger a random punishment. Shunned characters can only lose karma,
        /// and the score is clamped to plus or minus KarmaCapacity.
        /// </summary>
        internal void KarmaCharacter(Character Character, int ChangeScore)
        {
            if (Character.Revenant)
                return; // only living things can gain karma.

            if (ChangeScore == 0)
                return;

            // A poor character may be punished for further evil actions.
            if (Character.Karma.Score < 0 && ChangeScore < 0 && RandomSupport.Hit(Chance.Of(-ChangeScore, 100)))
            {
                // The punishment chance equals the loss out of 100, so losing 5 karma punishes 5%
                // of the time and losing 50 punishes half the time.
                PunishCharacter(Character, Manifest.Punishments.List.GetRandom());
            }

            // A shunned character cannot gain Karma.
            if (ChangeScore <= 0 || !Character.IsShunned())
            {
                var CurrentStanding = Character.Karma.Standing;

                // The sum is computed as a long so that adding a large change to the score cannot
                // overflow before the clamp.
                var NextScore = (long)Character.Karma.Score + ChangeScore;
                var KarmaCapacity = this.KarmaCapacity(Character); // highest you can climb.

                // With wisdom 16 the capacity is 1400, so a score of 1390 plus 50 is clamped to
                // 1400, and -1390 minus 50 becomes -1400.
                if (NextScore > KarmaCapacity)
                    NextScore = KarmaCapacity;
                else if (NextScore < -KarmaCapacity)
                    NextScore = -KarmaCapacity;

                var FinalScore = (int)NextScore;
                var FinalStanding = Manifest.Standings.Find(FinalScore);

                Character.Karma.Set(FinalStanding, FinalScore);

                // Messages and the gain or loss sound play only when the score crosses into a
                // different standing, not on every change.
                if (CurrentStanding != FinalStanding)
                {
                    Journal.StandingChanged(Character, FinalStanding);

                    Story.Emitting(Character.Square, ChangeScore > 0 ? Manifest.Praying.GainKarmaSonic : Manifest.Praying.LoseKarmaSonic);
                }
            }
        }
        internal int KarmaCapacity(Character Character)
        {
            // With wisdom 16, capacity is 16 * 25 + 1000 = 1400. KarmaCharacter uses it as the
            // limit in both directions.
            return Character.GetActiveForm()[Manifest.Attributes.wisdom].Score * 25 + 1000;
        }
        internal int KarmaReward(Character Attacker, Character Defender)
        {
            // Integer arithmetic gives a base of (level + 1) * 5 / 2, so a level 9 defender is
            // worth 25 and a level 4 defender is worth 12.
            var BaseKarma = (Defender.Level + 1) * 5 / 2;

            // With no attacker the defender is compared with itself, so the difference is 0 and
            // the base is returned unchanged.
            var LevelDifference = Defender.Level - (Attacker ?? Defender).Level;

            // it's harder for higher levelled players to gain and lose karma.
            if (LevelDifference > 20)
            {
                BaseKarma *= 2;
            }
            else if (LevelDifference < -20)
            {
                BaseKarma = 1;
            }
            else if (LevelDifference != 0)
            {
                // Each level of difference shifts the reward by 5% of the base, floored. A level 9
                // defender against a level 5 attacker gives 25 + 5 = 30. A level 5 defender
                // against a level 15 attacker gives 15 + floor(-7.5) = 7, and the result never
                // drops below 1.
                BaseKarma += (int)Math.Floor(BaseKarma * LevelDifference * 0.05f);

                if (BaseKarma <= 0)
                    BaseKarma = 1;
            }

            return BaseKarma;
        }
        internal void NutritionAtWillCost(Character Character, int NutritionCost)
        {
            var AtWillNutritionCost = NutritionCost;

            // Every multiplying property applies in turn, so a cost of 10 with two doubling
            // properties becomes 40 nutrition lost.
            foreach (var AtWillNutritionCostMultiplyingProperty in PropertyLookup.AtWillNutritionCostMultiplying.Scan(GetPropertySet(Character)))
                AtWillNutritionCost *= AtWillNutritionCostMultiplyingProperty.AtWillNutritionCostMultiplier;

            NutritionCharacter(Character, -AtWillNutritionCost);
        }
        internal void NutritionCharacter(Character Character, int ChangeScore)
        {
            // Characters that don't need food keep their nutrition fixed; a zero change is also
            // ignored.
            if (Character.IsInediate()) // nutrition for this character doesn't change.
                return;

            if (ChangeScore == 0)
                return;

            var CurrentAppetite = Character.Nutrition.Appetite;

            var NextScore = Character.Nutrition.Score + ChangeScore;

            // Capacity is constitution * 25 + 1000, so 1350 at constitution 14. Scores are clamped
            // to plus or minus that value.
            var NutritionCapacity = Character.GetActiveForm()[Manifest.Attributes.constitution].Score * 25 + 1000;

            if (NextScore < -NutritionCapacity)
            {
                NextScore = -NutritionCapacity;
            }
            else if (NextScore > NutritionCapacity)
            {
                // Overeating past capacity is reported and the excess is discarded.
                Journal.NutritionWasted(Character);
                NextScore = NutritionCapacity;
            }

            // The appetite band is looked up from the clamped score, and messages fire only when
            // the band changes.
            var NextAppetite = Manifest.Appetites.Find(NextScore);

            Character.Nutrition.Set(NextAppetite, NextScore);

            if (CurrentAppetite != NextAppetite)
            {
                Journal.AppetiteChanged(Character, NextAppetite);

                // Appetite bands flagged to interrupt show their glyph and stop the actor's
                // current activity.
                if (NextAppetite.Interrupt)
                {
                    Story.Symbol(Delay.HalfSecond, Character.Square, NextAppetite.Glyph, NextAppetite.Colour);
                    ActorInterrupt(Character);
                }
            }
        }
        internal int StarvationThreshold(Character Character)
        {
            // At constitution 14 the threshold is -(280 + 200) = -480, which is higher than the
            // -1350 nutrition floor for the same constitution.
            return -((20 * Character.GetActiveForm()[Manifest.Attributes.constitution].Score) + 200);
        }
        internal Direction AimDirection(Character Character, Direction Direction)
        {
            // A zero direction stands for no aim and is never staggered.
            if (Direction == 0)
                return Direction;

            // Each staggering property gets its own chance roll, and the first that hits makes the
            // aim random.
            var StaggeringProperty = PropertyLookup.Staggering.Find(GetPropertySet(Character), P => RandomSupport.Hit(P.StaggerChance));
            if (StaggeringProperty != null)
            {
                // Travelling actors are not interrupted by a stagger, so automatic travel
                // continues on its way.
                if (IsActor(Character) && !Character.Actor.Target.Travelling)
                    ActorInterrupt(Character);

                var RandomDirection = RandomSupport.NextDirection();

                var ToSquare = Character.Square.Adjacent(RandomDirection);
                if (ToSquare != null)
                    Story.Symbol(Delay.HalfSecond, ToSquare, StaggeringProperty.Glyph, null);

                return RandomDirection; // oops! you staggered and aimed elsewhere.
            }

            return Direction;
        }
        /// <summary>
        /// Resolves a d20 roll against attack and defence classes into a hit flag and a second
        /// flag. Natural extremes decide the hit first; the class sum decides only the middle
        /// rolls.
        /// </summary>
        internal AttackResult AttackCheck(int Roll, int AttackClass, int DefenceClass, Qualification Qualification)
        {
            // A qualification lowers the automatic miss from rolls of 1 to 2 down to a roll of 1
            // only. It also lowers the automatic-hit threshold to 20 minus its index: index 0
            // needs 20, index 2 needs 18. Without one the threshold is 21, which a d20 never
            // reaches.
            var MissThreshold = Qualification == null ? 2 : 1;
            var HitThreshold = 20 - (Qualification?.Index ?? -1);

            if (Roll >= HitThreshold)
            {
                // On an automatic hit, the second flag is set when the attack class plus 20 still
                // beats the defence class.
                return new AttackResult(true, AttackClass + 20 > DefenceClass);
            }
            else if (Roll <= MissThreshold)
            {
                // On an automatic miss, the second flag is set when the defence class exceeds the
                // attack class plus 1.
                return new AttackResult(false, AttackClass + 1 < DefenceClass);
            }
            else if (AttackClass + Roll >= DefenceClass)
            {
                // A middle roll hits when the attack class plus the roll reaches the defence
                // class. Attack 5 with roll 9 hits defence 14 exactly.
                return new AttackResult(true, false);
            }
            else
            {
                return new AttackResult(false, false);
            }
        }
        internal AttackResult AttackRoll(int AttackClass, int DefenceClass, Qualification Qualification)
        {
            return AttackCheck(RandomSupport.Roll(1.d20()), AttackClass, DefenceClass, Qualification);
        }
        internal int DamageCheck(Character Defender, Element DamageElement, int DamageResult)
        {
            // Non-positive damage and resistance of 100% or more both yield 0. Otherwise a
            // weakness doubles the damage before the resistance is taken off.
            if (DamageResult > 0)
            {
                var DamageResistance = Defender.GetResistancePercent(DamageElement);
                if (DamageResistance < 100)
                {
                    var NormalDamage = DamageResult;

                    if (Defender.HasWeakness(DamageElement))
                        NormalDamage *= 2;

                    if (DamageResistance > 0)
                    {
                        // The resisted share is floored before subtraction, so the defender keeps
                        // the rounding. For example, 7 damage with a weakness becomes 14, and 50%
                        // resistance leaves 7, while 3 damage at 90% leaves 3 - 2 = 1.
                        NormalDamage -= (int)Math.Floor(NormalDamage * (DamageResistance / 100F));

                        if (NormalDamage <= 0)
                            NormalDamage = 1;
                    }

                    return NormalDamage;
                }
            }

            return 0;
        }
        internal int DamageAdjustment(Character Defender, Material Material, int DamagePoints)
        {
            // Invulnerability to the material cancels damage entirely, before vulnerability or
            // multipliers are considered.
            if (Defender.HasInvulnerability(Material))
                return 0;

            var DamageAmount = DamagePoints;

            if (Defender.HasVulnerability(Material))
                DamageAmount *= 2;

            var DefenderProperties = GetPropertySet(Defender);

            // Each multiplier truncates to an integer in turn, so 9 damage under a 0.5 multiplier
            // becomes 4.
            foreach (var DamageMultiplyingProperty in PropertyLookup.DamageMultiplying.Scan(DefenderProperties))
                DamageAmount = (int)(DamageAmount * DamageMultiplyingProperty.DamageMultiplier);

            return DamageAmount;
        }
        internal void ImpactCharacter(Interaction Interaction, int DamageTotal, Delay DamageDelay)
        {
            // The direction is reversed so the damage bubble points back toward the source. A
            // reversed interaction then lets the struck target's retaliations fire, but only when
            // damage landed.
            StrikeCharacter(Interaction.SourceCharacter, Interaction.TargetCharacter, Interaction.Direction.Reverse(), DamageTotal, DamageDelay, Interaction.Cause);

            // pass back the impact by being knocked back, stunned or disarmed.
            if (DamageTotal > 0)
                RetaliationCharacter(Interaction.Reverse(), DamageDelay, false);
        }
        internal void StrikeCharacter(Character Attacker, Character Defender, Direction Direction, int DamageTotal, Delay DamageDelay, string Cause)
        {
            // The defender's square is read before damage is dealt, so the sound and the bubble
            // are placed where the hit landed.
            var ToSquare = Defender.Square;

            if (DamageTotal > 0)
            {
                DamageCharacter(Attacker, Defender, DamageTotal, Cause);

                Story.Emitting(ToSquare, Manifest.Sonics.Hit, 10);

                if (Defender.Deceased)
                    Story.Bubble(DamageDelay, ToSquare, Direction, Colour.Black, DamageTotal.ToString());
                else
                    Story.Bubble(DamageDelay, ToSquare, Direction, Colour.DarkRed, DamageTotal.ToString());
            }
            else
            {
                Story.Emitting(ToSquare, Manifest.Sonics.Miss, 10);

                Story.Bubble(DamageDelay, ToSquare, Direction, Colour.DarkBlue, "0");
            }
        }
        internal bool RetaliationCharacter(Interaction Interaction, Delay DamageDelay, bool IsEngaged)
        {
            // Without a direction there is nothing to aim a retaliation at, so nothing fires.
            if (Interaction.Direction == 0)
                return false;

            var TargetAsset = Interaction.TargetAsset;
            var TargetCharacter = Interaction.TargetCharacter;
            var SourceAsset = Interaction.SourceAsset;
            var SourceCharacter = Interaction.SourceCharacter;
            var Direction = Interaction.Direction;

            // Retaliations come from the source's entity. ImpactCharacter reverses the
            // interaction, so the source here is the character that was struck.
            var SourceEntity = SourceCharacter.GetEntity();

            bool Result = false;

            // Every retaliation that passes its checks fires; they don't stop at the first. The
            // result is true if at least one fired.
            if (SourceEntity.Retaliations.Count > 0 && TargetCharacter != null)
            {
                var RelativeOffset = TargetCharacter.Square.AsOffset(SourceCharacter.Square);

                foreach (var Retaliation in SourceEntity.Retaliations)
                {
                    // Deceased check.
                    if (Retaliation.WhenDeceased != null)
                    { 
                        // A retaliation tied to being dead or alive fires only when the source's
                        // deceased state matches.
                        if (Retaliation.WhenDeceased.Value != SourceCharacter.Deceased)
                            continue;
                    }

                    // Perception check.
                    if (!RandomSupport.Hit(Retaliation.Chance))
                        continue;

                    // Communication check.
                    if (Retaliation.Type.IsVoice && (!CanVoice(SourceCharacter) || !CanHear(TargetCharacter)))
                        continue;

                    // Vision check.
                    if (Retaliation.Type.IsVision && !CanSee(TargetCharacter))
                        continue;

                    if (Retaliation.Cast != null)
                    {
                        if (Retaliation.Type.IsExploding)
                        {
                            Journal.ExplodeCharacter(SourceCharacter);

                            // An exploding retaliation kills its source first, unless the source
                            // is already dead, and then casts its effects.
                            if (!SourceCharacter.Deceased) // causing actor to engage itself can lead to double-disintegration.
                                KillCharacter(null, SourceCharacter);
                        }

                        CastEffects(SourceCharacter, SourceAsset, Interaction.SourceFixture, TargetAsset, Retaliation.Cast, DamageDelay, Direction, Retaliation.Apply.Effects);

                        Result = true;
                    }
                    else
                    {
                        // Proximity check.
                        if (RelativeOffset.WithinRange(1) && (IsEngaged || Retaliation.Type.IsIndirect))
                        {
                            // An adjacent target is affected directly, but only when the source is
                            // engaged or the retaliation is indirect.
                            ApplyEffects(new Interaction(SourceCharacter, SourceAsset, TargetCharacter, TargetAsset), Retaliation.Apply.Effects);
                        }
                        else
                        {
                            // Otherwise the effects are aimed at the square next to the source in
                            // the interaction's direction. They hit whatever stands there, not
                            // necessarily the target.
                            ApplyEffects(new Interaction(SourceCharacter.Square, SourceCharacter, SourceAsset, null, SourceCharacter.Square.Adjacent(Direction), TargetCharacter, TargetAsset), Retaliation.Apply.Effects);
                        }

                        Result = true;
                    }
                }
            }

            return Result;
        }
        internal void Kick(Character Character, Direction Direction)
        {
            // The delay is twice the normal action delay minus the rank of the kicking attribute's
            // modifier, and never below 5 turns.
            var ActionDelay = (GetActionDelay(Character) * 2) - Character.GetActiveForm()[Manifest.Kicking.Requirement.Attribute].GetModifier().GetRank();
            if (ActionDelay.GetTurns() < 5)
                ActionDelay = Delay.FromTurns(5);

            var FromSquare = Character.Square;
            if (FromSquare == null)
                return;

            // A stagger can redirect the kick before the target square is chosen, so every branch
            // below uses the aimed direction.
            var AimedDirection = AimDirection(Character, Direction);

            var ToSquare = FromSquare.Adjacent(AimedDirection);
            if (ToSquare == null)
                return;

            var ToCharacter = ToSquare.Character;
            var ToDoor = ToSquare.Door;

            // Time, the nutrition cost for actors and the kick conduct are all charged before the
            // outcome is known, even when the kick only bumps.
            SetBusy(Character, ActionDelay);

            if (IsActor(Character)) // penalty for randomly attacking the environment.
                NutritionAtWillCost(Character, Manifest.Kicking.NutritionCost);

            ConductCount(Character, C => C.Kicks);

            // The branches are tested in order: stuck, then obstructed with a lifting property,
            // then closed door, then character. A lifting kicker facing an obstructed square
            // therefore flings instead of reaching the later branches.
            if (Character.IsStuck())
            {
                StruggleCharacter(Character);

                OperatingCharacter(Character, AimedDirection, ActionDelay);
            }
            else if (ToSquare.IsObstructed(false) && FindLifting(GetPropertySet(Character)) is Property LiftingProperty)
            {
                // The kicker pushes off the obstruction and travels away from it.
                var FlingDirection = AimedDirection.Reverse();

                Story.Caption(Character.Square, Colour.White, Translation.GetName(LiftingProperty).ToUpper());

                // Hops are 3 plus the attribute rank, and stop early at the first square the
                // kicker can't move into. With rank 2 the kicker flies up to 5 squares.
                var FlingingHops = 3 + Character.GetActiveForm()[Manifest.Kicking.Requirement.Attribute].GetModifier().GetRank();
                var TargetSquare = Character.Square;
                for (var I = 0; I < FlingingHops; I++)
                {
                    var NextSquare = TargetSquare.Adjacent(FlingDirection);
                    if (NextSquare == null || !CanMove(NextSquare, Character))
                        break;

                    TargetSquare = NextSquare;
                }

                // If not even the first hop is possible, the kicker stays put and only plays the
                // operating animation.
                if (TargetSquare == Character.Square)
                {
                    OperatingCharacter(Character, FlingDirection, ActionDelay);
                }
                else
                {
                    FlingingCharacter(Character, TargetSquare, ActionDelay);
                }
            }
            else if (ToDoor != null && ToDoor.IsClosed)
            {
                // A failed kick on a door still makes noise that alerts within Sq2. It reveals a
                // secret door, counting as a search, and shows any status caption from the door
                // check.
                if (!CanOperateDoor(ToSquare, Character, DoorOperation.Kick, null, out var StatusCaption))
                {
                    OperatingCharacter(Character, AimedDirection, ActionDelay);

                    if (ToDoor != null && ToDoor.IsClosed)
                    {
                        Story.Emitting(ToSquare, ToDoor.Sonic, 5);

                        AlertArea(ToSquare, Range.Sq2);
                    }

                    if (ToDoor.Secret)
                    {
                        ConductCount(Character, C => C.Searches);

                        RevealDoor(ToSquare, ActionDelay);
                    }

                    if (StatusCaption != null)
                        Story.Caption(ToSquare, Colour.White, StatusCaption);
                }
                else
                {
                    // A door's trap is moved onto the floor square, so it becomes a square trap
                    // that the kicker then steps onto. The crash caption appears in this case only
                    // when the kicker has one of the trap's escape properties.
                    if (ToDoor.IsTrapped)
                    {
                        var Trap = ToDoor.Trap;

                        ToSquare.SetTrap(Trap);
                        ToDoor.SetTrap(null);

                        if (GetPropertySet(Character).ContainsAny(Trap.Device.EscapeProperties))
                            Story.Caption(ToSquare, Colour.White, Literal.CRASH);
                    }
                    else
                    {
                        Story.Caption(ToSquare, Colour.White, Literal.CRASH);
                    }

                    // A kicked-open door becomes a non-secret broken door, alerts a wider Sq10
                    // area and is entered by the kicker.
                    ToDoor.SetSecret(false);
                    ToDoor.SetState(DoorState.Broken);

                    AlertArea(ToSquare, Range.Sq10);

                    Story.Emitting(ToSquare, ToDoor.Sonic, 10);

                    MovingCharacter(Character, ToSquare, AimedDirection, ActionDelay);
                }
            }
            else if (ToCharacter != null)
            {
                OperatingCharacter(Character, AimedDirection, ActionDelay);

                // Kicking a character always counts as deliberate for hostility and karma
                // purposes.
                MakeHostile(Character, ToCharacter, Accidental: false);

                Story.Emitting(ToSquare, Manifest.Kicking.Sonic, 5);

                if (!ToCharacter.Deceased && IsLifting(GetPropertySet(ToCharacter)))
                {
                    // A living target with a lifting property is knocked one square further along
                    // the kick. It loses its pending decision and is kept busy for the same delay.
                    var KnockbackSquare = ToSquare.Adjacent(AimedDirection);

                    SetBusy(ToCharacter, ActionDelay);
                    ToCharacter.Decision.Cancel();

                    if (KnockbackSquare != null && CanMove(KnockbackSquare, ToCharacter))
                    {
                        MovingCharacter(ToCharacter, KnockbackSquare, AimedDirection, ActionDelay);
                    }
                    else
                    {
                        var ReboundCharacter = KnockbackSquare?.Character;
                        // When the knockback square is blocked, its occupant can be pushed aside
                        // to a random free neighbour, but only if it too has a lifting property.
                        var ReboundSquare = KnockbackSquare?.GetAdjacentSquares(1).Where(S => S != KnockbackSquare && CanMove(S, ReboundCharacter)).GetRandomOrNull();

                        if (ReboundCharacter != null && IsLifting(GetPropertySet(ReboundCharacter)) && ReboundSquare != null)
                        {
                            SetBusy(ReboundCharacter, ActionDelay);
                            ReboundCharacter.Decision.Cancel();

                            MovingCharacter(ReboundCharacter, ReboundSquare, KnockbackSquare.AsDirection(ReboundSquare), ActionDelay);

                            // The target follows into the freed square only if it can still move
                            // there after the rebound.
                            if (CanMove(KnockbackSquare, ToCharacter))
                                MovingCharacter(ToCharacter, KnockbackSquare, AimedDirection, ActionDelay);
                        }
                        else
                        {
                            OperatingCharacter(ToCharacter, AimedDirection, ActionDelay);
                        }
                    }
                }
            }
            else
            {
                OperatingCharacter(Character, AimedDirection, ActionDelay);
            }

            // Kicking always ends the kicker's concealment, whatever the outcome.
            RevealCharacter(Character);
        }
        internal void TrappedDoor(Character Character, Square Square)
        {
            // Moves a door's trap onto its square and fires it on the character. The door stops
            // being secret and breaks unless reinforced.
            var ToDoor = Square.Door;

            if (ToDoor != null && ToDoor.Trap != null)
            {
                ToDoor.SetSecret(false);

                if (!ToDoor.Reinforced)
                    ToDoor.SetState(DoorState.Broken);

                Square.SetTrap(Square.Door.Trap);
                ToDoor.SetTrap(null);

                Journal.TrappedDoor(Character, ToDoor);

                TrapSquare(Character, Square);
            }
        }
        internal void RepairContainerTrap(Square Square, Container Container)
        {
            if (Assert.IsEnabled)
            {
                Assert.CheckNotNull(Square, nameof(Square));
                Assert.CheckNotNull(Container, nameof(Container));
            }

            // A trapped container whose trap lacks a device gets a random device suited to the
            // square. Traps that already have a device are left alone.
            var ContainerTrap = Container?.Trap;
            if (ContainerTrap != null && ContainerTrap.Device == null)
                ContainerTrap.SetDevice(Generator.RandomContainerDevice(Square)); // this container is trapped, but the device wasn't set. do it now.
        }
        internal void TrappedContainer(Character FaultCharacter, Element FaultElement, Asset ContainerAsset, Square ContainerSquare)
        {
            // Assets that aren't containers, and items whose storage doesn't trap, are ignored.
            var ContainerQuality = ContainerAsset.Container;
            if (ContainerQuality == null)
                return;

            if (!ContainerAsset.Item.Storage.Trapping)
                return;

            // The device is filled in before the trap is read, so a trapped container still fires
            // even if no device was assigned yet.
            RepairContainerTrap(ContainerSquare, ContainerQuality); // make sure container quality container traps have devices.

            var Trap = ContainerQuality.Trap;

            // The container is disarmed, unlocked and broken before any effects run, so it can't
            // trigger twice.
            ContainerQuality.Trap = null; // container is no longer trapped.
            ContainerQuality.Locked = false; // containers are always unlocked when trapped and attempts are made to spring them.
            ContainerQuality.Broken = true;

            Journal.TrappedContainer(FaultCharacter, ContainerAsset);

            var DamageDelay = Delay.HalfSecond;

            var Device = Trap.Device;

            if (Device != null)
            {
                var ContainerCharacter = ContainerSquare.Character;

                ConductCount(FaultCharacter, C => C.Traps);

                // Devices take precedence in order: explosion, then strike, then plain trigger
                // effects. Only the strike and plain-effect interactions name the character
                // standing on the container's square as the target.
                if (Device.Explosion != null)
                    ApplyExplosion(new Interaction(ContainerSquare, FaultCharacter, null, null, ContainerSquare, null, null, Device.Name), DamageDelay, Device.Explosion, Device.Audibility, Device.TriggerApply.Effects);
                else if (Device.Strike != null)
                    ApplyStrike(new Interaction(ContainerSquare, FaultCharacter, null, null, ContainerSquare, ContainerCharacter, null, Device.Name), DamageDelay, Device.Strike, Device.Audibility, Device.TriggerApply.Effects);
                else
                    ApplyEffects(new Interaction(ContainerSquare, FaultCharacter, null, null, ContainerSquare, ContainerCharacter, null, Device.Name), Device.TriggerApply.Effects);
            }

            // Contents are damaged by the fault element whether or not a device fired.
            BreakContents(ContainerSquare, FaultElement, ContainerQuality);
        }
        internal void ReleaseAsset(Asset ReleaseAsset, Square ReleaseSquare, bool Insist)
        {
            // Only porter assets are handled; anything else, or a null square, is ignored.
            if (ReleaseAsset != null && ReleaseAsset.IsPorter() && ReleaseSquare != null)
            {
                // should only be used for porters.
                var ReleaseCharacter = ReleaseAsset.Character;

                // confirm those squares are really safe to drop occupants onto.
                var ToSquare = ReleaseSquare;
                if (!CanEnter(ToSquare, ReleaseCharacter))
                {
                    // An unenterable square is replaced by the nearest enterable one within 10
                    // squares. Insist keeps the original square only when it is unoccupied. If no
                    // square is found, the occupant stays inside the asset.
                    if (!Insist || ToSquare.IsOccupied())
                        ToSquare = ConcentricFindSquare(ToSquare, 10, S => CanEnter(S, ReleaseCharacter));
                }

                if (ToSquare != null)
                {
                    // send the character to the square.
                    var TeleportDelay = GetMoveDelay(ReleaseCharacter);

                    SetBusy(ReleaseCharacter, TeleportDelay);

                    Story.Teleporting(TeleportDelay, ReleaseCharacter);

                    MoveCharacter(ReleaseCharacter, ToSquare);

                    // The asset lets go of its occupant only after the move, and the released
                    // character is woken from dormancy.
                    ReleaseAsset.SetCharacter(null);

                    ReleaseCharacter.SetDormant(false);
                }
            }
        }
    }
}
