/*
 * Handlers for one partial of the Reactor class, each applying one kind of effect to an
 * Interaction. Each handler reads the interaction's source or target character, square and asset,
 * and hands most of the work to Engine, Engine.Generator and Engine.Story. Each one takes the
 * Interaction and its matching effect record and returns nothing. Many skip silently when the
 * character, square or asset they need is null. Dice on the effect are rolled with RandomSupport
 * when the handler runs, so repeated calls can differ. Several handlers call Engine.MakeHostile
 * before acting on the target.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
	internal sealed partial class Reactor
	{
		/// <summary>
		/// Moves the target up or down by a rolled number of levels by granting or taking
		/// experience. Example: at level 5 with a roll of +1, LevelChange is 6 and the gain is
		/// GetExperienceEntry(6) minus current Experience. A roll of 0 changes nothing.
		/// </summary>
		private void GainLevel(Interaction Interaction, GainLevelEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null)
			{
				// Adjustment may roll negative, zero or positive, and that sign picks the branch
				// below.
				var LevelChange = TargetCharacter.Level + RandomSupport.Roll(Effect.Adjustment);

				var LevelThreshold = Engine.Manifest.Levelling.GetExperienceEntry(LevelChange);
				// The width of the band between the new level's threshold and the next one bounds
				// the optional random extra.
				var NextLevelThreshold = Engine.Manifest.Levelling.GetExperienceEntry(LevelChange + 1);

				if (LevelChange > TargetCharacter.Level)
				{
					// The cap test uses the current level, not LevelChange. A capped character is
					// advanced straight through the generator instead of receiving experience.
					if (TargetCharacter.Level < Engine.Manifest.Levelling.LevelCap)
					{
						// This is just enough experience to reach the LevelChange threshold. With
						// RandomExperiencePoints, 1 to band-width more is added, landing somewhere
						// inside the new level.
						var LevelGain = LevelThreshold - TargetCharacter.Experience;
						if (Effect.RandomExperiencePoints)
							LevelGain += RandomSupport.Roll(1.d(NextLevelThreshold - LevelThreshold));

						Engine.GainExperience(TargetCharacter, LevelGain);
					}
					else
					{
						Engine.Generator.AdvanceLevel(TargetCharacter, true);
					}
				}
				else if (LevelChange < TargetCharacter.Level)
				{
					// Level 1 cannot drop further by losing experience, so the generator's
					// regression is called directly instead.
					if (TargetCharacter.Level > 1)
					{
						// Removes experience down to the LevelChange threshold. The random part is
						// subtracted from the loss, so the character keeps between 1 and
						// band-width points above that threshold.
						var LevelLoss = TargetCharacter.Experience - LevelThreshold;
						if (Effect.RandomExperiencePoints)
							LevelLoss -= RandomSupport.Roll(1.d(NextLevelThreshold - LevelThreshold));

						Engine.LoseExperience(TargetCharacter, LevelLoss);
					}
					else
					{
						Engine.Generator.RegressLevel(TargetCharacter); // minimum level.
					}
				}
			}
		}
		/// <summary>
		/// Raises an unpolymorphed character by exactly one level. Growth is refused for base
		/// entities and for entities with no greater form once the character is 4 or more levels
		/// above its entity's level. For example, with entity level 3 and no greater entity,
		/// character level 7 cannot grow.
		/// </summary>
		private void GrowEntity(Interaction Interaction, GrowEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null)
			{
				if (TargetCharacter.Polymorph == null)
				{
					// Polymorphed characters were already refused above. This test covers only the
					// character's own entity.
					if (TargetCharacter.Entity.IsBase || (TargetCharacter.Entity.GreaterEntity() == null && TargetCharacter.Level >= TargetCharacter.Entity.Level + 4))
						Engine.Journal.CannotGrow(TargetCharacter);
					else
					{
						// Tops experience up to the next level's threshold, so one GainExperience
						// call crosses exactly one level boundary.
						var LevelGain = Engine.Manifest.Levelling.GetExperienceEntry(TargetCharacter.Level + 1) - TargetCharacter.Experience;

						Engine.GainExperience(TargetCharacter, LevelGain);
					}
				}
				else
					Engine.Journal.CannotGrow(TargetCharacter);
			}			
		}
		/// <summary>
		/// Hatches the interaction's asset or, when none is given, a random egg on the target
		/// square. TargetCharacter may be null and is passed through as is.
		/// </summary>
		private void HatchEgg(Interaction Interaction, HatchEggEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			var TargetCharacter = Interaction.TargetCharacter;
			var TargetAsset = Interaction.TargetAsset;

			if (TargetSquare != null && TargetAsset == null)
				TargetAsset = RandomSupport.GetRandomOrNull(TargetSquare.GetAssets().Where(A => A.IsEgg()));

			// The egg test is repeated because an asset supplied by the interaction has not been
			// checked yet.
			if (TargetAsset != null && TargetAsset.IsEgg())
				Engine.Hatch(TargetCharacter, TargetSquare, TargetAsset);
		}
		private void Light(Interaction Interaction, LightEffect Effect)
		{
			Engine.Light(Interaction.TargetSquare, Effect.Locality, Effect.IsLit);
		}
		/// <summary>
		/// Locks doors and lockable containers in the area around the target square. Only squares
		/// that belong to a zone are considered.
		/// </summary>
		private void Locking(Interaction Interaction, LockingEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var Map = Interaction.TargetSquare.Map;
			var Region = Engine.SurroundingRegion(Interaction.TargetSquare, Effect.Range);

			var AffectSquareEnumerable = Map.GetSquares(Region)
				.Where(S => S.Zone != null);

			// When the range covers any squares, every square of the target's zone is added as
			// well. Distinct stops a square that is in both sets from being processed twice.
			if (Effect.Range.GetSquares() > 0)
				AffectSquareEnumerable = AffectSquareEnumerable
					.Union(
						Interaction.TargetSquare.Zone.Squares
				).Distinct();

			foreach (var Square in AffectSquareEnumerable)
			{
				// A door is locked only if it is intact, unblocked, not visited and free of
				// boulders. Squares that fail any of these checks fall through to container
				// locking, even if they have a door.
				if (Square.Door != null && !Square.Door.IsBroken && !Square.IsBlocked(false) && !Square.IsVisited() && Square.Boulder == null)
				{
					// make visible non-secret door.
					if (Square.Door.Secret)
						Square.Door.SetSecret(false);

					// A hidden door is revealed first so the locked door becomes visible.
					Square.Door.SetState(DoorState.Locked);
					// The caption is shown only when a source character cast the effect.
					// Source-less effects lock things silently.
					if (SourceCharacter != null)
						Engine.Story.Caption(Square, Inv.Colour.White, Literal.LOCKED);
				}
				else
				{
					// Only unbroken, currently unlocked containers whose item storage supports
					// locking are changed. The array is built before the loop that changes the
					// Locked flags.
					var ContainerArray = Square.GetAssets().Where(A => A.Container != null && !A.Container.Broken && !A.Container.Locked && A.Item.Storage.Locking).ToArray();
					if (ContainerArray.Length != 0)
					{
						foreach (var Asset in ContainerArray)
							Asset.Container.Locked = true;

						if (SourceCharacter != null)
							Engine.Story.Caption(Square, Inv.Colour.White, Literal.LOCKED);
					}
				}
			}
		}
		private void LoseSkill(Interaction Interaction, LoseSkillEffect Effect)
		{
			if (Interaction.TargetCharacter != null)
				Engine.LoseSkill(Interaction.TargetCharacter, Effect.Skill, Effect.RandomPoints);
		}
		private void LoseTalent(Interaction Interaction, LoseTalentEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null)
			{
				// A fixed property on the effect takes priority. Otherwise a random acquired
				// talent is chosen. Nothing happens when the character has no acquired talents.
				var LoseProperty = Effect.Property ?? RandomSupport.GetRandomOrNull(Engine.Manifest.Properties.GetProperties(TargetCharacter.AcquiredTalentSet));
				if (LoseProperty != null)
					Engine.LoseTalent(Interaction.SourceCharacter, TargetCharacter, LoseProperty);
			}
		}
		/// <summary>
		/// Reveals map squares into the player's memory, either around the actor or on a random
		/// level of the site the player has not yet remembered.
		/// </summary>
		private void Mapping(Interaction Interaction, MappingEffect Effect)
		{
			Engine.IfActor(Interaction.TargetCharacter, Actor =>
			{
				var Site = Actor.Site;

				var MappingSquare = Actor.Character.Square;

				if (!Effect.ThisLevel && Actor.Level != null)
				{
					// Only levels with no memory entry are candidates. If all are remembered,
					// FindLevel is null and mapping falls back to the actor's own square.
					var FindLevel = RandomSupport.GetRandomOrNull(Site.Levels.Where(L => !Actor.Player.HasMemory(L.Map)));
					if (FindLevel != null)
						MappingSquare = FindLevel.UpSquare ?? FindLevel.DownSquare ?? FindLevel.Map.Midpoint;
				}

				var Map = MappingSquare.Map;

				var Memory = Actor.Player.GetMemory(Map);
				// Range.Sq0 means the whole map, not a single square.
				var Region = Effect.Range == Range.Sq0 ? Map.Region : Engine.SurroundingRegion(MappingSquare, Effect.Range);

				var IsWarped = Site != null && Site.Warped;

				Engine.Story.Detecting(MappingSquare, Effect.Range.GetSquares(), ColourHelper.Opacity(Inv.Colour.DodgerBlue, 0.25f));

				foreach (var Square in Map.GetSquares(Region).Where(S => S.Zone != null))
				{
					// Each square is charted independently with the Effect.Charted chance.
					if (RandomSupport.Hit(Effect.Charted)) // effect isn't 100% reliable.
					{
						// On a warped site, a charted square is recorded only 1 time in 10.
						if (!IsWarped || RandomSupport.Hit(Chance.OneIn10))
						{
							// ensure the square location is in memory, but preserve any fixed location already detected.
							var Location = Memory.ForceLocation(Square);

							var Character = Location.Character;
							var Boulder = Location.Boulder;
							var Trap = Location.Trap;
							var Fixture = Location.Fixture;
							var AssetArray = Location.AssetArray;
							var Floor = Location.Floor;

							// The six captured fields are restored after Reset. Only those
							// survive, and any other state that Reset clears is dropped for this
							// location.
							Location.Reset();

							Location.Floor = Floor;
							Location.AssetArray = AssetArray;
							Location.Boulder = Boulder;
							Location.Trap = Trap;
							Location.Fixture = Fixture;
							Location.Character = Character;
						}
					}
				}
			});
		}
		/// <summary>
		/// Frees a boulder on the target square so it is no longer rigid.
		/// </summary>
		private void MobiliseBlock(Interaction Interaction, MobiliseBlockEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare != null && TargetSquare.Boulder != null)
				TargetSquare.Boulder.SetRigid(false);
		}
		/// <summary>
		/// Strikes every character within a fixed 10-square range of a zoned target square, passing
		/// the effect's type, strike and kind filter to MurderCharacter.
		/// </summary>
		private void MurderEntity(Interaction Interaction, MurderEntityEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare != null && TargetSquare.Zone != null)
			{
				var Region = Engine.SurroundingRegion(TargetSquare, Range.Sq10);

				var InteractCharacter = Interaction.SourceCharacter;

				foreach (var Square in TargetSquare.Map.GetSquares(Region))
				{
					var Character = Square.Character;
					if (Character != null)
					{
						Engine.MurderCharacter(InteractCharacter, Character, Effect.Type, Effect.Strike, Effect.KindArray);

						// If the first call leaves a different character on the square, that one
						// is struck too. Each square gets at most two calls.
						if (Square.Character != null && Square.Character != Character) // worm.
						{
							Character = Square.Character;
							Engine.MurderCharacter(InteractCharacter, Character, Effect.Type, Effect.Strike, Effect.KindArray);
						}
					}
				}
			}
		}
		private void GainNutrition(Interaction Interaction, GainNutritionEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null)
			{
				var NutritionChange = RandomSupport.Roll(Effect.Change);

				Engine.NutritionCharacter(TargetCharacter, NutritionChange);
			}
		}
		/// <summary>
		/// Same dice as GainNutrition, but the rolled amount is negated before it is applied.
		/// </summary>
		private void LoseNutrition(Interaction Interaction, LoseNutritionEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null)
			{
				var NutritionChange = RandomSupport.Roll(Effect.Change);

				Engine.NutritionCharacter(TargetCharacter, -NutritionChange);
			}
		}
		/// <summary>
		/// Opens or frees the first applicable thing on the target square, in priority order: an
		/// engulfed character, an engulfer's victim, a closed door, then locked containers. The
		/// target square must not be null.
		/// </summary>
		private void Opening(Interaction Interaction, OpeningEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetSquare = Interaction.TargetSquare;

			if (TargetSquare.Character != null && !TargetSquare.Character.Deceased && TargetSquare.Character.IsEngulfed())
			{
				var EngulfedCharacter = TargetSquare.Character;

				EngulfedCharacter.EscapeStuck();
				Engine.UnstuckCharacter(EngulfedCharacter);
			}
			else if (TargetSquare.Character != null && !TargetSquare.Character.Deceased && TargetSquare.Character.IsEngulfing())
			{
				// When the square holds the engulfer, the consumed character in its stomach is the
				// one released.
				var EngulfedCharacter = TargetSquare.Character.Stomach.Consumed;

				EngulfedCharacter.EscapeStuck();
				Engine.UnstuckCharacter(EngulfedCharacter);
			}
			else if (TargetSquare.Door != null && TargetSquare.Door.IsClosed)
			{
				// make visible non-secret door.
				if (TargetSquare.Door.Secret)
					TargetSquare.Door.SetSecret(false);

				// A keyed door is revealed but stays closed. Only keyless doors are opened, and
				// the caption appears only for those.
				if (TargetSquare.Door.Key == null)
				{
					TargetSquare.Door.SetState(DoorState.Open);

					if (SourceCharacter != null)
						Engine.Story.Caption(TargetSquare, Inv.Colour.White, Literal.OPENED);
				}
			}
			else
			{
				// Unlike Locking, this does not check whether the container is broken.
				var ContainerArray = TargetSquare.GetAssets().Where(A => A.Container != null && A.Container.Locked).ToArray();
				if (ContainerArray.Length != 0)
				{
					foreach (var Asset in ContainerArray)
						Asset.Container.Locked = false;

					if (SourceCharacter != null)
						Engine.Story.Caption(TargetSquare, Inv.Colour.White, Literal.UNLOCKED);
				}
			}
		}
		/// <summary>
		/// Turns a wall on the target square into an opening. Checks run in the order solid,
		/// illusionary, permanent, and the first match wins.
		/// </summary>
		private void CreateNook(Interaction Interaction, CreateNookEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;

			if (TargetSquare.Wall != null)
			{
				if (TargetSquare.Wall.IsSolid())
				{
					// Prefers a gate whose default secret barrier matches this wall's barrier.
					// Otherwise any random gate is used.
					var PreferredDoorGate = Engine.Manifest.Gates.List.Where(G => G.DefaultSecretBarrier == TargetSquare.Wall.Barrier).GetRandomOrNull() ?? Engine.Manifest.Gates.List.GetRandom();

					Engine.RemoveWall(TargetSquare, Delay.HalfSecond);

					Engine.PlaceDoor(TargetSquare, PreferredDoorGate, DoorState.Open);
					// The new door square is forced into a zone so later zone-based effects treat
					// it as part of the map.
					Engine.ForceZone(TargetSquare);

					var Ground = TargetSquare.Floor?.Ground;
					// The square one step further in the interaction's direction gets the same
					// ground, but only when it is void, so the nook opens onto walkable floor.
					var OutsideSquare = TargetSquare.Adjacent(Interaction.Direction, 1);
					if (Ground != null && OutsideSquare != null && OutsideSquare.IsVoid())
					{
						OutsideSquare.SetFloor(new Floor(Ground));
						Engine.ForceZone(OutsideSquare);
					}
				}
				else if (TargetSquare.Wall.IsIllusionary())
					Engine.RemoveWall(TargetSquare, Delay.HalfSecond);
				else if (TargetSquare.Wall.IsPermanent())
					Engine.FizzleSquare(TargetSquare);
			}
		}
		/// <summary>
		/// Calms characters within 10 squares of a zoned target square. The pacifier is the source
		/// character, or the target character when there is no source.
		/// </summary>
		private void PacifyEntity(Interaction Interaction, PacifyEntityEffect Effect)
		{
			var PacifierCharacter = Interaction.SourceCharacter;
			if (PacifierCharacter == null)
				PacifierCharacter = Interaction.TargetCharacter;

			if (PacifierCharacter != null)
			{
				var TargetSquare = Interaction.TargetSquare;

				if (TargetSquare != null && TargetSquare.Zone != null)
				{
					var Region = Engine.SurroundingRegion(TargetSquare, Range.Sq10);

					foreach (var Square in TargetSquare.Map.GetSquares(Region))
					{
						var TargetEffectCharacter = Square.Character;
						// Worm tails are redirected to their head, so the whole worm is pacified
						// through its head.
						if (TargetEffectCharacter != null && TargetEffectCharacter.IsWormTail())
							TargetEffectCharacter = TargetEffectCharacter.Worm.Head;

						if (TargetEffectCharacter != null)
						{
							// An empty KindArray means every kind is affected.
							if (Effect.KindArray.Length == 0 || Effect.KindArray.Contains(TargetEffectCharacter.GetEntity().Kind))
							{
								// Revenants and unique entities always resist. Unnamed characters
								// resist when the element check passes, and named characters never
								// get that check.
								if (TargetEffectCharacter.Revenant || TargetEffectCharacter.GetEntity().IsUnique || (TargetEffectCharacter.Name == null && Engine.CheckResistance(TargetEffectCharacter, Effect.Element)))
								{
									Engine.Story.Caption(TargetEffectCharacter.Square, Inv.Colour.White, Literal.RESISTS);
									Engine.Story.Emitting(TargetEffectCharacter.Square, Engine.Manifest.Sonics.Fizzle, 5);
								}
								else if (!Engine.IsActorAllied(TargetEffectCharacter))
								{
									// Neutral domestic characters become charmed allies, and
									// hostile ones become neutral. Neutral non-domestic characters
									// keep their state but still show the peace sign.
									if (TargetEffectCharacter.GetEntity().IsDomestic && TargetEffectCharacter.Neutral)
										Engine.CharmCharacter(PacifierCharacter, TargetEffectCharacter, Clock.Zero, Delay.Zero);
									else if (!TargetEffectCharacter.Neutral)
										Engine.NeutraliseCharacter(TargetEffectCharacter, PacifierCharacter);

									Engine.Story.Signing(Delay.HalfSecond, TargetEffectCharacter.Square, Engine.Manifest.Glyphs.Icons.Peace.Glyph, Inv.Colour.AliceBlue);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Applies the effect's sanctity to up to a rolled number of the target's items, then
		/// captions once if any item was affected.
		/// </summary>
		private void PlaceCurse(Interaction Interaction, PlaceCurseEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			var TargetAsset = Interaction.TargetAsset;

			if (TargetCharacter != null)
			{
				// The target becomes hostile even when the roll is zero or no item ends up
				// affected.
				Engine.MakeHostile(Interaction, true);

				var Count = RandomSupport.Roll(Effect.Count);
				var CurseApplied = false;

				// explicitly apply to targetted asset first if it is selectable.
				if (Count > 0 && TargetAsset != null && !TargetAsset.IsCursed())
				{
					// The explicitly targeted item takes the first of the rolled count. For
					// example, a roll of 3 with an uncursed target asset affects that asset plus
					// up to 2 random others.
					Engine.ApplySanctity(TargetCharacter, Engine.GetActionDelay(TargetCharacter), TargetCharacter.Square, TargetAsset, Effect.Sanctity);

					Count--;
					CurseApplied = true;
				}

				if (Count > 0)
				{
					// Candidates are owned items that have sanctity and are not already cursed.
					var AssetList = TargetCharacter.Inventory.GetOwnedAssets().Where(A => A.HasSanctity).Where(A => !A.IsCursed()).ToDistinctList();

					// The loop stops early when candidates run out, so fewer items than rolled may
					// be affected.
					for (; Count > 0; Count--)
					{
						var Asset = AssetList.GetRandomOrNull();
						if (Asset == null)
							break; // no more options.

						Engine.ApplySanctity(TargetCharacter, Engine.GetActionDelay(TargetCharacter), TargetCharacter.Square, Asset, Effect.Sanctity);

						AssetList.Remove(Asset); // don't curse the same item again.
						CurseApplied = true;
					}
				}

				if (CurseApplied)
					Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Literal.CURSED);
			}
		}
		private void RemoveCurse(Interaction Interaction, RemoveCurseEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			var TargetAsset = Interaction.TargetAsset;

			if (TargetCharacter != null)
			{
				// A zero roll skips the engine call. TargetAsset may be null and is passed as is.
				var Count = RandomSupport.Roll(Effect.Count);

				if (Count > 0)
					Engine.RemoveCurse(TargetCharacter, TargetAsset, Count, Effect.Sanctity);
			}
		}
		private void ImpersonateEntity(Interaction Interaction, ImpersonateEntityEffect Effect)
		{
			Engine.ImpersonateCharacter(Interaction.SourceCharacter, Interaction.TargetCharacter);
		}
		/// <summary>
		/// Polymorphs, in order of precedence, a specific item the target can reach, carries or
		/// wears; else the target character; else the square's trap and floor items.
		/// </summary>
		private void Polymorph(Interaction Interaction, PolymorphEffect Effect)
		{
			var CasterCharacter = Interaction.SourceCharacter;
			var PolymorphCharacter = Interaction.TargetCharacter;
			var PolymorphSquare = Interaction.TargetSquare;
			// Items are considered only when the effect allows them. Otherwise the asset is
			// ignored and the character branch can apply.
			var PolymorphAsset = Effect.Items ? Interaction.TargetAsset : null;

			if (PolymorphSquare == null)
				return;

			if (PolymorphCharacter != null && PolymorphAsset != null)
			{
				if (Engine.CanReachAsset(PolymorphCharacter, PolymorphAsset))
				{
					ShapeAssetList(Asset => Engine.Story.Polymorphing(PolymorphCharacter.Square, Asset.Glyph), 
						Asset => Engine.PolymorphAsset(PolymorphCharacter.Level, CasterCharacter, PolymorphCharacter, Asset), 
						PolymorphAsset);
				}
				else if (PolymorphCharacter.Inventory.IsCarried(PolymorphAsset))
				{
					ShapeAssetList(Asset => Engine.Story.Polymorphing(PolymorphCharacter.Square, Asset.Glyph), 
						Asset => Engine.PolymorphCarriedLocation(PolymorphCharacter.Level, CasterCharacter, PolymorphCharacter, Asset), 
						PolymorphAsset);
				}
				else if (PolymorphCharacter.Inventory.GetEquipment(PolymorphAsset) is { } PolymorphEquipment)
				{
					// Equipped items are handled inside an EquipAsset callback that moves the
					// equipment from carried to worn before polymorphing the asset.
					Engine.EquipAsset(null, PolymorphCharacter, () => ShapeAssetList(Asset => Engine.Story.Polymorphing(PolymorphCharacter.Square, Asset.Glyph), Asset =>
					{
						Engine.RemoveCarried(PolymorphCharacter, PolymorphEquipment);
						Engine.AddWorn(PolymorphCharacter, PolymorphEquipment, Engine.EmptyEffect);
						Engine.Polymorph(PolymorphCharacter.Level, CasterCharacter, Asset);
					}, PolymorphAsset));
				}
			}
			else if (PolymorphCharacter != null && Effect.Entities)
			{
				// Worm tails are redirected to the head so the whole worm is transformed.
				if (PolymorphCharacter.IsWormTail())
					PolymorphCharacter = PolymorphCharacter.Worm.Head;

				Engine.MakeHostile(Interaction, true);

				var PolymorphDelay = Engine.GetActionDelay(PolymorphCharacter);

				var Set = Engine.GetPropertySet(PolymorphCharacter);

				// A random entity from the effect, or null when the array is empty.
				var ForcedEntity = RandomSupport.GetRandomOrNull(Effect.EntityArray);

				// Characters with corporeal shifting get a random corporeal polymorphing transient
				// lasting 10d10 instead of an immediate change. They meet the forced entity if one
				// was chosen.
				if (Engine.PropertyLookup.CorporealShifting.Found(Set))
				{
					Engine.Story.Caption(PolymorphCharacter.Square, Inv.Colour.White, Literal.CONTROLLED);
					Engine.ExtendTransient(CasterCharacter, PolymorphCharacter, RandomSupport.GetRandom(Engine.PropertyLookup.CorporealPolymorphing.List), 10.d10());

					if (ForcedEntity != null)
						Engine.EncounterEntity(PolymorphCharacter, ForcedEntity);
				}
				else if (Engine.PolymorphBlocking(Set))
				{
					Engine.Story.Caption(PolymorphCharacter.Square, Inv.Colour.White, Literal.RESISTS);
					Engine.Story.Emitting(PolymorphCharacter.Square, Engine.Manifest.Sonics.Fizzle, 5);
				}
				else if (!PolymorphCharacter.IsAnimated())
					Engine.PolymorphCharacter(PolymorphCharacter, ForcedEntity);
			}
			else
			{
				// This branch also runs when a character is present but Entities is off and no
				// item was selected.
				if (Effect.Devices)
				{
					if (PolymorphSquare.Trap != null)
					{
						// Replaces the existing trap with a random polymorphable device chosen at
						// the square's maximum difficulty. A trap is rerolled only if one was
						// already there.
						Engine.PlaceTrap(PolymorphSquare, CasterCharacter, Engine.Generator.RandomDevice(PolymorphSquare, Engine.Generator.MaximumDifficulty(PolymorphSquare), (Device Device) => Device.Polymorphable), false);

						// Placement may leave no trap, so the reveal runs only when one exists.
						if (PolymorphSquare.Trap != null)
						{
							// reveal traps to player.
							PolymorphSquare.Trap.SetRevealed(true);
							Engine.Story.Revealing(Delay.HalfSecond, PolymorphSquare, PolymorphSquare.Trap.Device.Glyph, Inv.Colour.Purple);
							Engine.Story.Emitting(PolymorphSquare, PolymorphSquare.Trap.Device.TriggerSonic, 3);
						}
					}
				}

				// polymorph floor-items.
				if (Effect.Items)
				{
					// The floor items are copied to an array first, so the set being processed is
					// fixed before any item is changed.
					ShapeAssetList(Asset => Engine.Story.Polymorphing(PolymorphSquare, Asset.Glyph), 
						Asset => Engine.PolymorphAsset(PolymorphSquare.Level, CasterCharacter, null, Asset), 
						PolymorphSquare.GetAssets().ToArray());
				}
			}
		}
		private void PunishEntity(Interaction Interaction, PunishEntityEffect Effect)
		{
			// Hostility is applied before the checks below, even if no punishment follows.
			Engine.MakeHostile(Interaction, false);

			var TargetEffectCharacter = Interaction.TargetCharacter;

			// A random entry from the effect, or null when there are none.
			var Punishment = RandomSupport.GetRandomOrNull(Effect.PunishmentArray);

			if (TargetEffectCharacter != null && !TargetEffectCharacter.Deceased && Punishment != null)
				Engine.PunishCharacter(TargetEffectCharacter, Punishment);
		}
		/// <summary>
		/// Revives a corpse through ReviveDead. The asset comes from the interaction if given, else
		/// a random corpse on the target square, else a corpse the target carries.
		/// </summary>
		private void RaiseDeadEntity(Interaction Interaction, RaiseDeadEntityEffect Effect)
		{
			var ResurrectCharacter = Interaction.SourceCharacter;

			var ResurrectSquare = Interaction.TargetSquare;
			var TargetCharacter = Interaction.TargetCharacter;

			var ResurrectAsset = Interaction.TargetAsset;
			if (ResurrectAsset == null)
			{
				// find a corpse on the floor first.
				ResurrectAsset = RandomSupport.GetRandomOrNull(ResurrectSquare.GetAssets().Where(A => A.IsCorpse()));

				// then find a carried item.
				if (ResurrectAsset == null && TargetCharacter != null)
					ResurrectAsset = RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetCarriedAssets().Where(A => A.IsCorpse() && A != TargetCharacter.Slayer?.Favourite));
			}

			Engine.ReviveDead(ResurrectCharacter, TargetCharacter, ResurrectSquare, ResurrectAsset, Effect.Percent, Effect.CorruptProperty, Effect.CorruptDice, false);
		}
		/// <summary>
		/// Turns a mountable item held by the source character into a steed that the character
		/// rides. Any missing source square, character or asset stops the effect silently.
		/// </summary>
		private void AnimateMount(Interaction Interaction, AnimateMountEffect Effect)
		{
			var SourceSquare = Interaction.SourceSquare;
			var SourceCharacter = Interaction.SourceCharacter;
			var SourceAsset = Interaction.SourceAsset;

			if (SourceSquare == null || SourceCharacter == null || SourceAsset == null)
				return;

			// Already mounted, not allowed an ally, or an unmountable item each produce a fizzle.
			if (SourceCharacter.Steed != null || !Engine.AllowAlly(SourceCharacter) || !SourceAsset.Item.Mountable)
			{
				Engine.FizzleCharacter(SourceCharacter);
				return;
			}
			
			// The rider must be no larger than the item being animated.
			if (SourceCharacter.GetSize() > SourceAsset.GetSize())
			{
				Engine.Story.Caption(SourceSquare, Inv.Colour.White, Literal.TOO_BIG);
				return;
			}

			if (Engine.IsLimbless(SourceCharacter))
			{
				Engine.Story.Caption(SourceSquare, Inv.Colour.White, Translation.GetAbsenceText(Engine.Manifest.Anatomies.limbs));
				return;
			}

			// A steed character is created from Effect.Objects. The rider and steed are then
			// linked in both directions before the item is erased.
			var SteedCharacter = Engine.Generator.CreateCharacter(SourceSquare, Effect.Objects);
			SteedCharacter.Move(SourceSquare); // force character onto the square.
			SourceCharacter.SetSteed(SteedCharacter);
			SteedCharacter.SetRider(SourceCharacter);

			// remove the item from inventories.
			Engine.EraseAsset(SourceCharacter, SourceCharacter, SourceCharacter.Square, SourceAsset);

			// set busy cooldown.
			var MountDelay = Engine.GetBusy(SourceCharacter);
			// The steed takes on the rider's current busy time, which also sets how long the
			// fade-in lasts.
			Engine.SetBusy(SteedCharacter, MountDelay);

			Engine.AnimateAsset(SteedCharacter, SourceAsset, SourceCharacter.Level);
			Engine.NeutraliseCharacter(SteedCharacter, SourceCharacter);

			// the rider and steed are a party.
			Engine.JoinParty(SourceCharacter, SteedCharacter, Engine.Adventure.Clock, Delay.Zero);
			Engine.Story.FadingIn(MountDelay, SteedCharacter);
		}
		/// <summary>
		/// Brings an object to life. Corpses are revived, and otherwise an item, boulder, trap or
		/// fixture on the target square becomes a new character of Effect.ObjectEntity.
		/// </summary>
		private void AnimateObject(Interaction Interaction, AnimateObjectEffect Effect)
		{
			// Source and target each fall back to the other, so a single character can act as
			// both.
			var SourceCharacter = Interaction.SourceCharacter ?? Interaction.TargetCharacter;
			var TargetCharacter = Interaction.TargetCharacter ?? Interaction.SourceCharacter;
			var TargetSquare = Interaction.TargetSquare;
			var AnimateAsset = Interaction.TargetAsset;

			// Without a source character, the animated level is the square's maximum difficulty.
			var CharacterLevel = SourceCharacter?.Level ?? Engine.Generator.MaximumDifficulty(TargetSquare);

			// first try to locate an asset you can animate.
			if (AnimateAsset == null || !IsAnimateAsset(AnimateAsset))
			{
				// find a candidate asset on the floor first.
				AnimateAsset = RandomSupport.GetRandomOrNull(TargetSquare.GetAssets().Where(IsAnimateAsset));

				// then a candidate asset in the inventory, if the target is on the same square.
				if (AnimateAsset == null && TargetCharacter != null && TargetCharacter.Square == TargetSquare)
					AnimateAsset = RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetOwnedAssets().Where(IsAnimateAsset));
			}

			// Corpses always go through ReviveDead at 100 percent and skip the rest of the method.
			if (AnimateAsset != null && AnimateAsset.IsCorpse())
			{
				Engine.ReviveDead(SourceCharacter, TargetCharacter, TargetSquare, AnimateAsset, 100, Effect.CorruptProperty, Effect.CorruptDice, true);
				return;
			}

			// Only the first matching branch runs. Without ObjectEntity, nothing beyond corpse
			// revival happens.
			if (Effect.ObjectEntity != null)
			{
				if (AnimateAsset != null)
				{
					Engine.MakeHostile(Interaction, false);

					// Replicated assets are destroyed rather than animated. GetDestructAsset picks
					// a fresh random asset that matches DestructAsset, which need not be
					// AnimateAsset.
					if (AnimateAsset.Replicated)
					{
						var Asset = GetDestructAsset();

						Engine.DestructAsset(TargetCharacter, TargetSquare, Asset, Inv.Colour.Black);
					}
					else
					{
						// An occupied target square leads to a concentric search up to 10 squares
						// out. Finding nothing fizzles.
						var Square = TargetSquare.IsOccupied() ? Engine.ConcentricFindSquare(TargetSquare, 10) : TargetSquare;
						if (Square == null)
						{
							Engine.FizzleSquare(TargetSquare);
						}
						else
						{
							Engine.Generator.PlaceSpecificCharacter(Square, Effect.ObjectEntity);

							// The placement result is read back from the square. If no character
							// appeared, the effect fizzles.
							var Character = Square.Character;
							if (Character == null)
							{
								Engine.FizzleSquare(Square);
							}
							else
							{
								var Asset = GetDestructAsset();

								Engine.ConductCount(SourceCharacter, C => C.Animations);

								var Delay = Engine.GetMoveDelay(Character);
								Engine.SetBusy(Character, Delay);

								Engine.AnimateAsset(Character, Asset, CharacterLevel);

								Engine.Journal.AnimateAsset(SourceCharacter, Asset);

								// Animated uncursed items are always corrupted. Animated cursed
								// items are corrupted only half the time.
								if (!Asset.IsCursed() || RandomSupport.Hit(Chance.OneIn2))
									CorruptAnimated(Character);

								Engine.Story.FadingIn(Delay, Character);
							}
						}
					}

					// Looks for a random asset on the floor first, then in the target character's
					// carried items, and may return null.
					Asset GetDestructAsset()
					{
						var DestructAssetList = TargetSquare.GetAssets().Where(DestructAsset);
						var Asset = RandomSupport.GetRandomOrNull(DestructAssetList);

						if (Asset == null)
						{
							DestructAssetList = TargetCharacter.Inventory.GetCarriedAssets().Where(DestructAsset);
							Asset = RandomSupport.GetRandomOrNull(DestructAssetList);
						}

						return Asset;
					}
				}
				else if (TargetSquare.Boulder != null)
				{
					var Boulder = TargetSquare.Boulder;
					// The boulder is lifted off first and put back on each failure path, so a
					// failed animation leaves the square unchanged. The trap and fixture branches
					// below follow the same pattern.
					TargetSquare.SetBoulder(null);

					// animating a block: search in concentric squares for empty space, to prevent conjuring a block into an actor.
					var Square = TargetSquare.IsOccupied() ? Engine.ConcentricFindSquare(TargetSquare, 10) : TargetSquare;
					if (Square == null)
					{
						Engine.FizzleSquare(TargetSquare);
						TargetSquare.SetBoulder(Boulder);
					}
					else
					{
						Engine.Generator.PlaceSpecificCharacter(Square, Effect.ObjectEntity);

						var Character = Square.Character;
						if (Character == null)
						{
							Engine.FizzleSquare(Square);
							TargetSquare.SetBoulder(Boulder);
						}
						else
						{
							Engine.ConductCount(SourceCharacter, C => C.Animations);

							var Delay = Engine.GetMoveDelay(Character);
							Engine.SetBusy(Character, Delay);

							Engine.AnimateBoulder(Character, Boulder, CharacterLevel);

							Engine.Journal.AnimateBoulder(SourceCharacter, Boulder);

							CorruptAnimated(Character);

							Engine.Story.FadingIn(Delay, Character);
						}
					}
				}
				else if (TargetSquare.Trap != null)
				{
					var Trap = TargetSquare.Trap;
					TargetSquare.SetTrap(null);

					// animating a spot: search in concentric squares for empty space.
					var Square = TargetSquare.IsOccupied() ? Engine.ConcentricFindSquare(TargetSquare, 10) : TargetSquare;
					if (Square == null)
					{
						Engine.FizzleSquare(TargetSquare);
						TargetSquare.SetTrap(Trap);
					}
					else
					{
						Engine.Generator.PlaceSpecificCharacter(Square, Effect.ObjectEntity);

						var Character = Square.Character;
						if (Character == null)
						{
							Engine.FizzleSquare(Square);
							TargetSquare.SetTrap(Trap);
						}
						else
						{
							Engine.ConductCount(SourceCharacter, C => C.Animations);

							var Delay = Engine.GetMoveDelay(Character);
							Engine.SetBusy(Character, Delay);

							Engine.AnimateTrap(Character, Trap, CharacterLevel);

							Engine.Journal.AnimateTrap(SourceCharacter, Trap);

							CorruptAnimated(Character);

							Engine.Story.FadingIn(Delay, Character);
						}
					}
				}
				else if (TargetSquare.Fixture != null)
				{
					var Fixture = TargetSquare.Fixture;
					TargetSquare.SetFixture(null);

					var Square = TargetSquare.IsOccupied() ? Engine.ConcentricFindSquare(TargetSquare, 10) : TargetSquare; // search in concentric squares for empty space.
					if (Square == null)
					{
						Engine.FizzleSquare(TargetSquare);
						TargetSquare.SetFixture(Fixture);
					}
					else
					{
						Engine.Generator.PlaceSpecificCharacter(Square, Effect.ObjectEntity);

						var Character = Square.Character;
						if (Character == null)
						{
							Engine.FizzleSquare(Square);
							TargetSquare.SetFixture(Fixture);
						}
						else
						{
							Engine.ConductCount(SourceCharacter, C => C.Animations);

							var Delay = Engine.GetMoveDelay(Character);
							Engine.SetBusy(Character, Delay);

							Engine.AnimateFixture(Character, Fixture, CharacterLevel);

							Engine.Journal.AnimateFixture(SourceCharacter, Fixture);

							CorruptAnimated(Character);

							Engine.Story.FadingIn(Delay, Character);
						}
					}
				}
			}

			bool IsAnimateAsset(Asset TestAsset)
			{
				// An item can be animated if it is a corpse whose entity element is not resisted,
				// or if it has the Animate capacity. Corpse candidates go on to be revived.
				return ((TestAsset.IsCorpse() && !Engine.CheckResistance(null, TestAsset.Entity!.Element)) ||
					TestAsset.HasCapacity(AssetCapacity.Animate));
			}

			// Temporarily gives the animated character the source character's inventory so that
			// magical assets can be visited. It then restores the animated character's own items
			// and rerolls parts of its make-up.
			void CorruptAnimated(Character AnimatedCharacter)
			{
				// Snapshots the animated character's starting items so they can be restored after
				// the borrowed inventory is used.
				var StarterInventory = new EntityInventory(AnimatedCharacter.GetEntity());
				StarterInventory.CopyFrom(AnimatedCharacter.Inventory);
				AnimatedCharacter.Inventory.CopyFrom(SourceCharacter.Inventory);

				Engine.CalculateStatistic(AnimatedCharacter);

				// Magical assets are visited half the time for summoned-animated characters. They
				// are always visited when the target square has no fixture with an effigy.
				if ((PropertyHelper.Includes(AnimatedCharacter.Property, Engine.PropertyLookup.SummonedAnimated.Set) && RandomSupport.Hit(Chance.OneIn2)) || TargetSquare.Fixture?.Effigy == null)
					Engine.VisitMagicalAssets(AnimatedCharacter);

				// revert back to other assets.
				AnimatedCharacter.Inventory.CopyFrom(StarterInventory);

				// corrupt properties.
				if (RandomSupport.Hit(Chance.OneIn3))
					Engine.ResetPropertySet(AnimatedCharacter);
				// The three resets roll separately at 1 in 3 each, so any combination, including
				// none, can happen.
				if (RandomSupport.Hit(Chance.OneIn3))
					Engine.ResetPersonalities(AnimatedCharacter);
				if (RandomSupport.Hit(Chance.OneIn3))
					Engine.ResetAbilities(AnimatedCharacter);
			}
		}
		/// <summary>
		/// Calls the source character's party to it through FollowLeader, centred on the source's
		/// current square.
		/// </summary>
		private void RecallParty(Interaction Interaction, RecallPartyEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;

			if (SourceCharacter != null)
			{
				Engine.FollowLeader(SourceCharacter, null, SourceCharacter.Square, true);
			}
		}
		private void RemoveTransient(Interaction Interaction, RemoveTransientEffect Effect)
		{
			var TargetEffectCharacter = Interaction.TargetCharacter;

			if (TargetEffectCharacter != null)
			{
				// Removing any property that is not marked unwanted counts as hostile, since it
				// strips something beneficial.
				if (Effect.PropertyArray.Any(P => !P.Unwanted))
					Engine.MakeHostile(Interaction, true);

				// Each listed property is removed separately, with the source character credited
				// as the remover.
				foreach (var Property in Effect.PropertyArray)
					Engine.RemoveTransient(Interaction.SourceCharacter, TargetEffectCharacter, Property);
			}
		}
	}
}
