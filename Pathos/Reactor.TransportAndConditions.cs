/*
 * Effect handlers for moving characters and items, clearing conditions and branching between
 * effect lists. Each method takes the current Interaction and one typed effect record, and acts
 * through Engine and RandomSupport; no other state is shared. The branching handlers test
 * something about the source, target or chance, then pass the same Interaction to
 * Engine.ApplyEffects with either ThenApply or ElseApply. This lets effect lists nest to any
 * depth. Shout is the one handler that builds fresh Interactions, one for each hearer.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
	internal sealed partial class Reactor
	{
		private void ReleaseEntity(Interaction Interaction, ReleaseEntityEffect Effect)
		{
			// The porter used lets its confined character out onto the target square.
			var PorterAsset = Interaction.SourceAsset != null && Interaction.SourceAsset.IsPorter() ? Interaction.SourceAsset : Interaction.TargetAsset;
			// The target-asset fallback on the line above is not tested, so IsPorter is checked
			// again here. The release lands on the target square, or on the source square when
			// there is no target square.
			if (PorterAsset != null && PorterAsset.IsPorter())
				Engine.ReleaseAsset(PorterAsset, Interaction.TargetSquare ?? Interaction.SourceSquare, false);
		}
		private void RouteEntity(Interaction Interaction, RouteEntityEffect Effect)
		{
			// The scripted character now keeps to the target square.
			var RouteCharacter = Interaction.SourceCharacter;
			if (RouteCharacter != null && Interaction.TargetSquare != null)
			{
				// A character that already has a Resident record just has its square updated;
				// otherwise the character and square go to Engine.Generator.ResidentSquare
				// instead.
				if (RouteCharacter.Resident != null)
					RouteCharacter.Resident.SetSquare(Interaction.TargetSquare);
				else
					Engine.Generator.ResidentSquare(RouteCharacter, Interaction.TargetSquare);
			}
		}
		private void Shout(Interaction Interaction, ShoutEffect Effect)
		{
			var SourceCharacter = Interaction.SourceCharacter;
			// A shout from an asset or fixture with no character uses the interaction's source
			// square.
			var ShoutSquare = SourceCharacter?.Square ?? Interaction.SourceSquare;
			// A shout with no source character always goes ahead; a character must pass CanVoice.
			if (ShoutSquare != null && (SourceCharacter == null || Engine.CanVoice(SourceCharacter)))
			{
				if (SourceCharacter != null)
					Engine.ExclaimCharacter(SourceCharacter, false);

				// Everyone within the rolled range who can hear takes the apply.
				var HearCharacterArray = ShoutSquare.GetAroundSquares(RandomSupport.Roll(Effect.RangeDice)).Select(S => S.Character).Where(C => C != null && C != SourceCharacter && Engine.CanHear(C)).ToArray();
				// The range is rolled once per shout, and the shouter is excluded. Hearers are
				// gathered into an array first, so the set is fixed before any apply runs. Each
				// hearer gets its own Interaction, with itself and its square as target, no target
				// asset, and the original source and cause kept.
				foreach (var HearCharacter in HearCharacterArray)
					Engine.ApplyEffects(new Interaction(ShoutSquare, SourceCharacter, Interaction.SourceAsset, Interaction.SourceFixture, HearCharacter.Square, HearCharacter, null, Interaction.Cause), Effect.Apply.Effects);
			}
		}
		private void TeleportEntity(Interaction Interaction, TeleportEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			// With no target character nothing happens. A null Effect.Property never blocks, so
			// the teleport always goes ahead, with no destination square given.
			if (TargetCharacter != null)
			{
				// A character with the effect's property holds its place.
				if (Effect.Property != null && Engine.GetPropertySet(TargetCharacter).Contains(Effect.Property))
					Engine.FizzleCharacter(TargetCharacter);
				else
					Engine.TeleportCharacter(TargetCharacter, null);
			}
		}
		private void TeleportItem(Interaction Interaction, TeleportItemEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			// The square falls back to the target character's own square.
			var TargetSquare = Interaction.TargetSquare ?? TargetCharacter?.Square;

			// One item goes: the targeted one, or a random one from the places the effect names.
			var TeleportAsset = Interaction.TargetAsset;
			if (TeleportAsset == null)
			{
				var CandidateList = new List<Asset>();
				if (Effect.Equipped && TargetCharacter != null)
					CandidateList.AddRange(TargetCharacter.Inventory.GetEquippedAssets());
				if (Effect.Carried && TargetCharacter != null)
					CandidateList.AddRange(TargetCharacter.Inventory.GetCarriedAssets());
				if (Effect.Floor && TargetSquare != null)
					CandidateList.AddRange(TargetSquare.GetAssets());

				// Items the target character is animating are left out. With no candidates, or no
				// flags set, the result is null and nothing moves.
				TeleportAsset = RandomSupport.GetRandomOrNull(CandidateList.Where(A => TargetCharacter == null || !TargetCharacter.IsAnimatedAsset(A)));
			}

			// A square is needed even for a directly targeted item, because its map is where the
			// destination is chosen.
			if (TeleportAsset != null && TargetSquare != null)
			{
				var TeleportSquare = Engine.RandomTeleportAssetSquare(TargetSquare.Map, TeleportAsset);
				if (TeleportSquare != null)
					Engine.TeleportAsset(TargetSquare, TargetCharacter, TeleportAsset, TeleportSquare);
			}
		}
		private void TeleportItemAway(Interaction Interaction, TeleportItemAwayEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			if (TargetSquare != null)
			{
				// The targeted item, or else everything lying on the target square.
				var AssetArray = Interaction.TargetAsset != null ? new[] { Interaction.TargetAsset } : TargetSquare.GetAssets().ToArray();
				foreach (var Asset in AssetArray)
				{
					// Each item rolls its own destination; an item with no valid square stays
					// where it is.
					var TeleportSquare = Engine.RandomTeleportAssetSquare(TargetSquare.Map, Asset);
					if (TeleportSquare != null)
						Engine.TeleportAsset(TargetSquare, Interaction.TargetCharacter, Asset, TeleportSquare);
				}
			}
		}
		private void Tinning(Interaction Interaction, TinningEffect Effect)
		{
			var TargetSquare = Interaction.TargetSquare;
			// A targeted corpse wins. Otherwise a random corpse on the target square is used, and
			// a null square yields an empty sequence, so nothing happens.
			var CorpseAsset = Interaction.TargetAsset != null && Interaction.TargetAsset.IsCorpse() ? Interaction.TargetAsset : RandomSupport.GetRandomOrNull(TargetSquare?.GetAssets().Where(A => A.IsCorpse()) ?? Array.Empty<Asset>());
			if (CorpseAsset != null)
			{
				// The entity is read before the conversion and handed to SetTin afterwards.
				var TinEntity = CorpseAsset.Character.GetEntity();
				// The source character, when present, counts as the one doing the tinning.
				var TinCharacter = Interaction.SourceCharacter ?? Interaction.TargetCharacter;

				// Only the journal entry needs a character; the conversion below still runs with a
				// null one.
				if (TinCharacter != null)
					Engine.Journal.ConvertAsset(TinCharacter, CorpseAsset, Effect.Tin);

				Engine.ConvertAsset(TargetSquare, TinCharacter, CorpseAsset, Effect.Tin);
				CorpseAsset.SetTin(TinEntity);

				if (Interaction.TargetCharacter != null)
					Engine.AdjustAsset(Interaction.TargetCharacter, CorpseAsset);
			}
		}
		private void Transition(Interaction Interaction, TransitionEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			var Level = TargetCharacter?.Square?.Map.Level;
			// No target character, or one not on a map, ends the transition silently.
			if (Level == null)
				return;

			// Unless the transition is fixed, a character with the spatial property keeps its level.
			if (!Effect.Fixed && Effect.SpatialProperty != null && Engine.GetPropertySet(TargetCharacter).Contains(Effect.SpatialProperty))
			{
				Engine.FizzleCharacter(TargetCharacter);
				return;
			}

			// Descend goes deeper, ascend goes up, otherwise either way; the site's levels bound the move.
			var Shift = RandomSupport.Roll(Effect.Adjustment);
			// Example: level index 3, a roll of 2 and Descend give 5; Ascend gives 1. Any other
			// traversal picks up or down with even odds.
			if (Effect.Traversal == Traversal.Ascend || (Effect.Traversal != Traversal.Descend && RandomSupport.Hit(Chance.OneIn2)))
				Shift = -Shift;

			var IndexArray = Level.Site.Levels.Select(L => L.Index).ToArray();
			// The shift is clamped to the site's lowest and highest level index. With indexes 1 to
			// 4, a move to 5 becomes 4.
			var Index = Math.Clamp(Level.Index + Shift, IndexArray.Min(), IndexArray.Max());
			// Indexes may have gaps, so the clamped index can match no level, which leads to a
			// fizzle.
			var DestinationLevel = Level.Site.Levels.FirstOrDefault(L => L.Index == Index);
			// A shift of zero, or a clamp back onto the current level, gives the same level and no
			// square, so the character fizzles.
			var DestinationSquare = DestinationLevel != null && DestinationLevel != Level ? Engine.RandomTeleportCharacterSquare(DestinationLevel.Map, null, TargetCharacter) : null;

			if (DestinationSquare == null)
			{
				Engine.FizzleCharacter(TargetCharacter);
			}
			else
			{
				Engine.TeleportCharacter(TargetCharacter, DestinationSquare);

				// The journal records the traversal only if the character really ended on the
				// destination map. A lower index is logged as Ascend.
				if (TargetCharacter.Square?.Map == DestinationLevel.Map)
					Engine.Journal.TraverseCharacter(TargetCharacter, Index < Level.Index ? Traversal.Ascend : Traversal.Descend, DestinationLevel.Map);
			}
		}
		private void TransportEntity(Interaction Interaction, TransportEntityEffect Effect)
		{
			// The scripted character is moved to the target square, or the nearest square it can enter.
			var TransportCharacter = Interaction.SourceCharacter;
			var TransportSquare = Interaction.TargetSquare;
			// Dead characters, and ones already on the target square, are left alone.
			if (TransportCharacter != null && !TransportCharacter.Deceased && TransportSquare != null && TransportCharacter.Square != TransportSquare)
			{
				if (!Engine.CanEnter(TransportSquare, TransportCharacter))
					TransportSquare = Engine.ConcentricFindSquare(TransportSquare, 10, S => Engine.CanEnter(S, TransportCharacter));

				if (TransportSquare != null)
					Engine.TeleportCharacter(TransportCharacter, TransportSquare, true);
			}
		}
		private void UnafflictEntity(Interaction Interaction, UnafflictEntityEffect Effect)
		{
			// This and the other Un handlers test the condition first, so the engine call only
			// runs on characters that have it.
			if (Interaction.TargetCharacter != null && Interaction.TargetCharacter.IsAfflicted())
				Engine.UnafflictCharacter(Interaction.TargetCharacter);
		}
		private void UnlessTargetHasProperty(Interaction Interaction, UnlessTargetHasPropertyEffect Effect)
		{
			// With no target character, the apply runs.
			if (Interaction.TargetCharacter == null || !Engine.GetPropertySet(Interaction.TargetCharacter).Contains(Effect.Property))
				Engine.ApplyEffects(Interaction, Effect.Apply.Effects);
		}
		private void UnlessTargetHasResistance(Interaction Interaction, UnlessTargetHasResistanceEffect Effect)
		{
			// With no target character the apply runs. A resistant target shows a white RESISTS
			// caption over its square instead.
			if (Interaction.TargetCharacter != null && Engine.CheckResistance(Interaction.TargetCharacter, Effect.Element))
				Engine.Story.Caption(Interaction.TargetCharacter.Square, Inv.Colour.White, Literal.RESISTS);
			else
				Engine.ApplyEffects(Interaction, Effect.Apply.Effects);
		}
		private void UnpolymorphEntity(Interaction Interaction, UnpolymorphEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			if (TargetCharacter != null && TargetCharacter.IsPolymorphed())
				Engine.UnpolymorphCharacter(TargetCharacter, Interaction.SourceCharacter == TargetCharacter);
		}
		private void UnpunishEntity(Interaction Interaction, UnpunishEntityEffect Effect)
		{
			if (Interaction.TargetCharacter != null && Interaction.TargetCharacter.IsPunished())
				Engine.UnpunishCharacter(Interaction.TargetCharacter);
		}
		private void UnstuckEntity(Interaction Interaction, UnstuckEntityEffect Effect)
		{
			if (Interaction.TargetCharacter != null && Interaction.TargetCharacter.IsStuck())
				Engine.UnstuckCharacter(Interaction.TargetCharacter);
		}
		private void WhenAfflicted(Interaction Interaction, WhenAfflictedEffect Effect)
		{
			// In these When handlers, a missing subject counts as a failed test and takes
			// ElseApply.
			var Afflicted = Interaction.TargetCharacter != null && Interaction.TargetCharacter.IsAfflicted();
			Engine.ApplyEffects(Interaction, (Afflicted ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenChance(Interaction Interaction, WhenChanceEffect Effect)
		{
			Engine.ApplyEffects(Interaction, (RandomSupport.Hit(Effect.Chance) ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenConfused(Interaction Interaction, WhenConfusedEffect Effect)
		{
			// Confusion is the acting character's impaired concentration.
			var ActCharacter = Interaction.SourceCharacter ?? Interaction.TargetCharacter;
			// A character that cannot concentrate is confused; with no character the result is not
			// confused.
			var Confused = ActCharacter != null && !Engine.CanConcentrate(ActCharacter);
			Engine.ApplyEffects(Interaction, (Confused ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenProbability(Interaction Interaction, WhenProbabilityEffect Effect)
		{
			// One check is picked, weighted by its factor.
			var Check = RandomSupport.GetRandomOrNull(Effect.GetChecks().ToProbability(C => C.Factor));
			if (Check != null)
				Engine.ApplyEffects(Interaction, Check.Apply.Effects);
		}
		private void WhenSourceBelowAppetite(Interaction Interaction, WhenSourceBelowAppetiteEffect Effect)
		{
			// The test is strictly below: a score equal to the threshold takes ElseApply.
			var Below = Interaction.SourceCharacter != null && Interaction.SourceCharacter.Nutrition.Score < Effect.Appetite.Threshold;
			Engine.ApplyEffects(Interaction, (Below ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenSourceHasProperty(Interaction Interaction, WhenSourceHasPropertyEffect Effect)
		{
			var Has = Interaction.SourceCharacter != null && Engine.GetPropertySet(Interaction.SourceCharacter).Contains(Effect.Property);
			Engine.ApplyEffects(Interaction, (Has ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenSourceKarma(Interaction Interaction, WhenSourceKarmaEffect Effect)
		{
			var HasStanding = Interaction.SourceCharacter != null && Interaction.SourceCharacter.Karma.Standing == Effect.Standing;
			Engine.ApplyEffects(Interaction, (HasStanding ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenSourceReplica(Interaction Interaction, WhenSourceReplicaEffect Effect)
		{
			var Replica = Interaction.SourceAsset != null && Interaction.SourceAsset.Replicated;
			Engine.ApplyEffects(Interaction, (Replica ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetAnimated(Interaction Interaction, WhenTargetAnimatedEffect Effect)
		{
			var Animated = Interaction.TargetCharacter != null && Interaction.TargetCharacter.IsAnimated();
			Engine.ApplyEffects(Interaction, (Animated ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetEntity(Interaction Interaction, WhenTargetEntityEffect Effect)
		{
			var TargetCharacter = Interaction.TargetCharacter;
			// Either list can match, and a null list is skipped.
			var Match = TargetCharacter != null && ((Effect.EntityArray != null && Effect.EntityArray.Contains(TargetCharacter.GetEntity())) || (Effect.KindArray != null && Effect.KindArray.Any(TargetCharacter.IsKindOf)));
			Engine.ApplyEffects(Interaction, (Match ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetGround(Interaction Interaction, WhenTargetGroundEffect Effect)
		{
			var Match = Interaction.TargetSquare?.Floor != null && Interaction.TargetSquare.Floor.Ground == Effect.Ground;
			Engine.ApplyEffects(Interaction, (Match ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetHasMaterial(Interaction Interaction, WhenTargetHasMaterialEffect Effect)
		{
			// A targeted item is judged before the character.
			var Material = Interaction.TargetAsset != null ? Interaction.TargetAsset.GetMaterial() : Interaction.TargetCharacter?.GetMaterial();
			// A targeted item decides even when a character is also targeted. A null material
			// always takes ElseApply.
			Engine.ApplyEffects(Interaction, (Material != null && Material == Effect.Material ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetHasProperty(Interaction Interaction, WhenTargetHasPropertyEffect Effect)
		{
			var Has = Interaction.TargetCharacter != null && Engine.GetPropertySet(Interaction.TargetCharacter).Contains(Effect.Property);
			Engine.ApplyEffects(Interaction, (Has ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetHasResistance(Interaction Interaction, WhenTargetHasResistanceEffect Effect)
		{
			var Resists = Interaction.TargetCharacter != null && Engine.CheckResistance(Interaction.TargetCharacter, Effect.Element);
			Engine.ApplyEffects(Interaction, (Resists ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WhenTargetItem(Interaction Interaction, WhenTargetItemEffect Effect)
		{
			var Match = Interaction.TargetAsset != null && Interaction.TargetAsset.Item == Effect.Item;
			Engine.ApplyEffects(Interaction, (Match ? Effect.ThenApply : Effect.ElseApply).Effects);
		}
		private void WithSourceSanctity(Interaction Interaction, WithSourceSanctityEffect Effect)
		{
			// Without a source item, the mundane apply runs.
			var Sanctity = Interaction.SourceAsset?.Sanctity ?? Engine.Manifest.Sanctities.Mundane;
			Engine.ApplyEffects(Interaction, Effect.GetApply(Sanctity).Effects);
		}
	}
}
