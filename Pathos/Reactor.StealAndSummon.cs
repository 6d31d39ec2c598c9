/*
 * Carries out a set of effect handlers on the Reactor. Each takes the Interaction that names the
 * source and target character, square and asset, plus an effect record holding the tuning values.
 * Each handler reads those, decides whether anything can happen (often calling FizzleCharacter
 * when not), then changes the world through Engine calls. It also queues animations and sounds on
 * Engine.Story and writes messages through Engine.Journal. Items marked Replicated, shared between
 * ReplicateItem and SpawnEntity, behave differently when they are replicated again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  internal sealed partial class Reactor
  {
    /// <summary>
    /// Pushes the contents of every square within Effect.Range one step away from the source
    /// square. Items, boulders and characters are each pushed only when the matching effect flag is
    /// set. The Hit sets record what has already been pushed, so a thing moved onto an Exit square
    /// is not pushed a second time if that square is enumerated later in the same call. Nothing
    /// happens without a source square.
    /// </summary>
    private void Repel(Interaction Interaction, RepelEffect Effect)
    {
      var SourceCharacter = Interaction.SourceCharacter;
      var SourceSquare = Interaction.SourceSquare;

      if (SourceSquare != null)
      {
        var HitBoulders = new HashSet<Boulder>();
        var HitCharacters = new HashSet<Character>();
        var HitAssets = new HashSet<Asset>();
        var HitSquares = new HashSet<Square>();

        foreach (var Contracting in SourceSquare.GetContractingSquares(Effect.Range))
        {
          // The source square has no outward direction from itself, so it is skipped.
          if (Contracting != SourceSquare)
          {
            // Outward points from the source to this square, so Exit is the next square one step
            // further away.
            var Outward = SourceSquare.AsDirection(Contracting);
            // prefer the direct exit.
            var Exit = Contracting.Adjacent(Outward);
            // When the straight exit is off the map or occupied, the approximate directions are
            // tried in random order. The first free one replaces both Outward and Exit, so the
            // boulder roll animation below uses the direction actually taken.
            if (Exit == null || Exit.IsOccupied())
            {
              // try to find an alternative exit to the immediate left or right.
              foreach (var Alternate in RandomSupport.EnumerateRandom(DirectionSupport.Approximate(Outward)))
              {
                var AlternateExit = Contracting.Adjacent(Alternate);
                if (AlternateExit != null && !AlternateExit.IsOccupied())
                {
                  Outward = Alternate;
                  Exit = AlternateExit;
                  break;
                }
              }
            }

            // an illusionary wall in the way is removed.
            if (Exit != null && Exit.Wall != null && Exit.Wall.IsIllusionary())
              this.Engine.RemoveWall(Exit, Delay.HalfSecond);

            // check if blocked to the other side before allowing movement.
            if (Exit != null && !Exit.IsOccupied())
            {
              // Unique-grade and replicated assets stay where they are.
              if (Effect.Items)
              {
                var InboundStash = Contracting.Stash;
                if (InboundStash != null && InboundStash.Count > 0)
                {
                  foreach (var Asset in InboundStash.GetAssets().Where(A => !A.Item.Grade.Unique && !A.Replicated))
                  {
                    if (HitAssets.Add(Asset))
                    {
                      // The exit's stash count is re-read for each asset, so pushing stops for
                      // this exit once it holds five assets.
                      if (Exit.Stash == null || Exit.Stash.Count < 5)
                      {
                        Contracting.RemoveAsset(Asset);
                        this.Engine.Story.Holding(Delay.HalfSecond, Exit, Asset, Inv.Colour.Black);
                        this.Engine.Story.Projecting(Delay.HalfSecond, Contracting, Exit, Asset);

                        // HitSquares exists only so the drop sound plays once per exit square,
                        // however many assets land there.
                        if (HitSquares.Add(Exit))
                          this.Engine.Story.Emitting(Exit, Asset.DropSonic, 1, local: true);

                        this.Engine.LandAsset(Interaction.SourceCharacter, Exit, Asset);
                      }
                    }
                  }
                }
              }

              if (Effect.Blocks)
              {
                var ContractingBoulder = Contracting.Boulder;
                if (ContractingBoulder != null && HitBoulders.Add(ContractingBoulder))
                {
                  this.Engine.MoveBoulder(SourceCharacter, Contracting, Exit, ContractingBoulder);
                  this.Engine.Story.Emitting(Exit, ContractingBoulder.GetSonic(), 20);
                  this.Engine.Story.Rolling(Delay.HalfSecond, null, Exit, ContractingBoulder, Outward);
                  this.Engine.AlertArea(Exit, Range.Sq8);
                }
              }

              if (Effect.Entities)
              {
                var ContractingCharacter = Contracting.Character;
                // HitCharacters.Add runs before the other checks, so a character that fails a
                // later check (unique, worm tail, resident, spatially anchored, or unable to enter
                // Exit) is still recorded and not reconsidered this call.
                if (ContractingCharacter != null && HitCharacters.Add(ContractingCharacter) && !ContractingCharacter.Entity.IsUnique && !ContractingCharacter.IsWormTail() && !ContractingCharacter.IsResident() && !this.Engine.PropertyLookup.SpatialAnchoring.Found(this.Engine.GetPropertySet(ContractingCharacter)) && this.Engine.CanMove(Exit, ContractingCharacter))
                {
                  // The character's pending decision and queued story are cancelled. It is kept
                  // busy for one move delay, the same delay used for the fling.
                  var MoveDelay = this.Engine.GetMoveDelay(ContractingCharacter);
                  this.Engine.SetBusy(ContractingCharacter, MoveDelay);
                  ContractingCharacter.Decision.Cancel();
                  this.Engine.Story.Cancel(ContractingCharacter);
                  this.Engine.FlingingCharacter(ContractingCharacter, Exit, MoveDelay);
                }
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Duplicates an asset of the target character, or punishes an asset that is already a copy. An
    /// original bundle gains a new stack of equal size, for example 6 arrows gains another 6. An
    /// original single item gains one copy. A replicated bundle loses half, and a replicated single
    /// item is destroyed outright. Copies are made Mundane and flagged Replicated, so replicating a
    /// copy again triggers the loss branch.
    /// </summary>
    private void ReplicateItem(Interaction Interaction, ReplicateItemEffect Effect)
    {
      // An asset qualifies only while it has a positive quantity and its item is not marked
      // Irreplicable.
      bool CanReplicate(Asset A) => A.Quantity > 0 && !A.Item.Irreplicable;

      var SourceCharacter = Interaction.SourceCharacter;
      var TargetCharacter = Interaction.TargetCharacter;
      var TargetAsset = Interaction.TargetAsset;

      if (TargetCharacter != null)
      {
        var InvokeDelay = Delay.HalfSecond;

        // An explicit target asset wins. Otherwise a random qualifying carried asset is used, and
        // only if there is none, a random qualifying equipped asset.
        var DuplicateAsset = TargetAsset ?? (RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetCarriedAssets().Where(CanReplicate)) ?? RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetEquippedAssets().Where(CanReplicate)));
        // An explicitly chosen asset is still checked, so an irreplicable target fizzles instead
        // of being copied.
        if (DuplicateAsset == null || !CanReplicate(DuplicateAsset))
        {
          this.Engine.FizzleCharacter(TargetCharacter);
          return;
        }

        if (DuplicateAsset.Item.IsBundled)
        {
          if (DuplicateAsset.Replicated)
          {
            // At least one is always removed. With 5 stones, 5/2 = 2 are destroyed and 3 remain.
            // With 1 stone, Max(1, 0) = 1 is split off, the quantity drops to 0 and the emptied
            // asset is erased.
            var StoneCount = Math.Max(1, DuplicateAsset.Quantity / 2);
            this.Engine.DestructAsset(TargetCharacter, TargetCharacter.Square, DuplicateAsset.Split(StoneCount));

            if (DuplicateAsset.Quantity <= 0)
              this.Engine.EraseAsset(SourceCharacter, TargetCharacter, TargetCharacter.Square, DuplicateAsset);
          }
          else
          {
            var Duplicated = DuplicateAsset.Duplicate(DuplicateAsset.Quantity);
            this.Engine.Journal.ReplicateAsset(TargetCharacter, Duplicated);

            if (Duplicated.HasSanctity)
              Duplicated.SetSanctity(this.Engine.Manifest.Sanctities.Mundane);
            Duplicated.SetReplicated();
            this.Engine.ConductCount(SourceCharacter, C => C.Replications);

            // If the original is in the target's inventory, the copy is carried. Otherwise the
            // copy goes through DiscardAsset on the target.
            if (TargetCharacter.Inventory.HasAsset(DuplicateAsset))
              this.Engine.GainCarriedAsset(TargetCharacter, Duplicated);
            else
              TargetCharacter.DiscardAsset(Duplicated);

            this.Engine.Story.Invoking(InvokeDelay, TargetCharacter.Square, DuplicateAsset, Inv.Colour.White);
          }
        }
        else
        {
          if (DuplicateAsset.Replicated)
          {
            this.Engine.DestructAsset(TargetCharacter, TargetCharacter.Square, DuplicateAsset);
            this.Engine.EraseAsset(SourceCharacter, TargetCharacter, TargetCharacter.Square, DuplicateAsset);
          }
          else
          {
            var Duplicated = DuplicateAsset.Duplicate(1);
            this.Engine.Journal.ReplicateAsset(TargetCharacter, Duplicated);

            if (Duplicated.HasSanctity)
              Duplicated.SetSanctity(this.Engine.Manifest.Sanctities.Mundane);
            Duplicated.SetReplicated();
            this.Engine.ConductCount(SourceCharacter, C => C.Replications);

            // When the asset references a character, that character is replicated too and linked
            // to the copy. If ReplicateCharacter returns null, the copy keeps the original
            // reference.
            if (Duplicated.Character != null)
            {
              var NewCharacter = this.Engine.ReplicateCharacter(Duplicated.Character);
              if (NewCharacter != null)
                Duplicated.SetCharacter(NewCharacter);
            }

            if (TargetCharacter.Inventory.HasAsset(DuplicateAsset))
              this.Engine.GainCarriedAsset(TargetCharacter, Duplicated);
            else
              TargetCharacter.DiscardAsset(Duplicated);

            this.Engine.Story.Invoking(InvokeDelay, TargetCharacter.Square, DuplicateAsset, Inv.Colour.White);
          }
        }
      }
    }
    /// <summary>
    /// Lets a shopkeeper standing on its own shop counter sell off the counter's contents and
    /// generate new stock; any other situation fizzles. The order matters. The keeper's coins are
    /// removed first, then everything on the counter is removed and valued, then the keeper is
    /// paid, then new stock is generated, and the kept assets are put back last so they are not
    /// counted as fresh stock.
    /// </summary>
    private void RestockShop(Interaction Interaction, RestockShopEffect Effect)
    {
      var SourceCharacter = Interaction.SourceCharacter;

      if (SourceCharacter != null && SourceCharacter.IsResident(SourceCharacter.Square) && SourceCharacter.Resident.Shop != null)
      {
        var SourceSquare = SourceCharacter.Square;
        if (SourceSquare.Fixture != null && SourceSquare.Fixture.Container != null)
        {
          // remove the worn and carried coin first so it doesn't skew the total for the sell all.
          foreach (var WearCoin in SourceCharacter.Inventory.GetEquipments().Where(E => E.Asset.Item.Type == ItemType.Coin))
            WearCoin.RemoveAsset();

          foreach (var CarryCoin in SourceCharacter.Inventory.GetCarriedAssets().Where(A => A.Item.Type == ItemType.Coin))
            this.Engine.LoseCarriedAsset(SourceCharacter, CarryCoin);

          var Container = SourceSquare.Fixture.Container;

          var SellAll = Gold.Zero;
          var KeepAssetList = new Inv.DistinctList<Asset>();

          // Coins and worthless items are set aside unsold. A valued item adds Value times
          // Quantity to the sale total. If it carries a character that resorbs into a resident,
          // the item is also set aside after its value has already been counted.
          void SellAsset(Asset Asset)
          {
            if (Asset.Item.Type == ItemType.Coin || Asset.Item.Value <= Gold.Zero)
              KeepAssetList.Add(Asset); // hold off returning these until the rest of the counter has been restocked.
            else
            {
              SellAll += Asset.Item.Value * Asset.Quantity;

              if (Asset.Character != null)
              {
                var ResorbedCharacter = this.Engine.ResorbCharacter(Asset.Character);

                if (ResorbedCharacter != null && ResorbedCharacter.IsResident())
                  KeepAssetList.Add(Asset);
              }
            }
          }

          foreach (var Asset in Container.Stash.RemoveAll())
            SellAsset(Asset);

          // The whole sale total is paid as a single coin asset of a randomly chosen coin item,
          // sized by SellAll.GetCoins().
          if (SellAll > Gold.Zero && this.Engine.Generator.CoinItems.Count > 0)
            this.Engine.GainCarriedAsset(SourceCharacter, this.Engine.Generator.CreateAsset(SourceSquare, RandomSupport.GetRandom(this.Engine.Generator.CoinItems), SellAll.GetCoins()));

          // The stock target is 1d(floor of the square root of the zone's square count) plus 8. A
          // 100-square zone gives d10+8, so 9 to 18.
          var ThroughputMinimum = RandomSupport.Roll(DiceExtension.d(1, (int)Math.Sqrt(SourceSquare.Zone.Squares.Count))) + 8;
          // Items already present and set-aside items count toward the target. For example, a
          // target of 12 with 3 kept items generates 9 new items. If the kept items exceed the
          // target, the result is negative and clamped to zero.
          var ThroughputNeeded = ThroughputMinimum - Container.Stash.Count - KeepAssetList.Count;
          var ThroughputCount = Math.Max(ThroughputNeeded, 0); // no point going into debt.

          var Shop = SourceCharacter.Resident.Shop;
          this.Engine.Generator.StockShop(SourceSquare, Container, Shop, ThroughputCount);

          foreach (var Asset in KeepAssetList)
            Container.Stash.Add(Asset);

          this.Engine.Story.Symbol(Delay.HalfSecond, SourceSquare, Shop.Glyph, Inv.Colour.Black);
          this.Engine.Story.Emitting(SourceSquare, Shop.Sonic, 5);

          return;
        }
      }

      this.Engine.FizzleCharacter(SourceCharacter);
    }
    /// <summary>
    /// Brings every ability of the target up to its maximum form's score, unless the target has the
    /// FreezeAbilities property. In that case nothing changes, and the journal records a sustain
    /// only when at least one ability was below its maximum.
    /// </summary>
    private void RestoreAbility(Interaction Interaction, RestoreAbilityEffect Effect)
    {
      var TargetCharacter = Interaction.TargetCharacter;

      if (TargetCharacter != null)
      {
        var ActiveForm = TargetCharacter.GetCurrentForm();
        var MaximumForm = TargetCharacter.GetMaximumForm();

        if (this.Engine.PropertyLookup.FreezeAbilities.Found(this.Engine.GetPropertySet(TargetCharacter)))
        {
          this.Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Literal.SUSTAINED);
          if (ActiveForm.Abilities.Any(A => A.Score < MaximumForm[A.Attribute].Score))
            this.Engine.Journal.SustainAbility(TargetCharacter, null, Modifier.Plus1);
        }
        else
        {
          this.Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Literal.RESTORED);
          foreach (var ActiveAbility in ActiveForm.Abilities)
          {
            var MaximumAbility = MaximumForm[ActiveAbility.Attribute];
            if (ActiveAbility.Score < MaximumAbility.Score)
            {
              // The journal gets the size of the gap as a rank. A score of 12 against a maximum of
              // 16 reports FromRank(4) and then sets the score to 16.
              this.Engine.Journal.AdjustAbility(TargetCharacter, ActiveAbility.Attribute, Modifier.FromRank(MaximumAbility.Score - ActiveAbility.Score));
              ActiveAbility.Score = MaximumAbility.Score;
            }
          }
        }
      }
    }
    /// <summary>
    /// Has an actor target read a random rumour, then rewards the matching skill. Effect.Truth
    /// admits true rumours and Effect.Lies admits false ones, because &amp;&amp; binds before || in
    /// the filter. With neither flag set, or no matching rumour, nothing happens.
    /// </summary>
    private void Rumour(Interaction Interaction, RumourEffect Effect)
    {
      this.Engine.IfActor(Interaction.TargetCharacter, Actor =>
      {
        var DiscoverCharacter = Actor.Character;

        var Rumour = RandomSupport.GetRandomOrNull(this.Engine.Manifest.Rumours.List.Where(R => R.Truth && Effect.Truth || !R.Truth && Effect.Lies));
        if (Rumour != null)
        {
          var Skill = Effect.Skill;
          var Attribute = Effect.Attribute;
          var Ability = DiscoverCharacter.GetActiveForm()[Attribute];

          // The checks run in a fixed order: an ability score of 3 or lower, no eyes, a
          // vision-impairing property, then illiteracy. The first failure shows its caption and
          // stops. Only the ability failure uses LackAbility instead of UnableRumour.
          if (Ability.Score <= 3)
          {
            this.Engine.Journal.LackAbility(DiscoverCharacter, Ability.Attribute, Literal.READ.ToLower());
            this.Engine.Story.Caption(DiscoverCharacter.Square, Inv.Colour.White, Format.TOO_ATTRIBUTEBAD.Get(Translation.GetBad(Ability.Attribute).ToUpper()));
            return;
          }

          if (!DiscoverCharacter.GetFigure().Has(this.Engine.Manifest.Anatomies.eyes))
          {
            this.Engine.Story.Caption(DiscoverCharacter.Square, Inv.Colour.White, Literal.CANT_SEE);
            this.Engine.Journal.UnableRumour(DiscoverCharacter);
            return;
          }

          var Blindness = this.Engine.PropertyLookup.VisionImpairing.Find(this.Engine.GetPropertySet(DiscoverCharacter));
          if (Blindness != null)
          {
            this.Engine.Story.Caption(DiscoverCharacter.Square, Inv.Colour.White, Translation.GetName(Blindness).ToUpper());
            this.Engine.Journal.UnableRumour(DiscoverCharacter);
            return;
          }

          if (DiscoverCharacter.IsIlliterate())
          {
            this.Engine.Story.Caption(DiscoverCharacter.Square, Inv.Colour.White, Literal.ILLITERATE);
            this.Engine.Journal.UnableRumour(DiscoverCharacter);
            return;
          }

          // The boost is the qualification index (-1 when the skill is unqualified) plus the
          // ability modifier's rank, with a floor of 1. Index 2 with rank +1 gives 3. No
          // qualification with rank 0 gives -1, which is raised to 1.
          var Boost = (DiscoverCharacter.GetQualification(Skill)?.Index ?? -1) + Ability.GetModifier().GetRank();
          this.Engine.ImproveCompetency(DiscoverCharacter, Skill, Math.Max(1, Boost));
          this.Engine.Journal.ReadRumour(DiscoverCharacter, Rumour);
          this.Engine.ImproveCompetency(DiscoverCharacter, Skill, Rumour.Truth);
        }
      });
    }
    /// <summary>
    /// Sacrifices one corpse on behalf of the target character, and adjusts karma according to
    /// whose corpse it was. A target asset that is not a corpse is ignored. The corpse is searched
    /// for first among reach assets, then among owned assets. With no corpse found, the target
    /// simply operates on its square.
    /// </summary>
    private void SacrificeItem(Interaction Interaction, SacrificeItemEffect Effect)
    {
      var SourceSquare = Interaction.SourceSquare;
      var SourceCharacter = Interaction.SourceCharacter;

      var TargetSquare = Interaction.TargetSquare;
      var TargetCharacter = Interaction.TargetCharacter;
      var TargetAsset = Interaction.TargetAsset;
      if (TargetAsset != null && !TargetAsset.IsCorpse())
        TargetAsset = null;

      if (TargetCharacter != null)
      {
        var TargetDelay = this.Engine.GetActionDelay(TargetCharacter);

        if (TargetAsset == null)
        {
          TargetAsset = TargetCharacter.GetReachAssets().Find(A => A.IsCorpse());
          if (TargetAsset == null)
            TargetAsset = TargetCharacter.Inventory.GetOwnedAssets().Find(A => A.IsCorpse());
        }

        // if there's no corpse to sacrifice, then just operate.
        if (TargetAsset == null)
          this.Engine.OperatingCharacter(TargetCharacter, Direction.None, TargetDelay);
        else
        {
          // Only one corpse is taken from a stack. A stack emptied by the split is erased.
          var SplitCorpse = TargetAsset.Split(1);

          if (TargetAsset.Quantity <= 0)
            this.Engine.EraseAsset(SourceCharacter, TargetCharacter, TargetSquare, TargetAsset);

          this.Engine.Story.Invoking(TargetDelay, TargetSquare, SplitCorpse, Inv.Colour.Red);

          this.Engine.Journal.Sacrifice(TargetCharacter, SplitCorpse);

          var ResidentCharacter = SplitCorpse.Character;
          if (ResidentCharacter != null)
          {
            var PenanceFactor = ((SplitCorpse.GetSanctity().Factor + 2) / 2f); // +2 to convert to index, /2 to soften the factor.
            var KarmaAmount = this.Engine.KarmaReward(TargetCharacter, ResidentCharacter);
            // With a KarmaReward of 7 and a sanctity factor of +1, the penance factor is (1+2)/2 =
            // 1.5, giving 10.5. Math.Round rounds halves to even, so the amount is 10. It never
            // drops below 1.
            var PenanceAmount = Math.Max(1, (int)Math.Round(KarmaAmount * PenanceFactor));

            // The branches are tried in order. A corpse that belongs to a resident of the target
            // square costs ten times the penance and destroys the fixture. A corpse the target has
            // affinity with, or one allied with the actor, costs the penance. A shunned target
            // only sees its punishment named. A non-revenant gains the penance, or wastes it at
            // karma capacity. A revenant gains nothing. Every branch then condemns the corpse's
            // entity.
            if (ResidentCharacter.IsResident(TargetSquare))
            {
              this.Engine.Journal.Regret(TargetCharacter, ResidentCharacter);
              this.Engine.KarmaCharacter(TargetCharacter, -10 * PenanceAmount);

              this.Engine.DestroyFixture(SourceSquare, SourceCharacter, TargetSquare, TargetCharacter, TargetDelay);
            }
            else if (this.Engine.HasAffinity(TargetCharacter, this.Engine.GetPropertySet(TargetCharacter), ResidentCharacter.GetEntity()))
            {
              this.Engine.Journal.Regret(TargetCharacter, ResidentCharacter);
              this.Engine.KarmaCharacter(TargetCharacter, -PenanceAmount);
            }
            else if (this.Engine.IsActorAllied(ResidentCharacter))
            {
              this.Engine.Journal.Regret(TargetCharacter, ResidentCharacter);
              this.Engine.KarmaCharacter(TargetCharacter, -PenanceAmount);
            }
            else if (TargetCharacter.IsShunned())
            {
              this.Engine.Story.Caption(TargetCharacter.Square, Inv.Colour.White, Translation.GetName(TargetCharacter.Punishment).ToUpper());
            }
            else if (!TargetCharacter.Revenant)
            {
              if (TargetCharacter.Karma.Score == this.Engine.KarmaCapacity(TargetCharacter))
                this.Engine.Journal.KarmaWasted(TargetCharacter);
              else
                this.Engine.KarmaCharacter(TargetCharacter, PenanceAmount);
            }

            this.Engine.CondemnCharacter(TargetCharacter, ResidentCharacter.GetEntity());
          }
        }
      }
    }
    /// <summary>
    /// Applies Effect.Sanctity to assets in one of three modes. An explicit target asset is changed
    /// if Effect.Item is unset or matches it. With only Effect.Item set, every matching asset on
    /// the target square is changed. With neither, one random asset not already at that sanctity is
    /// chosen, trying reach assets first, then equipped, then carried.
    /// </summary>
    private void SanctifyItem(Interaction Interaction, SanctifyItemEffect Effect)
    {
      var TargetSquare = Interaction.TargetSquare;
      var TargetCharacter = Interaction.TargetCharacter;
      if (TargetCharacter != null)
      {
        var Delay = this.Engine.GetActionDelay(TargetCharacter);

        if (Interaction.TargetAsset != null)
        {
          if (Effect.Item == null || Interaction.TargetAsset.Item == Effect.Item)
            this.Engine.ApplySanctity(TargetCharacter, Delay, TargetSquare, Interaction.TargetAsset, Effect.Sanctity);
        }
        else if (Effect.Item != null)
        {
          foreach (var FoundAsset in TargetSquare.GetAssets().Where(A => A.Item == Effect.Item))
          {
            // hack out the asset to make sure its weight is accounted for.
            TargetSquare.RemoveAsset(FoundAsset);
            this.Engine.ApplySanctity(TargetCharacter, Delay, TargetSquare, FoundAsset, Effect.Sanctity);
            TargetSquare.PlaceAsset(FoundAsset);
          }
        }
        else // find an item to sanctify. first the ones being reached/wielded.
        {
          var ReachAsset = RandomSupport.GetRandomOrNull(TargetCharacter.GetReachAssets().Where(A => A.Sanctity != Effect.Sanctity));
          if (ReachAsset != null)
          {
            // The reach asset is taken in hand for the change and then placed back on the square.
            TargetCharacter.ReachAsset(ReachAsset);
            this.Engine.ApplySanctity(TargetCharacter, Delay, TargetSquare, ReachAsset, Effect.Sanctity);
            this.Engine.PlaceAsset(TargetCharacter, TargetSquare, ReachAsset, false);
          }
          else
          {
            var WearAsset = RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetEquippedAssets().Where(A => A.Sanctity != Effect.Sanctity));
            if (WearAsset != null)
            {
              this.Engine.ApplySanctity(TargetCharacter, Delay, TargetSquare, WearAsset, Effect.Sanctity);
            }
            else
            {
              var CarryAsset = RandomSupport.GetRandomOrNull(TargetCharacter.Inventory.GetCarriedAssets().Where(A => A.Sanctity != Effect.Sanctity));
              if (CarryAsset != null)
              {
                // A carried asset is dropped from and re-added to the inventory around the change,
                // the same way the square branch removes and re-places assets.
                this.Engine.LoseCarriedAsset(TargetCharacter, CarryAsset);
                this.Engine.ApplySanctity(TargetCharacter, Delay, TargetSquare, CarryAsset, Effect.Sanctity);
                this.Engine.GainCarriedAsset(TargetCharacter, CarryAsset);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Reveals hidden features around the target character. The search area is every zoned square
    /// within Effect.Range of the character's own square, joined with the whole zone of
    /// TargetSquare. Distinct ensures each square is handled once. The overlay is drawn at
    /// TargetSquare, not at the character's square.
    /// </summary>
    private void Searching(Interaction Interaction, SearchingEffect Effect)
    {
      var TargetCharacter = Interaction.TargetCharacter;
      var TargetSquare = Interaction.TargetSquare;
      if (TargetCharacter != null && TargetSquare != null)
      {
        var Delay = this.Engine.GetActionDelay(TargetCharacter);
        var GenerateMap = TargetCharacter.Square.Map;
        var SurroundingRegion = this.Engine.SurroundingRegion(TargetCharacter.Square, Effect.Range);
        var SurroundingSquares = Effect.Range.GetSquares();

        this.Engine.Story.Detecting(TargetSquare, SurroundingSquares, Inv.Colour.HotPink.Opacity(0.25F));

        // search the surrounding squares within zones as well as the whole zone of the target square.
        foreach (var Square in GenerateMap.GetSquares(SurroundingRegion).Where(S => S.Zone != null).Union(TargetSquare.Zone?.Squares ?? Array.Empty<Square>()).Distinct())
        {
          var SquareWall = Square.Wall;
          if (SquareWall != null && SquareWall.IsIllusionary())
            this.Engine.RemoveWall(Square, Delay);

          var SquareDoor = Square.Door;
          if (SquareDoor != null)
          {
            var TrapTriggered = SquareDoor.Trap != null && !SquareDoor.Trap.Revealed;
            var Secret = SquareDoor.Secret;

            if (TrapTriggered)
              this.Engine.RevealDoorTrap(Square);

            if (Secret)
              this.Engine.RevealDoor(Square, Delay);

            // When a door is both secret and trapped, both are revealed, but only the DOOR caption
            // shows.
            if (TrapTriggered && !Secret)
              this.Engine.Story.Caption(Square, Inv.Colour.White, Literal.TRAP);
            else if (Secret)
              this.Engine.Story.Caption(Square, Inv.Colour.White, Literal.DOOR);
          }

          var SquareTrap = Square.Trap;
          if (SquareTrap != null && !SquareTrap.Revealed)
          {
            this.Engine.RevealTrap(TargetCharacter, Square);
            this.Engine.Story.Caption(Square, Inv.Colour.White, Literal.TRAP);
          }

          if (Square.HasAssets())
          {
            foreach (var Asset in Square.GetAssets().Where(A => A.Container != null && A.Container.Trapped && !A.Container.Trap.Revealed))
            {
              this.Engine.RevealContainerTrap(Square, Asset);
              this.Engine.Story.Caption(Square, Inv.Colour.White, Literal.TRAP);
            }
          }
        }
      }
    }
    /// <summary>
    /// Places copies of the target's own entity, Effect.Count rolled times. Each copy goes on a
    /// random free square in the nearest ring, searching outward up to ring 10. A copy with no free
    /// square in that reach is skipped. Copies are constructed, and their gear is made Mundane and
    /// flagged Replicated, so ReplicateItem destroys it rather than copying it.
    /// </summary>
    private void SpawnEntity(Interaction Interaction, SpawnEntityEffect Effect)
    {
      var TargetCharacter = Interaction.TargetCharacter;
      if (TargetCharacter != null)
      {
        var Roll = RandomSupport.Roll(Effect.Count);
        var Entity = TargetCharacter.GetEntity();

        for (; Roll > 0; Roll--)
        {
          var Range = 1;
          Square Spawn = null;
          while (Spawn == null && Range <= 10)
          {
            Spawn = RandomSupport.GetRandomOrNull(Interaction.TargetSquare.GetAdjacentSquares(Range).Where(S => !S.IsOccupied()));
            Range++;
          }

          if (Spawn != null)
          {
            this.Engine.Generator.PlaceSpecificCharacter(Spawn, Entity);

            var SpawnCharacter = Spawn.Character;
            if (SpawnCharacter != null)
            {
              // these are essentially constructs pretending to be mortal.
              SpawnCharacter.SetConstructed(true);
              foreach (var CharacterAsset in SpawnCharacter.Inventory.GetOwnedAssets())
              {
                if (CharacterAsset.HasSanctity)
                  CharacterAsset.SetSanctity(this.Engine.Manifest.Sanctities.Mundane);
                CharacterAsset.SetReplicated();
              }
            }
          }
        }
      }
    }
    private void IntentionalTransient(Interaction Interaction, IntentionalTransientEffect Effect)
    {
      var TargetCharacter = Interaction.TargetCharacter;
      if (TargetCharacter != null)
      {
        var ActionDelay = this.Engine.GetActionDelay(TargetCharacter);

        // The duration is scaled by the target's own action delay. A roll of 3 with a 2-turn
        // action delay gives 6 turns.
        this.Engine.ExtendTransient(null, TargetCharacter, Effect.Property, Delay.FromTurns(RandomSupport.Roll(Effect.Duration) * ActionDelay.GetTurns()));
      }
    }
    /// <summary>
    /// Has the source character steal either from a character or, when there is no target
    /// character, from the assets lying on the target square. A thief targeting itself instead
    /// steals from a movable ally of the same sex within 5 squares, and does nothing if there is
    /// none.
    /// </summary>
    private void StealItem(Interaction Interaction, StealItemEffect Effect)
    {
      var SourceCharacter = Interaction.SourceCharacter;
      var TargetCharacter = Interaction.TargetCharacter;
      var TargetSquare = Interaction.TargetSquare;

      if (SourceCharacter != null && TargetCharacter != null)
      {
        var IsSelf = false;

        // steal from a nearby ally of the same sex.
        if (SourceCharacter == TargetCharacter)
        {
          var AllySquare = this.Engine.ConcentricFindSquare(TargetSquare, 5, S => S.Character != null && S.Character != SourceCharacter && this.Engine.IsAllyOf(SourceCharacter, S.Character) && this.Engine.Locomotive(S.Character) && S.Character.Male == SourceCharacter.Male);
          if (AllySquare == null)
            return; // fizzled.

          TargetCharacter = AllySquare.Character;
          IsSelf = true;
        }

        // find enough horde assets to satisfy the filter request.
        Asset[] StealFilter(Character FromCharacter, bool FromSelf)
        {
          // OrderByDescending on a bool puts equipped assets first. The random pick below uses
          // this only as the pool, and no ordering is applied at pick time.
          var HordeAssets = FromCharacter.GetHordeAssets().OrderByDescending(A => A.Equipment != null).ToList(); // start with equipment and fill up with the rest.

          var Filter = Effect.Intent;
          var HordeList = new List<Asset>(HordeAssets.Count);

          var MaximumWeight = this.Engine.GetEncumbrance(SourceCharacter).Maximum;

          // if stealing something from yourself, make sure you can actually carry it.
          if (FromSelf)
            HordeAssets.RemoveAll(A => !A.CanCarry(SourceCharacter));

          if (HordeAssets.Count > 0)
          {
            // Assets are drawn at random until the intent filter is satisfied or as many entries
            // as the pool holds have been taken.
            while (!Filter.Satisfied() && HordeList.Count < HordeAssets.Count)
            {
              var HordeAsset = RandomSupport.GetRandom(HordeAssets.Except(HordeList));

              var AssetBundling = 0;

              if (HordeAsset.Item.IsBundled)
              {
                // A bundle gives up a random count within Effect.Bundling, capped at its quantity.
                // If the asset's TotalWeight times that count exceeds the thief's maximum
                // encumbrance, only one is taken.
                var StealCount = Math.Min(HordeAsset.Quantity, RandomSupport.Range(Effect.Bundling.Minimum, Effect.Bundling.Maximum));

                if (HordeAsset.TotalWeight(SourceCharacter) * StealCount > MaximumWeight)
                  StealCount = 1; // if the character can't carry all the split items because it's too heavy then fallback.

                // For example, 20 arrows with a roll of 5 are split into a stolen stack of 5, so
                // AssetBundling is 5. Rolling the whole quantity leaves AssetBundling at 0, and
                // the asset itself is taken.
                if (StealCount != HordeAsset.Quantity)
                {
                  var StolenAsset = HordeAsset.Split(StealCount);
                  HordeList.Add(StolenAsset);

                  AssetBundling = StolenAsset.Quantity;
                }
              }

              if (AssetBundling == 0)
                HordeList.Add(HordeAsset);

              // Skip(Count - 1) visits only the entry added in this pass, so the filter is
              // credited once per pick.
              foreach (var Asset in HordeList.Skip(HordeList.Count - 1))
              {
                if (Effect.Equipment.HasValue)
                {
                  // With an equipment requirement, only equipped assets that the filter supports
                  // are credited, and each counts as one item.
                  if (Asset.Equipment != null && Filter.Supports(Asset.Item, Effect.Equipment, Asset.Quantity - AssetBundling, AssetBundling))
                    Filter.Retain(Asset.Item, 1, AssetBundling == 0 ? 0 : 1);
                }
                else
                {
                  var FilterQuantity = Filter.Quantify(Asset.Item, Asset.Quantity - AssetBundling, AssetBundling);
                  if (FilterQuantity.Quantity > 0)
                    Filter.Retain(Asset.Item, FilterQuantity.Quantity, FilterQuantity.Bundling);
                }
              }
            }
          }

          return HordeList.ToArray();
        }

        var StealAssets = StealFilter(TargetCharacter, IsSelf);

        if (StealAssets.Length > 0)
        {
          this.Engine.MakeHostile(Interaction);

          // The victim is kept busy only when this delay is positive.
          var ExchangeDelay = StealAssets.Max(A => this.Engine.StripDelay(TargetCharacter)); // need the max delay for all the assets stolen.
          if (ExchangeDelay > Delay.Zero)
            this.Engine.SetBusy(TargetCharacter, ExchangeDelay);

          // emit the sound of each kind of stolen asset.
          foreach (var StealHeavySonic in StealAssets.Select(A => A.DropSonic).Distinct())
            this.Engine.Story.Emitting(SourceCharacter.Square, StealHeavySonic, 10);

          // Each asset is stripped from the victim, handled and touched by the thief, and carried,
          // with a gold projectile animation from victim to thief.
          foreach (var Asset in StealAssets)
          {
            this.Engine.StripAsset(SourceCharacter, TargetCharacter, Asset);
            this.Engine.HandleAsset(SourceCharacter, Asset);
            this.Engine.TouchAsset(SourceCharacter, Asset);
            this.Engine.GainCarriedAsset(SourceCharacter, Asset);

            this.Engine.Story.Projecting(this.Engine.GetActionDelay(SourceCharacter), TargetCharacter.Square, SourceCharacter.Square, Asset, Inv.Colour.Gold);
          }

          this.Engine.Journal.StealAsset(SourceCharacter, TargetCharacter, StealAssets);
        }

        // Only non-actor thieves react afterwards. They exclaim if anything was taken. They
        // teleport away if they have SpatialTeleporting, even when the theft came up empty. They
        // receive the response property with the victim passed as the first character.
        if (!this.Engine.IsActor(SourceCharacter))
        {
          if (StealAssets.Length > 0)
            this.Engine.ExclaimCharacter(SourceCharacter, true);

          // thieves that can teleport will vanish.
          if (this.Engine.PropertyLookup.SpatialTeleporting.Found(this.Engine.GetPropertySet(SourceCharacter)))
            this.Engine.TeleportCharacter(SourceCharacter, null, false);

          if (StealAssets.Length > 0 && Effect.ResponseProperty != null)
            this.Engine.ExtendTransient(TargetCharacter, SourceCharacter, Effect.ResponseProperty, Effect.ResponseDice);
        }
      }
      else if (SourceCharacter != null && TargetSquare != null)
      {
        // Theft from a square happens only without an equipment requirement. Encumbrance is
        // checked before each pickup, so the last item taken may push the thief past its first
        // encumbrance level.
        if (!Effect.Equipment.HasValue)
        {
          var SourceDelay = this.Engine.GetActionDelay(SourceCharacter);
          var HearSteal = true;
          foreach (var TargetAsset in TargetSquare.GetAssets().OrderBy(A => A.TotalWeight())) // steal the lightest items first so more of them can be carried.
          {
            if (this.Engine.GetEncumbrance(SourceCharacter).Index > 0)
              break; // can't carry any more.

            TargetSquare.RemoveAsset(TargetAsset);

            this.Engine.HandleAsset(SourceCharacter, TargetAsset);
            this.Engine.TouchAsset(SourceCharacter, TargetAsset);
            this.Engine.GainCarriedAsset(SourceCharacter, TargetAsset);

            // only emit once for the squares with multiple things.
            if (HearSteal)
            {
              this.Engine.Story.Emitting(SourceCharacter.Square, TargetAsset.DropSonic, 10);
              HearSteal = false;
            }

            this.Engine.Story.Projecting(SourceDelay, TargetSquare, SourceCharacter.Square, TargetAsset, Inv.Colour.Silver);
          }
        }
      }
    }
    /// <summary>
    /// Plays the strike's sound over a radius of 10 around the target square and queues its
    /// animation there.
    /// </summary>
    private void Strike(Interaction Interaction, StrikeEffect Effect)
    {
      this.Engine.Story.Emitting(Interaction.TargetSquare, Effect.Strike.Sonic, 10);

      this.Engine.Story.Striking(Delay.HalfSecond, Interaction.TargetSquare, Effect.Strike);
    }
    /// <summary>
    /// Summons Effect.Count rolled characters and joins them to a party. At least one of source or
    /// target must be given. The party is the target's when the source is friendly toward an actor
    /// target. Otherwise it is the source party leader's when that leader is an actor, and
    /// otherwise the source's own.
    /// </summary>
    private void SummonEntity(Interaction Interaction, SummonEntityEffect Effect)
    {
      var SourceCharacter = Interaction.SourceCharacter;
      var TargetCharacter = Interaction.TargetCharacter;

      if (SourceCharacter == null && TargetCharacter == null)
        throw new Exception("Either source or target character must be specified.");

      var IsSourceActor = this.Engine.IsActor(SourceCharacter);

      for (var Roll = RandomSupport.Roll(Effect.Count); Roll > 0; Roll--)
      {
        // An occupied target square falls back to the nearest vacant square within 3. If none is
        // found, that summon is skipped.
        var Spawn = Interaction.TargetSquare.IsOccupied() ? this.Engine.ConcentricFindSquare(Interaction.TargetSquare, 3, null) : Interaction.TargetSquare; // don't try distant squares if spell target square is already vacant.
        if (Spawn != null)
        {
          var ContextCharacter = SourceCharacter ?? TargetCharacter;

          bool? NeutralOverride = null;

          // if source of friendly summoning is target of a hostile spell, then summoned entities are to be allied with the target instead.
          if (SourceCharacter != null && this.Engine.IsActor(TargetCharacter) && !this.Engine.PropertyLookup.UncontrolledFury.Found(this.Engine.GetPropertySet(SourceCharacter)) && !this.Engine.IsHostile(SourceCharacter, TargetCharacter))
          {
            ContextCharacter = TargetCharacter;
            NeutralOverride = true;
          }
          // summoned entities are to be allied with party leader if source character is in a party.
          else if (SourceCharacter != null && SourceCharacter.Party != null && this.Engine.IsActor(SourceCharacter.Party.Leader))
          {
            this.Engine.IfActor(SourceCharacter.Party.Leader, Actor =>
            {
              ContextCharacter = Actor.Character;
              NeutralOverride = true;
            });
          }
          else
          {
            if (SourceCharacter != null && !IsSourceActor && SourceCharacter.Neutral)
              NeutralOverride = true;
          }

          // Refusal returns from the whole method, so the remaining rolls are dropped as well.
          if (!this.Engine.AllowAlly(ContextCharacter))
            return; // not allowed to have any more allies.

          // spawn a random entity.
          if (Effect.EntityArray != null && Effect.EntityArray.Length > 0)
          {
            // Extinct entities are excluded. The pick is weighted by frequency, falling back to a
            // uniform pick when the weighted pick returns null. If no entity remains, nothing is
            // placed.
            var Entities = Effect.EntityArray.Except(this.Engine.Adventure.World.GetExtinctEntities()).ToArray();

            var SummonEntity = RandomSupport.GetRandomOrNull(Entities.ToProbability(E => E.Frequency)) ?? RandomSupport.GetRandomOrNull(Entities);
            if (SummonEntity != null)
              this.Engine.Generator.PlaceSpecificCharacter(Spawn, SummonEntity);
          }
          else
          {
            this.Engine.Generator.PlaceRandomCharacter(Spawn);
          }

          var SummonCharacter = Spawn.Character;
          if (SummonCharacter != null)
          {
            var MoveDelay = this.Engine.GetMoveDelay(SummonCharacter);
            this.Engine.SetBusy(SummonCharacter, MoveDelay);

            this.Engine.Story.FadingIn(MoveDelay, SummonCharacter);

            // Neutrality comes from the override, otherwise from the context character, otherwise
            // the summoned character keeps its own.
            SummonCharacter.SetNeutral(NeutralOverride ?? ContextCharacter?.Neutral ?? SummonCharacter.Neutral);
            SummonCharacter.SetConstructed(Effect.Constructed);

            // A classless revenant source makes its summons revenants and promotes them by its own
            // level gain. A level 7 source of a level 4 entity promotes them by 3.
            if (SourceCharacter != null && SourceCharacter.Class == null && SourceCharacter.Revenant)
            {
              SummonCharacter.SetRevenant(true);

              if (SourceCharacter.Level > SourceCharacter.Entity.Level)
                this.Engine.Generator.PromoteCharacter(SummonCharacter, SourceCharacter.Level - SourceCharacter.Entity.Level);
            }

            if (ContextCharacter.Party == null)
              ContextCharacter.Party = this.Engine.Generator.NewParty(ContextCharacter);

            // Summons are permanent only when the party leader is an actor and is the target, or
            // the source when there is no target.
            var IsLeader = (this.Engine.IsActor(ContextCharacter.Party.Leader) && ContextCharacter.Party.Leader == (TargetCharacter ?? SourceCharacter));

            var RelinquishClock = IsLeader ? Clock.Zero : this.Engine.Adventure.Clock;
            // Temporary allies leave after the summoner's charisma times 1000 turns. Charisma 14
            // gives 14000 turns from the current clock.
            var RelinquishDelay = IsLeader ? Delay.Zero : Delay.FromTurns((SourceCharacter ?? TargetCharacter).GetActiveForm()[this.Engine.Manifest.Attributes.charisma].Score * 1000);

            ContextCharacter.Party.AddAlly(SummonCharacter, RelinquishClock, RelinquishDelay, Tactic.Follow);

            this.Engine.Journal.AllyCharacter(ContextCharacter, SummonCharacter);
          }
        }
      }
    }
  }
}
