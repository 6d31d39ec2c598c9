/*
 * Handlers for effects that create, convert, move, detect, drain and destroy things. Each is
 * reached through the Reactor's typeswitch by its effect type and receives the Interaction that
 * names the source and the target. Most first resolve a target square or character and return
 * quietly when it is missing. They then fizzle, show a resistance, or make the change through
 * Engine and Generator, queueing its animation and sound on Engine.Story. Several fall back from
 * the target square to the source square, or from a targeted asset to everything the character
 * owns. The private helpers at the end are shared among these handlers.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
	internal sealed partial class Reactor
	{
		private void AdjustDifficulty(Interaction Interaction, AdjustDifficultyEffect Effect)
		{
			// Falls back to the source square, so an effect with no target adjusts the map the
			// source is standing on.
			var TargetSquare = Interaction.TargetSquare ?? Interaction.SourceSquare;
			if (TargetSquare != null)
			{
				// An unset difficulty (zero) is first read as the one the generator uses, so the
				// adjustment always moves from the difficulty in effect; it never falls below 1.
				var Map = TargetSquare.Map;
				// Example: a difficulty of 5 in effect with an adjustment of -7 gives max(1, -2),
				// which is 1.
				Map.SetDifficulty(Math.Max(1, Engine.Generator.MaximumDifficulty(Map) + Effect.Adjustment));

				if (Effect.Sonic != null)
					Engine.Story.Emitting(TargetSquare, Effect.Sonic, 10);
			}
		}
		private void Alerting(Interaction Interaction, AlertingEffect Effect)
		{
			// The range is rolled again on each use and converted to squares. Without a target
			// square, the alert centres on the source square.
			Engine.AlertArea(Interaction.TargetSquare ?? Interaction.SourceSquare, Range.FromSquares(RandomSupport.Roll(Effect.Range)));
		}
		private void Amnesia(Interaction Interaction, AmnesiaEffect Effect)
		{
			// The work runs inside IfActor because memory belongs to the actor's player, not to
			// the character. A target that is off the map forgets nothing.
			Engine.IfActor(Interaction.TargetCharacter, Actor =>
			{
				var Square = Actor.Character.Square;
				if (Square == null)
					return;

				// As with mapping, Sq0 means the whole map.
				if (Effect.Range == Range.Sq0)
				{
					Actor.Player.RemoveMemory(Square.Map);
				}
				else
				{
					var Memory = Actor.Player.GetMemory(Square.Map);
					// Squares are filtered by HasLocation first, so ForceLocation is only asked
					// for locations the memory already holds before each one is removed.
					foreach (var ForgetSquare in Square.Map.GetSquares(Engine.SurroundingRegion(Square, Effect.Range)).Where(Memory.HasLocation))
						Memory.RemoveLocation(Memory.ForceLocation(ForgetSquare));
				}

				// The journal entry is written in both branches, whether the whole map or only an
				// area was forgotten.
				Engine.Journal.AmnesiaCharacter(Actor.Character);
			});
		}
		private void AreaTransient(Interaction Interaction, AreaTransientEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			var SourceCharacter = Interaction.SourceCharacter;

			// Everyone of the kinds (any kind when none are given) within Sq10, except the source;
			// worm tails count as their head.
			var AreaCharacterArray = TargetSquare.Map.GetSquares(Engine.SurroundingRegion(TargetSquare, Range.Sq10))
				.Select(S => S.Character?.IsWormTail() == true ? S.Character.Worm.Head : S.Character)
				.Where(C => C != null && C != SourceCharacter && !C.Deceased && (Effect.KindArray == null || Effect.KindArray.Length == 0 || Effect.KindArray.Any(C.IsKindOf)))
				.Distinct()
				.ToArray();

			// An unwanted property first turns each affected character hostile to the source, and
			// only then is the transient applied.
			foreach (var AreaCharacter in AreaCharacterArray)
			{
				if (Effect.Property.Unwanted)
					Engine.MakeHostile(SourceCharacter, AreaCharacter);

				// Because tails were mapped to their heads and then made Distinct, a long worm
				// gets the transient once, not once per segment.
				Engine.ExtendTransient(SourceCharacter, AreaCharacter, Effect.Property, Effect.Duration);
			}
		}
		private void AssessItem(Interaction Interaction, AssessItemEffect Effect)
		{
			// With a targeted asset only that asset is assessed; otherwise every asset the target
			// character owns is assessed, and none are assessed when there is no target.
			foreach (var Asset in TargetOrOwnedAssets(Interaction))
				Asset.SetAssessed();
		}
		private void Backfire(Interaction Interaction, BackfireEffect Effect)
		{
			// The nested effects turn back on whoever caused them.
			var SourceCharacter = Interaction.SourceCharacter;
			// The new interaction puts the source character in both the source and target roles,
			// with no target asset and the direction reversed, so the nested effects land on the
			// caster. A source that is off the map makes the backfire do nothing.
			if (SourceCharacter != null && SourceCharacter.Square != null)
				Engine.ApplyEffects(new Interaction(Interaction.SourceSquare, SourceCharacter, Interaction.SourceAsset, Interaction.SourceFixture, SourceCharacter.Square, SourceCharacter, null, Interaction.Direction.Reverse(), Interaction.Cause), Effect.Apply.Effects);
		}
		private void BlinkEntity(Interaction Interaction, BlinkEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter.Square == null)
				return;

			// With a direction, the whole move is left to Engine.BlinkCharacter; only the
			// undirected case is handled here.
			if (Interaction.Direction != Direction.None)
			{
				Engine.BlinkCharacter(TargetCharacter, Interaction.Direction);
			}
			else
			{
				// Without a direction the blink lands on a random square in view, up to four away.
				var BlinkSquare = TargetCharacter.Square.GetAdjacentSquares(4).Where(S => Engine.CanEnter(S, TargetCharacter) && S.IsObservable(TargetCharacter.Square)).GetRandomOrNull();
				if (BlinkSquare == null)
				{
					Engine.FizzleCharacter(TargetCharacter);
				}
				else
				{
					// The character is kept busy for one move's delay, which is also the length of
					// the blink and the fade-in, and then AutoPickup runs on the landing square.
					var Delay = Engine.GetMoveDelay(TargetCharacter);
					Engine.SetBusy(TargetCharacter, Delay);
					Engine.BlinkingCharacter(TargetCharacter, BlinkSquare, Delay);
					Engine.Story.FadingIn(Delay, TargetCharacter);
					Engine.AutoPickup(TargetCharacter);
				}
			}
		}
		private void BreakFeature(Interaction Interaction, BreakFeatureEffect Effect)
		{
			// Only an intact fixture of the feature (any feature when none is given) breaks.
			var TargetSquare = Interaction.TargetSquare;
			var Fixture = TargetSquare?.Fixture;
			if (Fixture != null && !Fixture.Broken && (Effect.Feature == null || Fixture.Feature == Effect.Feature))
			{
				// The local Fixture was captured before BreakFixture runs, and that same object
				// supplies the journal entry, the sound and the revealed glyph afterwards.
				Engine.Generator.BreakFixture(TargetSquare);

				if (Interaction.SourceCharacter != null)
					Engine.Journal.BreakFixture(Interaction.SourceCharacter, Fixture);

				if (Fixture.Feature.Sonic != null)
					Engine.Story.Emitting(TargetSquare, Fixture.Feature.Sonic, 10);
				Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Fixture.Glyph, Inv.Colour.Black);
			}
		}
		private void Cancellation(Interaction Interaction, CancellationEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter.Deceased)
				return;

			// Resistance ends the effect before anything else, so a resisting target is not even
			// made hostile.
			if (Effect.Element != null && Engine.CheckResistance(TargetCharacter, Effect.Element))
			{
				Engine.ResistSquare(TargetCharacter.Square);
				return;
			}

			// Each of the following steps is controlled by its own flag on the effect, and any
			// number of them can apply in a single use.
			Engine.MakeHostile(Interaction);

			var TargetAsset = Interaction.TargetAsset;
			if (TargetAsset != null && TargetAsset.CanCancel())
				Engine.CancelAsset(SourceCharacter, TargetCharacter, TargetAsset);

			if (Effect.ResetRandomEquipment)
			{
				var EquipAsset = TargetCharacter.Inventory.GetEquippedAssets().Where(A => A.CanCancel()).GetRandomOrNull();
				if (EquipAsset != null)
					Engine.CancelAsset(SourceCharacter, TargetCharacter, EquipAsset);
			}

			if (Effect.RemoveAllTransients)
			{
				// The transients are copied first so that each removal does not change the
				// sequence being walked.
				foreach (var Transient in TargetCharacter.GetTransients().ToArray())
					Engine.RemoveTransient(SourceCharacter, TargetCharacter, Transient.Property);
			}

			if (Effect.RemoveRandomTalent)
			{
				var TalentProperty = Engine.Manifest.Properties.GetProperties(TargetCharacter.AcquiredTalentSet).GetRandomOrNull();
				if (TalentProperty != null)
					Engine.LoseTalent(SourceCharacter, TargetCharacter, TalentProperty);
			}

			if (Effect.RemoveRandomResistance)
			{
				// Only one acquired resistance is chosen; adjusting by minus its own Percent takes
				// the whole amount away, so 30 becomes an adjustment of -30.
				var Resistance = TargetCharacter.AcquiredResistances.GetRandomOrNull();
				if (Resistance != null)
					Engine.AdjustResistance(SourceCharacter, TargetCharacter, Resistance.Element, -Resistance.Percent, 0);
			}

			if (Effect.Unpolymorphs && TargetCharacter.IsPolymorphed())
				Engine.UnpolymorphCharacter(TargetCharacter, false);

			if (Effect.Unafflicts && TargetCharacter.IsAfflicted())
				Engine.UnafflictCharacter(TargetCharacter);

			if (Effect.Unpunishes && TargetCharacter.IsPunished())
				Engine.UnpunishCharacter(TargetCharacter);

			// An ally held by magic goes its own way.
			if (Effect.BreakAllyLoyalty && !Engine.IsActor(TargetCharacter))
				Engine.DismissAlly(TargetCharacter);
		}
		private void CaptureEntity(Interaction Interaction, CaptureEntityEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var PorterAsset = Interaction.SourceAsset;
			var TargetCharacter = Interaction.TargetCharacter;
			// The source asset must be an item with Confinement. A character cannot capture itself
			// or one that is already off the map.
			if (PorterAsset == null || !PorterAsset.Item.Confinement || TargetCharacter == null || TargetCharacter == SourceCharacter || TargetCharacter.Square == null)
				return;

			// Actors, uniques, worms, mounts and riders, anything bigger than the porter, and a porter
			// already holding someone all fail; the target is angered instead.
			if (PorterAsset.Character != null || Engine.IsActor(TargetCharacter) || TargetCharacter.GetEntity().IsUnique || TargetCharacter.IsWormHead() || TargetCharacter.IsWormTail() ||
				TargetCharacter.Steed != null || TargetCharacter.Rider != null || TargetCharacter.GetSize() > PorterAsset.GetSize())
			{
				Engine.FizzleCharacter(TargetCharacter);

				if (Effect.AngerProperty != null)
					Engine.ExtendTransient(SourceCharacter, TargetCharacter, Effect.AngerProperty, Effect.AngerDice);
				return;
			}

			// The move delay is read while the target is still on the map, and it sets the length
			// of the fade-out.
			var CaptureDelay = Engine.GetMoveDelay(TargetCharacter);

			Engine.DismissAlly(TargetCharacter);
			TargetCharacter.Decision.Cancel();
			Engine.Story.Cancel(TargetCharacter);
			Engine.Story.FadingOut(CaptureDelay, TargetCharacter, TargetCharacter.Square);
			// Move(null) takes the character off the map. It is then marked dormant and stored in
			// the porter with SetCharacter, which also makes PorterAsset.Character non-null so a
			// second capture fails.
			TargetCharacter.Move(null);
			TargetCharacter.SetDormant(true);

			PorterAsset.SetCharacter(TargetCharacter);
			if (SourceCharacter != null)
				Engine.AdjustAsset(SourceCharacter, PorterAsset);
		}
		private void ChargingItem(Interaction Interaction, ChargingItemEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null)
				return;

			// The targeted asset first, then other owned assets with charges.
			var ChargeAssetArray = new[] { Interaction.TargetAsset }.Concat(TargetCharacter.Inventory.GetOwnedAssets()).Where(A => A != null && A.Charges != null).Distinct().Take(RandomSupport.Roll(Effect.Items)).ToArray();
			// Example: if Items rolls 2, the targeted asset (when it has charges) and the first
			// other charged asset are taken; Distinct keeps the targeted one from counting twice.
			if (ChargeAssetArray.Length == 0)
			{
				Engine.FizzleCharacter(TargetCharacter);
				return;
			}

			foreach (var ChargeAsset in ChargeAssetArray)
			{
				var Charges = ChargeAsset.Charges;
				// Charges are clamped to capacity: with 5 remaining out of 6 and a roll of 3, the
				// result is min(6, 8), which is 6.
				Charges.Remaining = Math.Min(Charges.Capacity, Charges.Remaining + RandomSupport.Roll(Effect.Charge));

				Engine.Story.Invoking(Delay.HalfSecond, TargetCharacter.Square, ChargeAsset, Inv.Colour.Gold);
			}
		}
		private void CharmEntity(Interaction Interaction, CharmEntityEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			if (SourceCharacter == null || TargetCharacter == null || TargetCharacter == SourceCharacter || TargetCharacter.Deceased)
				return;

			// A missing or empty kind list allows any kind; otherwise the target must be one of
			// the listed kinds, or the effect does nothing at all.
			if (Effect.KindArray != null && Effect.KindArray.Length > 0 && !Effect.KindArray.Any(TargetCharacter.IsKindOf))
				return;

			// As with pacifying, revenants and uniques always resist.
			if (TargetCharacter.Revenant || TargetCharacter.GetEntity().IsUnique || (Effect.Element != null && Engine.CheckResistance(TargetCharacter, Effect.Element)))
			{
				Engine.ResistSquare(TargetCharacter.Square);
			}
			else
			{
				// A zero duration charms for good.
				var Forever = Effect.Duration == Delay.Zero;
				// A timed charm counts from the current adventure clock, so a Duration of 100
				// lasts until that clock plus 100. A zero duration passes Clock.Zero, which Party
				// treats as loyal forever.
				Engine.CharmCharacter(SourceCharacter, TargetCharacter, Forever ? Clock.Zero : Engine.Adventure.Clock, Effect.Duration);
			}
		}
		private void CloneSourceEntity(Interaction Interaction, CloneSourceEntityEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			// The clones appear around the character's own square and need it to be on the map;
			// the count comes straight from the effect. CloneTargetEntity below does the same for
			// the target.
			if (SourceCharacter != null && SourceCharacter.Square != null)
				Engine.CloneCharacter(SourceCharacter, SourceCharacter.Square, Effect.SourceCount);
		}
		private void CloneTargetEntity(Interaction Interaction, CloneTargetEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null && TargetCharacter.Square != null)
				Engine.CloneCharacter(TargetCharacter, TargetCharacter.Square, Effect.TargetCount);
		}
		private void Concealing(Interaction Interaction, ConcealingEffect Effect)
		{
			// The opposite of searching: closed doors turn secret and traps hide again.
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			// The detecting animation plays over the whole range even when nothing ends up
			// concealed.
			Engine.Story.Detecting(TargetSquare, Effect.Range.GetSquares(), ColourHelper.Opacity(Inv.Colour.Purple, 0.25f));

			// Squares outside any zone are skipped entirely.
			foreach (var Square in TargetSquare.Map.GetSquares(Engine.SurroundingRegion(TargetSquare, Effect.Range)).Where(S => S.Zone != null))
			{
				var Concealed = false;

				// A door turns secret only where it has a wall look to take.
				if (Square.Door != null && Square.Door.IsClosed && !Square.Door.Secret && (Square.Door.SecretBarrier ?? Square.Door.Gate.DefaultSecretBarrier) != null)
				{
					Engine.Generator.ConcealDoor(Square);
					Concealed = true;
				}

				if (Square.Trap != null && Square.Trap.Revealed)
				{
					Square.Trap.SetRevealed(false);
					Concealed = true;
				}

				foreach (var Asset in Square.GetAssets().Where(A => A.Container != null && A.Container.Trapped && A.Container.Trap.Revealed))
				{
					Asset.Container.Trap.SetRevealed(false);
					Concealed = true;
				}

				// One caption is shown per square, however many doors, traps or containers were
				// hidden on it.
				if (Concealed)
					Engine.Story.Caption(Square, Inv.Colour.White, Literal.CONCEALED);
			}
		}
		private void ConnectPortal(Interaction Interaction, ConnectPortalEffect Effect)
		{
			// A passage of the portal at the source square leads to the target square.
			var SourceSquare = Interaction.SourceSquare;
			var TargetSquare = Interaction.TargetSquare;
			if (SourceSquare == null || TargetSquare == null)
				return;

			// The source square is used when it already has a passage or is bare floor; otherwise
			// ConcentricFindSquare searches outward from it for bare floor.
			var PortalSquare = SourceSquare.Passage != null || IsBareFloor(SourceSquare) ? SourceSquare : Engine.ConcentricFindSquare(SourceSquare, 10, IsBareFloor);
			if (PortalSquare == null)
			{
				Engine.FizzleSquare(SourceSquare);
				return;
			}

			// An existing passage is pointed at the new portal and destination in place instead of
			// a new one being placed.
			if (PortalSquare.Passage != null)
			{
				PortalSquare.Passage.SetPortal(Effect.Portal);
				PortalSquare.Passage.SetDestination(TargetSquare);
			}
			else
			{
				Engine.Generator.PlacePassage(PortalSquare, Effect.Portal, TargetSquare);
			}

			Engine.Story.Revealing(Delay.HalfSecond, PortalSquare, Effect.Portal.Glyph, Inv.Colour.Gold);
			if (Effect.Portal.Sonic != null)
				Engine.Story.Emitting(PortalSquare, Effect.Portal.Sonic, 10);
		}
		private void ConvertBarrier(Interaction Interaction, ConvertBarrierEffect Effect)
		{
			// Each square that ApplyLocality hands over is checked, and only walls made of
			// FromBarrier are replaced.
			Engine.ApplyLocality(Interaction.TargetSquare, Effect.Locality, Square =>
			{
				if (Square.Wall != null && Square.Wall.Barrier == Effect.FromBarrier)
				{
					Engine.Generator.ReplaceWall(Square, Effect.ToBarrier);
					// Square.Wall is read again after ReplaceWall, so the glyph shown is the one
					// the square has afterwards.
					Engine.Story.Revealing(Delay.HalfSecond, Square, Square.Wall.Glyph, Inv.Colour.Gold);
				}
			});
		}
		private void ConvertBlockToBarrier(Interaction Interaction, ConvertBlockToBarrierEffect Effect)
		{
			// The boulder sets into a solid wall of the surrounding barrier.
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null || TargetSquare.Boulder == null)
				return;

			// A character or a door on the square stops the boulder from setting into a wall.
			if (TargetSquare.Character != null || TargetSquare.Door != null)
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			// If the square gives no barrier to copy, a random barrier from the manifest is used.
			var Barrier = TargetSquare.GetBarrier() ?? Engine.Manifest.Barriers.List.GetRandom();

			// The boulder is broken before the wall is placed on the same square.
			Engine.BreakBoulder(Interaction.SourceCharacter, TargetSquare, false, false);
			Engine.PlaceWall(TargetSquare, Barrier, WallStructure.Solid, Delay.HalfSecond);
		}
		private void ConvertFeatureToDevice(Interaction Interaction, ConvertFeatureToDeviceEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			var Fixture = TargetSquare?.Fixture;
			// A square that already has a trap is left alone, as is a fixture of another feature
			// when a feature is named.
			if (Fixture == null || (Effect.Feature != null && Fixture.Feature != Effect.Feature) || TargetSquare.Trap != null)
				return;

			// What the fixture held falls out before it becomes the device.
			if (Fixture.Container != null)
			{
				foreach (var Asset in Fixture.Container.Stash.RemoveAll())
					Engine.PlaceAsset(Interaction.SourceCharacter, TargetSquare, Asset, true);
			}

			// The fixture is removed before the trap is placed, so the square never holds both.
			Engine.Generator.RemoveFixture(TargetSquare);
			Engine.PlaceTrap(TargetSquare, Interaction.SourceCharacter, Effect.Device, true);

			Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Effect.Device.Glyph, Inv.Colour.Purple);
			if (Effect.Device.TriggerSonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Device.TriggerSonic, 3);
		}
		private void ConvertGate(Interaction Interaction, ConvertGateEffect Effect)
		{
			// Follows the same pattern as ConvertBarrier, but for doors whose gate is FromGate.
			Engine.ApplyLocality(Interaction.TargetSquare, Effect.Locality, Square =>
			{
				if (Square.Door != null && Square.Door.Gate == Effect.FromGate)
				{
					Square.Door.SetGate(Effect.ToGate);
					Engine.Story.Revealing(Delay.HalfSecond, Square, Square.Door.Glyph, Inv.Colour.Gold);
				}
			});
		}
		private void ConvertGround(Interaction Interaction, ConvertGroundEffect Effect)
		{
			// Follows the same pattern for floors of FromGround; the glyph revealed is the new
			// ground's.
			Engine.ApplyLocality(Interaction.TargetSquare, Effect.Locality, Square =>
			{
				if (Square.Floor != null && Square.Floor.Ground == Effect.FromGround)
				{
					Engine.Generator.PlaceFloor(Square, Effect.ToGround);
					Engine.Story.Revealing(Delay.HalfSecond, Square, Effect.ToGround.Glyph, Inv.Colour.Gold);
				}
			});
		}
		private void ConvertItem(Interaction Interaction, ConvertItemEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			// Without a target square the character's square is used, and without a target asset a
			// random asset lying on that square is chosen.
			var TargetSquare = Interaction.TargetSquare ?? TargetCharacter?.Square;
			var Asset = Interaction.TargetAsset ?? TargetSquare?.GetAssets().GetRandomOrNull();
			if (Asset == null)
				return;

			// One of the listed items, else a generated item of the stock.
			var ConvertItem = (Effect.ItemArray ?? Array.Empty<Item>()).Where(I => I != Asset.Item).GetRandomOrNull()
				?? (Effect.Stock == null ? null : Engine.Manifest.Items.List.Where(I => I.Stock == Effect.Stock && I != Asset.Item && I.Rarity > 0 && !I.Grade.Unique).GetRandomOrNull());
			// Nothing happens when no item could be chosen or when the asset's grade is
			// indestructible.
			if (ConvertItem == null || Asset.Item.Grade.Indestructible)
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			// Without the whole stack only one of the stack is converted; once converted it goes where
			// the stack was.
			var IsSplit = !Effect.WholeStack && Asset.Quantity > 1;
			// Example: with WholeStack off and a Quantity of 5, one item is split off and
			// converted while the other four stay in Asset.
			var ConvertAsset = IsSplit ? Asset.Split(1) : Asset;

			if (TargetCharacter != null)
				Engine.Journal.ConvertAsset(TargetCharacter, ConvertAsset, ConvertItem);

			Engine.ConvertAsset(TargetSquare, TargetCharacter, ConvertAsset, ConvertItem);
			Engine.Story.Invoking(Delay.HalfSecond, TargetSquare, ConvertAsset, Inv.Colour.Gold);

			// A split from a stack the character still carries goes back into the inventory; any
			// other split lands on the square. An unsplit asset converted in place only gets
			// AdjustAsset for the target character.
			if (IsSplit && TargetCharacter != null && TargetCharacter.Inventory.HasAsset(Asset))
				Engine.GainCarriedAsset(TargetCharacter, ConvertAsset);
			else if (IsSplit)
				Engine.PlaceAsset(TargetCharacter, TargetSquare, ConvertAsset, true);
			else if (TargetCharacter != null)
				Engine.AdjustAsset(TargetCharacter, ConvertAsset);
		}
		private void ConvertVolatile(Interaction Interaction, ConvertVolatileEffect Effect)
		{
			Engine.ApplyLocality(Interaction.TargetSquare, Effect.Locality, Square =>
			{
				if (Square.Spill != null && Square.Spill.Volatile == Effect.FromVolatile)
				{
					// The new spill keeps the old spill's expiry, so conversion neither lengthens
					// nor shortens it.
					Engine.Generator.PlaceSpill(Square, Effect.ToVolatile, Square.Spill.Expiry);

					if (Effect.ToVolatile.Sonic != null)
						Engine.Story.Emitting(Square, Effect.ToVolatile.Sonic, 5);
				}
			});
		}
		private void CreateBarrier(Interaction Interaction, CreateBarrierEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			// Any wall, door, boulder, character, passage or fixture already on the square stops
			// the wall from being placed.
			if (TargetSquare.Wall != null || TargetSquare.Door != null || TargetSquare.Boulder != null || TargetSquare.Character != null || TargetSquare.Passage != null || TargetSquare.Fixture != null)
				Engine.FizzleSquare(TargetSquare);
			else
				Engine.PlaceWall(TargetSquare, Effect.Barrier, Effect.Structure, Delay.HalfSecond);
		}
		private void CreateBlock(Interaction Interaction, CreateBlockEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			var SourceCharacter = Interaction.SourceCharacter;

			// The target square first, then the squares around it; a boulder landing on a character
			// strikes it.
			bool CanDrop(Square Square) => IsBareFloor(Square) && Square.Boulder == null;

			// Each count drops one boulder: the target square first, then random free neighbours.
			// The loop fizzles and stops the first time no square is left.
			for (var Count = RandomSupport.Roll(Effect.Count); Count > 0; Count--)
			{
				var BlockSquare = CanDrop(TargetSquare) ? TargetSquare : TargetSquare.GetAdjacentSquares(1).Where(CanDrop).GetRandomOrNull();
				if (BlockSquare == null)
				{
					Engine.FizzleSquare(TargetSquare);
					break;
				}

				Engine.PlaceBoulder(BlockSquare, Effect.Block, false, true);

				// The impact uses the source character's level, or the difficulty the generator
				// gives the square when there is no source. The cause is the interaction's own
				// cause, else the block's name.
				if (BlockSquare.Character != null)
					Engine.ImpactBoulder(BlockSquare, SourceCharacter, BlockSquare.Character, SourceCharacter?.Level ?? Engine.Generator.MaximumDifficulty(BlockSquare), 10, Interaction.Cause ?? Effect.Block.Name);
			}
		}
		private void CreateDevice(Interaction Interaction, CreateDeviceEffect Effect)
		{
			// With demolition the device takes the place of any trap already there.
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			// Bare floor without a boulder is required; an existing trap blocks the device only
			// when Demolition is off.
			if (!IsBareFloor(TargetSquare) || TargetSquare.Boulder != null || (TargetSquare.Trap != null && !Effect.Demolition))
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			Engine.PlaceTrap(TargetSquare, Interaction.SourceCharacter, Effect.Device, true);

			Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Effect.Device.Glyph, Inv.Colour.Purple);
			if (Effect.Device.TriggerSonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Device.TriggerSonic, 3);
		}
		private void CreateEntity(Interaction Interaction, CreateEntityEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare ?? Interaction.SourceSquare;
			if (TargetSquare == null)
				return;

			if (Effect.Sonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Sonic, 10);

			// Each count is a separate spawn attempt, and a failed spot skips that attempt instead
			// of ending the loop.
			for (var Count = RandomSupport.Roll(Effect.Count); Count > 0; Count--)
			{
				// Arrivals come from somewhere else on the map; others appear at the target.
				var Spawn = Effect.Arriving ? Engine.RandomTeleportCharacterSquare(TargetSquare.Map, null, null)
					: TargetSquare.IsOccupied() ? Engine.ConcentricFindSquare(TargetSquare, 10, Engine.Generator.CanPlaceCharacter) : TargetSquare;
				// A square that has no floor or already has a character is skipped, whether it was
				// picked at random or searched for.
				if (Spawn == null || Spawn.Character != null || Spawn.Floor == null)
					continue;

				// Specific entities take precedence over kinds, and either of them over a random
				// character.
				if (Effect.EntityArray != null && Effect.EntityArray.Length > 0)
					Engine.Generator.PlaceSpecificCharacter(Spawn, Effect.EntityArray);
				else if (Effect.KindArray != null && Effect.KindArray.Length > 0)
					Engine.Generator.PlaceSpecificCharacter(Spawn, Effect.KindArray);
				else
					Engine.Generator.PlaceRandomCharacter(Spawn);

				// Spawn.Character is read after placement to get whoever the generator put there,
				// which may be nobody.
				var SpawnCharacter = Spawn.Character;
				if (SpawnCharacter != null)
					FadeInCharacter(SpawnCharacter);
			}
		}
		private void CreateFeature(Interaction Interaction, CreateFeatureEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			// A feature needs bare floor without a trap or boulder.
			if (!IsBareFloor(TargetSquare) || TargetSquare.Trap != null || TargetSquare.Boulder != null)
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			var Fixture = Engine.Generator.PlaceFixture(TargetSquare, Effect.Feature);

			Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Fixture.Glyph, Inv.Colour.Gold);
			if (Effect.Feature.Sonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Feature.Sonic, 10);
		}
		private void CreateGolem(Interaction Interaction, CreateGolemEffect Effect)
		{
			// The boulder on the target square, or else an item there, is shaped into a golem of its
			// material that serves the source.
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare == null)
				return;

			var SourceCharacter = Interaction.SourceCharacter;
			var Boulder = TargetSquare.Boulder;
			// An item is only sought when there is no boulder. Indestructible items are never
			// picked at random, but a targeted asset is taken as it is.
			var Asset = Boulder == null ? (Interaction.TargetAsset ?? TargetSquare.GetAssets().Where(A => !A.Item.Grade.Indestructible).GetRandomOrNull()) : null;
			var Material = Boulder?.Block.Material ?? Asset?.GetMaterial();

			// Candidates are non-unique entities of the kind named golem (matched ignoring case)
			// whose figure has the same material, minus any the world has made extinct.
			var GolemEntity = Material == null ? null : Engine.Manifest.Entities.List.Where(E => !E.IsUnique && E.Figure.Material == Material && string.Equals(E.Kind?.Name, "golem", StringComparison.OrdinalIgnoreCase)).Except(Engine.Adventure.World.GetExtinctEntities()).GetRandomOrNull();
			// A missing golem entity or a missing free square both end in a fizzle before the
			// boulder or item is destroyed.
			var GolemSquare = GolemEntity == null ? null : TargetSquare.Character == null ? TargetSquare : Engine.ConcentricFindSquare(TargetSquare, 10, Engine.Generator.CanPlaceCharacter);
			if (GolemSquare == null)
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			if (Boulder != null)
				Engine.BreakBoulder(SourceCharacter, TargetSquare, false, false);
			else
				Engine.EraseAsset(SourceCharacter, Interaction.TargetCharacter, TargetSquare, Asset);

			Engine.Generator.PlaceSpecificCharacter(GolemSquare, GolemEntity);

			var GolemCharacter = GolemSquare.Character;
			if (GolemCharacter != null)
			{
				FadeInCharacter(GolemCharacter);

				// The golem is charmed with a zero clock and zero duration, the same values
				// CharmEntity uses for a charm that lasts for good.
				if (SourceCharacter != null)
					Engine.CharmCharacter(SourceCharacter, GolemCharacter, Clock.Zero, Delay.Zero);
			}
		}
		private void CreateHorde(Interaction Interaction, CreateHordeEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare ?? Interaction.SourceSquare;
			if (TargetSquare == null)
				return;

			// The difficulty cap is read once from the target square and used both to pick random
			// hordes and to create them.
			var MaximumDifficulty = Engine.Generator.MaximumDifficulty(TargetSquare);

			for (var Count = RandomSupport.Roll(Effect.Count); Count > 0; Count--)
			{
				// On each count a listed horde is drawn; when none are listed, a random horde up
				// to the cap is chosen, and a null result skips that count.
				var Horde = (Effect.HordeArray ?? Array.Empty<Horde>()).GetRandomOrNull() ?? Engine.Generator.RandomHorde(0, MaximumDifficulty);
				if (Horde == null)
					continue;

				// A targeted horde gathers around the target; otherwise it turns up elsewhere on the map.
				var HordeSquare = Effect.Targeted ? TargetSquare : Engine.RandomTeleportCharacterSquare(TargetSquare.Map, null, null);
				if (HordeSquare == null)
					continue;

				var Party = Engine.CreateHorde(Horde, HordeSquare, 0, MaximumDifficulty);
				// The arrival sound plays only when CreateHorde returned a party.
				if (Party != null && Horde.ArriveSonic != null)
					Engine.Story.Emitting(HordeSquare, Horde.ArriveSonic, 20);
			}
		}
		private void CreateItem(Interaction Interaction, CreateItemEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare ?? Interaction.SourceSquare;
			if (TargetSquare == null)
				return;

			// Unique items the world already has are dropped once, before the loop, not on each
			// repeat.
			var ItemArray = (Effect.ItemArray ?? Array.Empty<Item>()).Where(I => !I.Grade.Unique || !Engine.Adventure.World.HasUniqueItem(I)).ToArray();

			for (var Repeat = RandomSupport.Roll(Effect.Repeat); Repeat > 0; Repeat--)
			{
				// A listed item, else a random item of a listed stock (of any stock when none are listed).
				var Quantity = Effect.Quantity.HasValue ? RandomSupport.Roll(Effect.Quantity.Value) : (int?)null;
				var Item = ItemArray.GetRandomOrNull();
				var Asset = Item != null ? Engine.Generator.CreateAsset(TargetSquare, Item, Quantity) : Engine.Generator.NewRandomAsset(TargetSquare, (Effect.StockArray ?? Array.Empty<Stock>()).GetRandomOrNull());
				if (Asset == null)
					continue;

				// For a random item the rolled quantity is applied afterwards, only to bundled
				// items and never below 1.
				if (Item == null && Quantity.HasValue && Asset.Item.IsBundled)
					Asset.SetQuantity(Math.Max(1, Quantity.Value));

				Engine.Story.Invoking(Delay.HalfSecond, TargetSquare, Asset, Inv.Colour.Gold);
				Engine.PlaceAsset(Interaction.SourceCharacter, TargetSquare, Asset);
			}
		}
		private void CreateVolatile(Interaction Interaction, CreateVolatileEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			// Nothing happens, not even a fizzle, when the generator says no spill can go here. A
			// duration roll of 3 sets the expiry 30 turns after now.
			if (TargetSquare == null || !Engine.Generator.CanPlaceSpill(TargetSquare))
				return;

			// Rolled in tens of turns, as transient durations are.
			Engine.Generator.PlaceSpill(TargetSquare, Effect.Volatile, Engine.Adventure.Clock + Delay.FromTurns(RandomSupport.Roll(Effect.DurationDice) * 10));

			if (Effect.Volatile.Sonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Volatile.Sonic, 5);
		}
		private void Death(Interaction Interaction, DeathEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter.Deceased || TargetCharacter.Square == null)
				return;

			if (Effect.KindArray != null && Effect.KindArray.Length > 0 && !Effect.KindArray.Any(TargetCharacter.IsKindOf))
				return;

			// The strike plays before the resistance check, so a resisted death is still shown.
			if (Effect.Strike != null)
			{
				Engine.Story.Emitting(TargetCharacter.Square, Effect.Strike.Sonic, 10);
				Engine.Story.Striking(Delay.HalfSecond, TargetCharacter.Square, Effect.Strike);
			}

			if (Effect.Element != null && Engine.CheckResistance(TargetCharacter, Effect.Element))
			{
				Engine.ResistSquare(TargetCharacter.Square);
				return;
			}

			// The source may be the target itself, as for a scripted death.
			Engine.MakeHostile(Interaction);
			// The effect's own cause takes precedence over the interaction's cause.
			Engine.KillCharacter(Interaction.SourceCharacter, TargetCharacter, Effect.Cause ?? Interaction.Cause);
		}
		private void DecapitateEntity(Interaction Interaction, DecapitateEntityEffect Effect)
		{
			// Only a character with the anatomy (a head) can lose it.
			var TargetCharacter = Interaction.TargetCharacter;
			// An effect without an anatomy lets any target be decapitated.
			if (TargetCharacter != null && (Effect.Anatomy == null || TargetCharacter.GetFigure().Has(Effect.Anatomy)))
				Engine.MurderCharacter(Interaction.SourceCharacter, TargetCharacter, MurderType.Decapitation, Effect.Strike, null);
		}
		private void DegradeItem(Interaction Interaction, DegradeItemEffect Effect)
		{
			// The targeted item, else a random owned one, falls to its downgrade item.
			var TargetCharacter = Interaction.TargetCharacter;
			var TargetSquare = Interaction.TargetSquare ?? TargetCharacter?.Square;
			var Asset = Interaction.TargetAsset != null && Interaction.TargetAsset.Item.CanDowngrade ? Interaction.TargetAsset : TargetCharacter?.Inventory.GetOwnedAssets().Where(A => A.Item.CanDowngrade).GetRandomOrNull();
			// An asset and a square are both needed; the character's square is used when no square
			// is targeted.
			if (Asset == null || TargetSquare == null)
				return;

			var DowngradeItem = Asset.Item.DowngradeItem;

			if (TargetCharacter != null)
				Engine.Journal.ConvertAsset(TargetCharacter, Asset, DowngradeItem);

			Engine.ConvertAsset(TargetSquare, TargetCharacter, Asset, DowngradeItem);
			Engine.Story.Invoking(Delay.HalfSecond, TargetSquare, Asset, Inv.Colour.Black);

			if (TargetCharacter != null)
				Engine.AdjustAsset(TargetCharacter, Asset);
		}
		private void DestroyBarrier(Interaction Interaction, DestroyBarrierEffect Effect)
		{
			// Only a wall of the barrier and structure (any, when not given) is removed.
			var TargetSquare = Interaction.TargetSquare;
			var Wall = TargetSquare?.Wall;
			// WallStructure.Auto on the effect stands for any structure, just as a null Barrier
			// stands for any barrier.
			if (Wall != null && (Effect.Barrier == null || Wall.Barrier == Effect.Barrier) && (Effect.Structure == WallStructure.Auto || Wall.Structure == Effect.Structure))
				Engine.RemoveWall(TargetSquare, Delay.HalfSecond);
		}
		private void DestroyVolatile(Interaction Interaction, DestroyVolatileEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			// Unlike ExtinguishVolatile, which only ends the spill's activity, this clears the
			// spill from the square.
			if (TargetSquare?.Spill != null && (Effect.Volatile == null || TargetSquare.Spill.Volatile == Effect.Volatile))
				TargetSquare.SetSpill(null);
		}
		private void Detect(Interaction Interaction, DetectEffect Effect)
		{
			Engine.IfActor(Interaction.TargetCharacter, Actor =>
			{
				var DetectSquare = Actor.Character.Square;
				if (DetectSquare == null)
					return;

				var Map = DetectSquare.Map;
				var Memory = Actor.Player.GetMemory(Map);
				// As with mapping, Sq0 means the whole map.
				var Region = Effect.Range == Range.Sq0 ? Map.Region : Engine.SurroundingRegion(DetectSquare, Effect.Range);

				Engine.Story.Detecting(DetectSquare, Effect.Range.GetSquares(), ColourHelper.Opacity(Inv.Colour.Gold, 0.25f));

				// An empty array detects every thing of its sort.
				bool Matches<T>(T[] Array, T Value) => Array.Length == 0 || Array.Contains(Value);

				foreach (var Square in Map.GetSquares(Region))
				{
					// An asset is recorded when it matches by stock under an item search or by
					// material under a material search; with an empty MaterialArray, every asset
					// on the square is recorded under a material search.
					var AssetArray = Square.GetAssets().Where(A => (Effect.Items && Matches(Effect.StockArray, A.Item.Stock)) || (Effect.Materials && Matches(Effect.MaterialArray, A.GetMaterial()))).ToArray();
					if (AssetArray.Length > 0)
						Memory.ForceLocation(Square).AssetArray = AssetArray.Select(Actor.Visualise).ToArray();

					var Character = Square.Character;
					// Characters are stored as their glyph, and the detecting actor itself is left
					// out.
					if (Effect.Entities && Character != null && Character != Actor.Character && (Effect.KindArray.Length == 0 || Effect.KindArray.Any(Character.IsKindOf)))
						Memory.ForceLocation(Square).Character = Character.GetGlyph();

					var Trap = Square.Trap;
					if (Effect.Devices && Trap != null && Matches(Effect.DeviceArray, Trap.Device))
					{
						// Revealing the trap is optional; its device glyph goes into memory either
						// way.
						if (Effect.RevealTraps && !Trap.Revealed)
							Engine.RevealTrap(Actor.Character, Square);

						Memory.ForceLocation(Square).ShowTrap(T => T.Device.Glyph);
					}

					var Boulder = Square.Boulder;
					// A boulder matches either by its block or by its material.
					if (Boulder != null && ((Effect.Blocks && Matches(Effect.BlockArray, Boulder.Block)) || (Effect.Materials && Matches(Effect.MaterialArray, Boulder.GetMaterial()))))
						Memory.ForceLocation(Square).ShowBoulder(B => B.GetGlyph());

					if (Effect.Gates && Square.Door != null && Matches(Effect.GateArray, Square.Door.Gate))
						Memory.ForceLocation(Square).ShowDoor();
				}
			});
		}
		private void Digging(Interaction Interaction, DiggingEffect Effect)
		{
			Engine.Digging(Interaction, Effect.Element);
		}
		private void DisarmEntity(Interaction Interaction, DisarmEntityEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter == SourceCharacter || TargetCharacter.Square == null)
				return;

			// A welded (cursed) weapon cannot be knocked away.
			var WieldAsset = Engine.GetPrimaryWield(TargetCharacter) ?? Engine.GetSecondaryWield(TargetCharacter);
			// Nothing is knocked away from an unarmed target; the secondary wield is used only
			// when there is no primary.
			if (WieldAsset == null || WieldAsset.IsCursed())
			{
				Engine.FizzleCharacter(TargetCharacter);
				return;
			}

			Engine.MakeHostile(Interaction);

			// The attribute is contested: each side's score is its chance.
			if (SourceCharacter != null && Effect.Attribute != null)
			{
				// Scores are raised to at least 1 so the chance always has a positive total; 12
				// against 8 gives a 12 in 20 chance.
				var SourceScore = Math.Max(1, SourceCharacter.GetActiveForm()[Effect.Attribute].Score);
				var TargetScore = Math.Max(1, TargetCharacter.GetActiveForm()[Effect.Attribute].Score);

				if (!RandomSupport.Hit(Chance.Of(SourceScore, SourceScore + TargetScore)))
				{
					Engine.FizzleCharacter(TargetCharacter);
					return;
				}
			}

			// The weapon is stripped, reported and sounded, and then dropped on the target's own
			// square.
			Engine.StripAsset(SourceCharacter, TargetCharacter, WieldAsset);
			Engine.Journal.DisarmAsset(TargetCharacter, WieldAsset);
			Engine.Story.Emitting(TargetCharacter.Square, WieldAsset.DropSonic, 10);
			Engine.PlaceAsset(TargetCharacter, TargetCharacter.Square, WieldAsset);
		}
		private void DiscoverItem(Interaction Interaction, DiscoverItemEffect Effect)
		{
			// Without an item, a random item not yet known is discovered.
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null)
				return;

			// Candidates are only items with an Appearance that the target has not yet discovered;
			// when there are none, nothing happens.
			var Item = Effect.Item ?? Engine.Manifest.Items.List.Where(I => I.Appearance != null && !TargetCharacter.Knowledge.IsDiscoveredItem(I)).GetRandomOrNull();
			if (Item != null)
				Engine.DiscoverItem(TargetCharacter, Item);
		}
		private void DivineItem(Interaction Interaction, DivineItemEffect Effect)
		{
			// Assets that cannot be divined are skipped.
			foreach (var Asset in TargetOrOwnedAssets(Interaction).Where(A => A.CanDivine()))
				Asset.SetDivined();
		}
		private void DrainLife(Interaction Interaction, DrainLifeEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter.Deceased || TargetCharacter.Square == null)
				return;

			// The source gains the life the target loses.
			var LifeBefore = Math.Max(0, TargetCharacter.GetLife().Points);

			Engine.HarmCharacter(SourceCharacter, TargetCharacter, Interaction.Direction, Effect.Element, Effect.Points, Modifier.Zero, Interaction.Cause);

			// Measuring the actual loss, with both values floored at 0, keeps overkill from being
			// gained: a target with 5 life hit for 9 drains only 5.
			var DrainPoints = LifeBefore - Math.Max(0, TargetCharacter.GetLife().Points);
			// A dead source, or one that drained itself, gains nothing.
			if (SourceCharacter != null && SourceCharacter != TargetCharacter && !SourceCharacter.Deceased && DrainPoints > 0)
				Engine.HealCharacter(SourceCharacter, SourceCharacter, Interaction.Direction, DrainPoints);
		}
		private void DrainMana(Interaction Interaction, DrainManaEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null || TargetCharacter.Deceased)
				return;

			// A resisting target only gets a caption here, not the ResistSquare call the other
			// handlers use.
			if (Effect.Element != null && Engine.CheckResistance(TargetCharacter, Effect.Element))
			{
				Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Literal.RESISTS);
				return;
			}

			Engine.MakeHostile(Interaction);

			// The source gains the mana the target loses.
			var ManaBefore = TargetCharacter.GetMana().Points;

			Engine.DiminishCharacter(SourceCharacter, TargetCharacter, RandomSupport.Roll(Effect.Points));

			// As with DrainLife, only the mana actually lost is given to the source.
			var DrainPoints = ManaBefore - TargetCharacter.GetMana().Points;
			if (SourceCharacter != null && SourceCharacter != TargetCharacter && DrainPoints > 0)
				Engine.EnergiseCharacter(SourceCharacter, SourceCharacter, DrainPoints);
		}
		private void ExceptSourceNonReplica(Interaction Interaction, ExceptSourceNonReplicaEffect Effect)
		{
			// Skipped only when the source is an original (non-replicated) item.
			if (Interaction.SourceAsset == null || Interaction.SourceAsset.Replicated)
				Engine.ApplyEffects(Interaction, Effect.Apply.Effects);
		}
		private void ExchangeEntity(Interaction Interaction, ExchangeEntityEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			var TargetCharacter = Interaction.TargetCharacter;
			// Both characters must be distinct and on the map.
			if (SourceCharacter == null || TargetCharacter == null || SourceCharacter == TargetCharacter || SourceCharacter.Square == null || TargetCharacter.Square == null)
				return;

			// Anchored characters, worm parts and shop residents keep their place.
			if (TargetCharacter.IsWormHead() || TargetCharacter.IsWormTail() || TargetCharacter.IsResident() || Engine.PropertyLookup.SpatialAnchoring.Found(Engine.GetPropertySet(TargetCharacter)))
				Engine.FizzleCharacter(TargetCharacter);
			else
				Engine.ExchangeCharacter(SourceCharacter, TargetCharacter);
		}
		private void ExtinguishVolatile(Interaction Interaction, ExtinguishVolatileEffect Effect)
		{
			// An extinguished spill stops being active but leaves its mark.
			var TargetSquare = Interaction.TargetSquare;
			var Spill = TargetSquare?.Spill;
			// Only a spill that is active at the current clock is extinguished.
			if (Spill != null && (Effect.Volatile == null || Spill.Volatile == Effect.Volatile) && Spill.IsActive(Engine.Adventure.Clock))
			{
				// Setting the expiry to now ends the spill at once.
				Spill.SetExpiry(Engine.Adventure.Clock);

				if (Spill.Volatile.Sonic != null)
					Engine.Story.Emitting(TargetSquare, Spill.Volatile.Sonic, 5);
			}
		}
		private void GainResistance(Interaction Interaction, GainResistanceEffect Effect)
		{
			// The rolled percent and the effect's cap go to AdjustResistance, the same call
			// Cancellation makes with a negative amount.
			if (Interaction.TargetCharacter != null)
				Engine.AdjustResistance(Interaction.SourceCharacter, Interaction.TargetCharacter, Effect.Element, RandomSupport.Roll(Effect.Percent), Effect.Cap);
		}
		private void Gather(Interaction Interaction, GatherEffect Effect)
		{
			// The reverse of repel: from the nearest ring outward, things are pulled one square
			// toward the source.
			var SourceCharacter = Interaction.SourceCharacter;
			var SourceSquare = Interaction.SourceSquare;
			if (SourceSquare == null)
				return;

			// Rings are processed from the inside out, so ring 1 has already been handled by the
			// time ring 2 pulls things into it.
			for (var Ring = 1; Ring <= Effect.Range.GetSquares(); Ring++)
			{
				// The frame is taken up front with ToArray, since the loop moves things between
				// squares.
				foreach (var Gathering in SourceSquare.GetFrameSquares(Ring).ToArray())
				{
					var Inward = Gathering.AsDirection(SourceSquare);
					var Entry = Gathering.Adjacent(Inward);
					// Nothing is pulled onto an obstructed square or one with a boulder.
					if (Entry == null || Entry.IsObstructed(true) || Entry.Boulder != null)
						continue;

					if (Effect.Items)
					{
						// Unique and replicated items stay, as with repel.
						foreach (var Asset in Gathering.GetAssets().Where(A => !A.Item.Grade.Unique && !A.Replicated).ToArray())
						{
							Gathering.RemoveAsset(Asset);
							Engine.Story.Projecting(Delay.HalfSecond, Gathering, Entry, Asset);
							Engine.LandAsset(SourceCharacter, Entry, Asset);
						}
					}

					if (Effect.Blocks && Gathering.Boulder != null && Entry.Character == null)
					{
						var Boulder = Gathering.Boulder;
						Engine.MoveBoulder(SourceCharacter, Gathering, Entry, Boulder);
						Engine.Story.Emitting(Entry, Boulder.GetSonic(), 20);
						Engine.Story.Rolling(Delay.HalfSecond, null, Entry, Boulder, Inward);
						// Once a boulder has moved, continue skips the character step for this
						// square.
						continue;
					}

					var Character = Gathering.Character;
					// Effect.Entities decides whether characters are considered at all;
					// ShoveCharacter may still leave them in place.
					if (Effect.Entities && Character != null)
						ShoveCharacter(Character, Entry);
				}
			}
		}
		private void GenocideEntity(Interaction Interaction, GenocideEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null)
				return;

			var Entity = TargetCharacter.GetEntity();
			// A unique entity is never wiped out, and with AllKind a target that has no kind
			// cannot be used.
			if (Entity.IsUnique || (Effect.AllKind && Entity.Kind == null))
			{
				Engine.FizzleCharacter(TargetCharacter);
				return;
			}

			// The entity (or its whole kind) can no longer be generated, and every one of them in the
			// world dies.
			var EntityArray = Effect.AllKind ? Entity.Kind.Entities.Where(E => !E.IsUnique).ToArray() : new[] { Entity };
			foreach (var GenocideEntity in EntityArray)
				Engine.Adventure.World.MakeExtinct(GenocideEntity);

			var JournalCharacter = Interaction.SourceCharacter ?? TargetCharacter;
			if (Effect.AllKind)
				Engine.Journal.GenocideKind(JournalCharacter, Entity.Kind);
			else
				Engine.Journal.GenocideEntity(JournalCharacter, Entity);

			// The victims are collected from every map into an array first, so the killings do not
			// change the sequence being walked.
			foreach (var GenocideCharacter in Engine.Adventure.World.Maps.SelectMany(M => M.GetCharacters()).Where(C => !C.Deceased && C.Square != null && EntityArray.Contains(C.GetEntity())).ToArray())
			{
				if (Effect.Strike != null)
					Engine.Story.Striking(Delay.HalfSecond, GenocideCharacter.Square, Effect.Strike);

				// KillCharacter is called here without a cause.
				Engine.KillCharacter(Interaction.SourceCharacter, GenocideCharacter);
			}
		}
		private void IdentifyItem(Interaction Interaction, IdentifyItemEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null)
				return;

			// The targeted item first; all unidentified owned items, or one at random. A sanctity
			// limits it to items of that sanctity.
			var AssetList = new[] { Interaction.TargetAsset }.Concat(TargetCharacter.Inventory.GetOwnedAssets().EnumerateRandom())
				.Where(A => A != null && !A.IsIdentified(TargetCharacter) && (Effect.Sanctity == null || A.Sanctity == Effect.Sanctity))
				.Distinct()
				.Take(Effect.All ? int.MaxValue : 1)
				.ToArray();

			// When nothing is left unidentified, the journal notes it and nothing else happens.
			if (AssetList.Length == 0)
			{
				Engine.Journal.IdentifiedAllAssets(TargetCharacter);
				return;
			}

			foreach (var Asset in AssetList)
			{
				Engine.IdentityAsset(TargetCharacter, Asset);
				Engine.Journal.IdentifyAsset(TargetCharacter, Asset);
				// Each asset is identified, reported and then adjusted for the character, in that
				// order.
				Engine.AdjustAsset(TargetCharacter, Asset);
			}
		}
		private void IncarcerateEntity(Interaction Interaction, IncarcerateEntityEffect Effect)
		{
			// The target is turned into a block that holds it as its prisoner.
			var TargetCharacter = Interaction.TargetCharacter;
			var TargetSquare = TargetCharacter?.Square;
			if (TargetCharacter == null || TargetSquare == null || TargetCharacter.Deceased)
				return;

			if (TargetCharacter.GetEntity().IsUnique || (Effect.Element != null && Engine.CheckResistance(TargetCharacter, Effect.Element)))
			{
				Engine.ResistSquare(TargetSquare);
				return;
			}

			// Worms, mounts, riders, engulfed characters and a square already holding a boulder
			// all fizzle, without the target being made hostile.
			if (TargetSquare.Boulder != null || TargetCharacter.IsWormHead() || TargetCharacter.IsWormTail() || TargetCharacter.Steed != null || TargetCharacter.Rider != null || TargetCharacter.IsEngulfed())
			{
				Engine.FizzleCharacter(TargetCharacter);
				return;
			}

			Engine.MakeHostile(Interaction);
			Engine.Journal.IncarcerateCharacter(TargetCharacter, Effect.Block);

			// An actor does not live on as a prisoner, and only a prison block can hold one.
			if (Engine.IsActor(TargetCharacter) || Effect.Block.Prison == null)
			{
				Engine.KillCharacter(Interaction.SourceCharacter, TargetCharacter, Effect.Block.Name);
				return;
			}

			Engine.DismissAlly(TargetCharacter);
			TargetCharacter.Decision.Cancel();
			Engine.Story.Cancel(TargetCharacter);
			// The character leaves its square before the boulder is placed there with it as
			// prisoner.
			TargetCharacter.Move(null);

			var Boulder = Engine.Generator.PlaceBoulder(TargetSquare, Effect.Block, false, false, null, TargetCharacter);
			Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Boulder.GetGlyph(), Inv.Colour.Gold);
			if (Effect.Block.MoveSonic != null)
				Engine.Story.Emitting(TargetSquare, Effect.Block.MoveSonic, 10);
		}
		private void LearnSpell(Interaction Interaction, LearnSpellEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter == null)
				return;

			// Scores of 3 or less are too low to learn from, as for reading rumours.
			if (Effect.Attribute != null)
			{
				var Ability = TargetCharacter.GetActiveForm()[Effect.Attribute];
				if (Ability.Score <= 3)
				{
					Engine.Journal.LackAbility(TargetCharacter, Effect.Attribute, Literal.READ.ToLower());
					Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Effect.Attribute).ToUpper()));
					return;
				}
			}

			var Spell = Effect.Spell;
			var Mastery = TargetCharacter.GetMastery(Spell);
			// Example: with Mana 10 and Spell.Level 4 the step is 3. Mastery level 3 leaves 1, so
			// it rises to 4; at level 4 it would leave -2, so it is reported as maximum.
			if (Mastery == null)
			{
				TargetCharacter.Knowledge.LearnSpell(Spell, 1);
				Engine.Journal.LearnSpell(TargetCharacter, Spell);
			}
			else if (Spell.Mana - Mastery.Level * (Spell.Level / 2 + 1) <= 0)
			{
				// Another level would bring the casting cost to nothing.
				Engine.Journal.MaximumSpell(TargetCharacter, Spell);
			}
			else
			{
				TargetCharacter.Knowledge.LearnSpell(Spell, Mastery.Level + 1);
				Engine.Journal.ImproveSpell(TargetCharacter, Spell);
			}

			Engine.Story.Symbol(Delay.HalfSecond, TargetCharacter.Square, Spell.Glyph);

			// The skill improves whether the spell was learnt, improved or already at its maximum.
			if (Effect.Skill != null)
				Engine.ImproveCompetency(TargetCharacter, Effect.Skill, false);
		}
		private void LiberateEntity(Interaction Interaction, LiberateEntityEffect Effect)
		{
			// A block holding a prisoner crumbles and the prisoner lives again.
			var TargetSquare = Interaction.TargetSquare;
			var Boulder = TargetSquare?.Boulder;
			if (Boulder == null || Boulder.Prisoner == null)
				return;

			var Prisoner = Boulder.Prisoner;
			// The prisoner returns to the block's square, or when someone stands there, to a
			// square found by ConcentricFindSquare that it can enter.
			var LiberateSquare = TargetSquare.Character == null ? TargetSquare : Engine.ConcentricFindSquare(TargetSquare, 10, S => Engine.CanEnter(S, Prisoner));
			if (LiberateSquare == null)
			{
				Engine.FizzleSquare(TargetSquare);
				return;
			}

			// The block is removed before the prisoner moves, so the square is free for it.
			TargetSquare.SetBoulder(null);
			Engine.Story.Revealing(Delay.HalfSecond, TargetSquare, Boulder.Block.Glyph, Inv.Colour.Black);

			// The prisoner is marked alive and detached from any square before MoveCharacter
			// places it.
			Prisoner.SetDeceased(false);
			Prisoner.SetSquare(null);
			Engine.MoveCharacter(Prisoner, LiberateSquare);

			FadeInCharacter(Prisoner);
			Engine.Journal.LiberateCharacter(Prisoner, Boulder.Block);
		}

		/// <summary>
		/// The targeted asset, or else everything the target character owns.
		/// </summary>
		private IEnumerable<Asset> TargetOrOwnedAssets(Interaction Interaction)
		{
			if (Interaction.TargetAsset != null)
				return new[] { Interaction.TargetAsset };

			// The copy made by ToArray lets callers change the assets while walking them; with no
			// target character the result is an empty array.
			return Interaction.TargetCharacter?.Inventory.GetOwnedAssets().ToArray() ?? Array.Empty<Asset>();
		}
		/// <summary>
		/// The character arrives: busy for one move while it fades in.
		/// </summary>
		private void FadeInCharacter(Character Character)
		{
			var MoveDelay = Engine.GetMoveDelay(Character);
			Engine.SetBusy(Character, MoveDelay);
			Engine.Story.FadingIn(MoveDelay, Character);
		}
		/// <summary>
		/// A floor with no wall, door, passage or fixture on it.
		/// </summary>
		private static bool IsBareFloor(Square Square) => Square.Floor != null && Square.Wall == null && Square.Door == null && Square.Passage == null && Square.Fixture == null;
	}
}
