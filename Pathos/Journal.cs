/*
 * Turns game events into journal log entries, writing a separate line for each actor in the
 * adventure who is meant to learn of the event. Each public method wraps its message in a closure
 * that takes an Actor. The closure builds the text from that actor's point of view, since names
 * come from Actor.Describe and Engine.Describe. It then hands the closure to one of the
 * Write*Event helpers. Those helpers loop over Engine.Adventure.GetActors() and run the closure
 * only for actors that pass a visibility test. Internal events go only to the character's own
 * actor, external events to observers, and critical events also to everyone when the character is
 * an actor. Apart from the Engine reference, the class holds no state, and each closure runs
 * synchronously inside the call that created it.
 */
namespace Pathos
{
  internal sealed class Journal
  {
    /// <summary>
    /// Source of the manifest, the actor list, description helpers and the observability and actor
    /// tests used by every event method.
    /// </summary>
    private readonly Engine Engine;

    /// <summary>
    /// Private parameterless constructor, so every instance must be built with an Engine; a Journal
    /// without one would fail on its first event.
    /// </summary>
    private Journal()
    {
    }
    /// <summary>
    /// The engine reference is kept for the lifetime of the journal and is never replaced.
    /// </summary>
    internal Journal(Engine Engine)
    {
      this.Engine = Engine;
    }

    /// <summary>
    /// Reports an attribute change to observers of the character, choosing the message from the
    /// sign of the modifier's rank.
    /// </summary>
    public void AdjustAbility(Character Character, Attribute Attribute, Modifier AbilityModifier)
    {
      WriteExternalEvent(Character, Actor =>
      {
        // The rank is read inside the closure, so GetRank is called once for each actor that
        // receives the event. A null Attribute is checked first and wins over any rank. Otherwise
        // rank 0 reports no increase, and a negative rank is negated for display, so a rank of -2
        // prints "decreased ... by 2".
        var Rank = AbilityModifier.GetRank();

        if (Attribute == null)
          Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_increase_any_attribute.Get(ReferenceCharacter(Actor, Character)));
        else if (Rank == 0)
          Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_increase_AttributeName.Get(ReferenceCharacter(Actor, Character), Attribute.GetName()));
        else if (Rank < 0)
          Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_decreased_AttributeName_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), Attribute.GetName(), -Rank));
        else
          Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_increased_AttributeName_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), Attribute.GetName(), Rank));
      });
    }

    /// <summary>
    /// Reports that an attribute change was blocked, for example because the ability was sustained.
    /// The wording follows the direction of the attempted change, and a rank of exactly 0 writes
    /// nothing for any actor.
    /// </summary>
    public void SustainAbility(Character Character, Attribute Attribute, Modifier AbilityModifier)
    {
      WriteExternalEvent(Character, Actor =>
      {
        var Rank = AbilityModifier.GetRank();

        // A positive rank means an attempted increase that did not happen. The attribute-specific
        // or "any attribute" wording depends on whether Attribute is null.
        if (Rank > 0)
        {
          if (Attribute == null)
            Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_increase_any_attribute.Get(ReferenceCharacter(Actor, Character)));
          else
            Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_increase_AttributeName.Get(ReferenceCharacter(Actor, Character), Attribute.GetName()));
        }
        else if (Rank < 0)
        {
          // A negative rank means an attempted decrease that did not happen, with the same
          // null-Attribute split as the positive case.
          if (Attribute == null)
            Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_decrease_any_attribute.Get(ReferenceCharacter(Actor, Character)));
          else
            Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_did_not_decrease_AttributeName.Get(ReferenceCharacter(Actor, Character), Attribute.GetName()));
        }
      });
    }

    /// <summary>
    /// Compares talent sets before and after a change and reports each difference as its own
    /// LoseTalent or GainTalent event. Losses are written before gains, and properties present in
    /// both sets produce no message. For example, before {A, B} and after {B, C} logs the loss of A
    /// and then the gain of C.
    /// </summary>
    public void AdjustTalent(Character Character, PropertySet BeforeTalentSet, PropertySet AfterTalentSet)
    {
      // Set difference: properties held before but missing after are the ones lost.
      var LoseTalentPropertySet = BeforeTalentSet.Except(AfterTalentSet);

      // The manifest resolves the set entries to Property objects, which carry the glyph and name
      // each message needs.
      foreach (var Property in Engine.Manifest.Properties.GetProperties(LoseTalentPropertySet))
        LoseTalent(Character, Property);

      // The reverse difference gives the talents newly gained.
      var GainTalentPropertySet = AfterTalentSet.Except(BeforeTalentSet);

      foreach (var Property in Engine.Manifest.Properties.GetProperties(GainTalentPropertySet))
        GainTalent(Character, Property);
    }

    /// <summary>
    /// Logs a life change with its sign turned into wording. A modifier of -5 prints "decreased
    /// life by 5", while 0 and any positive value take the "increased" branch.
    /// </summary>
    public void AdjustLifeTotal(Character Character, int LifeModifier)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), LifeModifier < 0 ? Format.CharacterName_has_decreased_life_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), -LifeModifier) : Format.CharacterName_has_increased_life_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), LifeModifier)));
    }

    /// <summary>
    /// Same sign handling as AdjustLifeTotal, applied to mana: negative values are negated for the
    /// "decreased" text, and zero counts as an increase.
    /// </summary>
    public void AdjustManaTotal(Character Character, int ManaModifier)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), ManaModifier < 0 ? Format.CharacterName_has_decreased_mana_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), -ManaModifier) : Format.CharacterName_has_increased_mana_by_ModifierNumber.Get(ReferenceCharacter(Actor, Character), ManaModifier)));
    }

    /// <summary>
    /// Level is printed as given; callers pass the new level, not the number of levels gained.
    /// </summary>
    public void AdvanceLevel(Character Character, int Level)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_advanced_to_level_LevelNumber.Get(ReferenceCharacter(Actor, Character), Level)));
    }

    /// <summary>
    /// Uses the two-character overload, so an actor that can observe either the leader or the
    /// follower hears of the alliance.
    /// </summary>
    public void AllyCharacter(Character SourceCharacter, Character TargetCharacter)
    {
      WriteExternalEvent(SourceCharacter, TargetCharacter, Actor => Actor.Log.WriteEvent(SourceCharacter.GetGlyph(), TargetCharacter.GetGlyph(), Format.LeaderCharacterName_and_FollowerCharacterName_are_allied.Get(ReferenceCharacter(Actor, SourceCharacter), ReferenceCharacter(Actor, TargetCharacter))));
    }

    /// <summary>
    /// Written when a leader cannot take another ally; only the leader's observers are told.
    /// </summary>
    public void AllyLimit(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.LeaderCharacterName_cannot_have_any_more_allies.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Single-character external event naming the character that woke.
    /// </summary>
    public void Awake(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_woke_up.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// External notice that the character failed to read a rumour; ReadRumour is the internal
    /// counterpart for success.
    /// </summary>
    public void UnableRumour(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_could_not_read_the_rumour.Get(ReferenceCharacter(Actor, Character))));
    }
    /// <summary>
    /// The broken asset is named without its quantity (false), and its glyph comes from
    /// Actor.Visualise, so each actor sees the asset the way it knows it.
    /// </summary>
    public void BreakAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_broke_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false))));
    }

    /// <summary>
    /// The message names only the asset, with quantity; the character decides who may observe it.
    /// </summary>
    public void CancelAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.AssetName_was_cancelled.Get(ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Shares its format with CannotReachObject. This version builds the object name and glyph from
    /// an asset, leaving out the quantity.
    /// </summary>
    public void CannotReachAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_cannot_reach_ObjectName_while_levitating.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false))));
    }

    /// <summary>
    /// Variant for things that are not assets: the caller supplies the glyph and a ready-made name,
    /// which are shown to every actor unchanged.
    /// </summary>
    public void CannotReachObject(Character Character, Glyph ObjectGlyph, string ObjectName)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), ObjectGlyph, Format.CharacterName_cannot_reach_ObjectName_while_levitating.Get(ReferenceCharacter(Actor, Character), ObjectName)));
    }

    /// <summary>
    /// The diet name is read from the character when each actor's line is built, so it reflects the
    /// diet at the time of the call.
    /// </summary>
    public void CannotIngestAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_cannot_ingest_AssetName_due_to_DietName_diet.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false), Character.GetDiet().GetName())));
    }

    /// <summary>
    /// Single-character external event for a character that cannot grow up further.
    /// </summary>
    public void CannotGrow(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_cannot_grow_up.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Only the original character is named and observed. A new copy is not passed in and cannot
    /// widen the audience.
    /// </summary>
    public void CloneCharacter(Character OriginalCharacter)
    {
      WriteExternalEvent(OriginalCharacter, Actor => Actor.Log.WriteEvent(OriginalCharacter.GetGlyph(), Format.CharacterName_multiplied.Get(ReferenceCharacter(Actor, OriginalCharacter))));
    }

    /// <summary>
    /// Weight text follows each actor's own measurement system, so two actors can see the same
    /// weight in different units. A null Material falls back to the generic "material" literal
    /// instead of a material name.
    /// </summary>
    public void CraftAsset(Character Character, Asset Asset, Material Material, Weight Weight, Essence Essence)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_crafted_AssetName_for_MaterialWeight_MaterialName_and_Essence.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset), Weight.GetText(Actor.GetMeasurementSystem()), Material == null ? Literal.material.Get() : Material.GetName(), Essence.GetText())));
    }

    /// <summary>
    /// Mirror of CraftAsset for taking an asset apart, with the same per-actor weight units and the
    /// same fallback for a null Material.
    /// </summary>
    public void ScrapAsset(Character Character, Asset Asset, Material Material, Weight Weight, Essence Essence)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_scrapped_AssetName_for_MaterialWeight_MaterialName_and_Essence.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset), Weight.GetText(Actor.GetMeasurementSystem()), Material == null ? Literal.material.Get() : Material.GetName(), Essence.GetText())));
    }

    /// <summary>
    /// The resulting item is described through Actor.Describe, so its name follows what that actor
    /// knows, while the source asset goes through ReferenceAsset with its quantity.
    /// </summary>
    public void ConvertAsset(Character Character, Asset Asset, Item Item)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.SourceAssetName_was_converted_to_TargetItemName.Get(ReferenceAsset(Actor, Asset), Actor.Describe(Item))));
    }

    /// <summary>
    /// Both glyphs belong to the boulder and the new block, not to the character. The character
    /// only decides which actors can observe the change.
    /// </summary>
    public void ConvertBoulder(Character Character, Boulder Boulder, Block Block)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Boulder.GetGlyph(), Block.Glyph, Format.SourceAssetName_was_converted_to_TargetItemName.Get(Boulder.GetName(Actor), Block.GetName())));
    }

    /// <summary>
    /// Names the asset and the element responsible; the character is used only for visibility and
    /// the leading glyph.
    /// </summary>
    public void DamageAsset(Character Character, Asset Asset, Element Element)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.AssetName_was_damaged_by_ElementName.Get(ReferenceAsset(Actor, Asset), Element.GetName())));
    }

    /// <summary>
    /// Same shape as DamageAsset, with the destruction wording.
    /// </summary>
    public void DestroyAsset(Character Character, Asset Asset, Element Element)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.AssetName_was_destroyed_by_ElementName.Get(ReferenceAsset(Actor, Asset), Element.GetName())));
    }

    /// <summary>
    /// Boon name is taken straight from the Boon, not tailored to the reading actor.
    /// </summary>
    public void DenyBoon(Character Character, Boon Boon)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_was_denied_the_boon_of_BoonName.Get(ReferenceCharacter(Actor, Character), Boon.GetName())));
    }

    /// <summary>
    /// Service counterpart of DenyBoon.
    /// </summary>
    public void DenyService(Character Character, Service Service)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_was_denied_the_service_of_ServiceName.Get(ReferenceCharacter(Actor, Character), Service.GetName())));
    }

    /// <summary>
    /// Fills in the character's gender possessive ("his" or its equivalent) before the asset name,
    /// which includes quantity.
    /// </summary>
    public void DisarmAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_was_disarmed_and_dropped_GenderHis_AssetName.Get(ReferenceCharacter(Actor, Character), Character.Gender.GetHis(), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Uses Item.GetName() directly instead of an actor-specific description, because the event is
    /// about the item type now being known.
    /// </summary>
    public void DiscoverItem(Character Character, Item Item)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Item), Format.CharacterName_discovered_the_ItemName.Get(ReferenceCharacter(Actor, Character), Item.GetName())));
    }

    /// <summary>
    /// Asset named with its quantity, so a stack reads as the full count dropped.
    /// </summary>
    public void DropAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_dropped_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Names the container that was emptied, with quantity, plus its glyph for the actor.
    /// </summary>
    public void EmptyAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_emptied_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// The Action text is inserted verbatim after the attribute name, so callers pass a phrase that
    /// reads correctly after "unable to".
    /// </summary>
    public void LackAbility(Character Character, Attribute Attribute, string Action)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_poor_AttributeName_and_is_unable_to_ActionName.Get(ReferenceCharacter(Actor, Character), Attribute.GetName(), Action)));
    }

    /// <summary>
    /// Message names only the asset; the character just decides who can observe it.
    /// </summary>
    public void DisintegrateAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.AssetName_was_disintegrated.Get(ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Boulder counterpart of DisintegrateAsset; the boulder names itself for the actor through
    /// GetName(Actor).
    /// </summary>
    public void DisintegrateBoulder(Character Character, Boulder Boulder)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Boulder.GetGlyph(), Format.BlockName_was_disintegrated.Get(Boulder.GetName(Actor))));
    }

    /// <summary>
    /// The second glyph is the device being crushed, and the boulder appears only in the text.
    /// </summary>
    public void CrushWithBoulder(Character Character, Boulder Boulder, Device Device)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Device.Glyph, Format.CharacterName_crushed_DeviceName_with_BlockName.Get(ReferenceCharacter(Actor, Character), Device.GetName(), Boulder.GetName(Actor))));
    }

    /// <summary>
    /// Same layout as CrushWithBoulder with the "filled" wording.
    /// </summary>
    public void FillWithBoulder(Character Character, Boulder Boulder, Device Device)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Device.Glyph, Format.CharacterName_filled_DeviceName_with_BlockName.Get(ReferenceCharacter(Actor, Character), Device.GetName(), Boulder.GetName(Actor))));
    }

    /// <summary>
    /// One of four animate variants that share a single format; they differ only in where the glyph
    /// and name come from.
    /// </summary>
    public void AnimateAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_animated_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Boulder variant: glyph from the boulder's block, name from the boulder as that actor sees
    /// it.
    /// </summary>
    public void AnimateBoulder(Character Character, Boulder Boulder)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Boulder.Block.Glyph, Format.CharacterName_animated_AssetName.Get(ReferenceCharacter(Actor, Character), Boulder.GetName(Actor))));
    }

    /// <summary>
    /// Trap variant: both glyph and name come from the trap's device.
    /// </summary>
    public void AnimateTrap(Character Character, Trap Trap)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Trap.Device.Glyph, Format.CharacterName_animated_AssetName.Get(ReferenceCharacter(Actor, Character), Trap.Device.GetName())));
    }

    /// <summary>
    /// Fixture variant: glyph from the fixture, name from its feature.
    /// </summary>
    public void AnimateFixture(Character Character, Fixture Fixture)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Fixture.Glyph, Format.CharacterName_animated_AssetName.Get(ReferenceCharacter(Actor, Character), Fixture.Feature.GetName())));
    }

    /// <summary>
    /// Uses the fixture's description, not its feature name as AnimateFixture does.
    /// </summary>
    public void BreakFixture(Character Character, Fixture Fixture)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Fixture.Glyph, Format.CharacterName_broke_FixtureName.Get(ReferenceCharacter(Actor, Character), Fixture.GetDescription())));
    }

    /// <summary>
    /// Picks one of four glow messages from two flags and applies it to the asset with its
    /// quantity.
    /// </summary>
    public void EnchantAsset(Character Character, Asset Asset, bool Enchanted, bool Destroyed)
    {
      WriteExternalEvent(Character, Actor =>
      {
        // Enchanted chooses green over black, and Destroyed chooses the violent, exploding
        // version. For example Enchanted=false, Destroyed=true gives "glowed violently black and
        // exploded".
        var EnchantFormat = Enchanted ? (Destroyed ? Format.AssetName_glowed_violently_green_and_exploded : Format.AssetName_glowed_green) : (Destroyed ? Format.AssetName_glowed_violently_black_and_exploded : Format.AssetName_glowed_black);

        Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), EnchantFormat.Get(ReferenceAsset(Actor, Asset)));
      });
    }

    /// <summary>
    /// Two-character event, so observers of either the engulfed defender or the attacker receive
    /// it. The engulfment name sits between the two character names.
    /// </summary>
    public void Engulfed(Character DefenderCharacter, Character AttackerCharacter, Engulfment Engulfment)
    {
      WriteExternalEvent(DefenderCharacter, AttackerCharacter, Actor => Actor.Log.WriteEvent(DefenderCharacter.GetGlyph(), AttackerCharacter.GetGlyph(), Format.DefenderCharacterName_was_EngulfmentName_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, DefenderCharacter), Engulfment.GetName(), ReferenceCharacter(Actor, AttackerCharacter))));
    }

    /// <summary>
    /// The punishment's own glyph is shown beside the character's.
    /// </summary>
    public void Punished(Character Character, Punishment Punishment)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Punishment.Glyph, Format.CharacterName_was_punished_with_PunishmentName.Get(ReferenceCharacter(Actor, Character), Punishment.GetName()));
      });
    }

    /// <summary>
    /// Counterpart of Punished for release, using the same glyph pair.
    /// </summary>
    public void Unpunished(Character Character, Punishment Punishment)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Punishment.Glyph, Format.CharacterName_was_released_from_PunishmentName.Get(ReferenceCharacter(Actor, Character), Punishment.GetName()));
      });
    }

    /// <summary>
    /// The affliction's own glyph is shown beside the character's.
    /// </summary>
    public void Afflicted(Character Character, Affliction Affliction)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Affliction.Glyph, Format.CharacterName_was_afflicted_with_AfflictionName.Get(ReferenceCharacter(Actor, Character), Affliction.GetName()));
      });
    }

    /// <summary>
    /// Counterpart of Afflicted for recovery.
    /// </summary>
    public void Unafflicted(Character Character, Affliction Affliction)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Affliction.Glyph, Format.CharacterName_was_relieved_from_AfflictionName.Get(ReferenceCharacter(Actor, Character), Affliction.GetName()));
      });
    }

    /// <summary>
    /// Asset named with quantity and shown with the glyph the actor sees.
    /// </summary>
    public void EquipAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_equipped_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Internal event, so only the actor that controls the wearer is told that the equipment cannot
    /// be taken off.
    /// </summary>
    public void CursedEquipment(Character Character, Equipment Equipment)
    {
      WriteInternalEvent(Character, Actor =>
      {
        // The quiver slot is compared by reference to the manifest's quiver. A quiver asset with
        // quantity zero or below gets the "can only hold in quiver" wording, and every other case
        // gets "cannot remove".
        if (Equipment.Slot == Engine.Manifest.Slots.quiver && Equipment.Asset.Quantity <= 0)
          Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Equipment.Asset), Format.CharacterName_can_only_hold_AssetName_in_GenderHis_quiver.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Equipment.Asset, false), Character.Gender.GetHis()));
        else
          Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Equipment.Asset), Format.CharacterName_cannot_remove_GenderHis_AssetName.Get(ReferenceCharacter(Actor, Character), Character.Gender.GetHis(), ReferenceAsset(Actor, Equipment.Asset, false)));
      });
    }

    /// <summary>
    /// Two-character event naming the expelled defender and the attacker who did it.
    /// </summary>
    public void Expelled(Character DefenderCharacter, Character AttackerCharacter)
    {
      WriteExternalEvent(DefenderCharacter, AttackerCharacter, Actor => Actor.Log.WriteEvent(DefenderCharacter.GetGlyph(), AttackerCharacter.GetGlyph(), Format.DefenderCharacterName_was_expelled_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, DefenderCharacter), ReferenceCharacter(Actor, AttackerCharacter))));
    }

    /// <summary>
    /// Single-character external event for a character that exploded.
    /// </summary>
    public void ExplodeCharacter(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_exploded.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Internal, so only the character's own actor sees it.
    /// </summary>
    public void OutOfBodyExperience(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_had_an_out_of_body_experience.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Internal, so only the forgetting character's actor is told.
    /// </summary>
    public void AmnesiaCharacter(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_forgotten_something.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// The qualification name precedes the spell name in the message.
    /// </summary>
    public void CastSpell(Character Character, Qualification Qualification, Spell Spell)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_cast_QualificationName_SpellName.Get(ReferenceCharacter(Actor, Character), Qualification.GetName(), Spell.GetName())));
    }

    /// <summary>
    /// External, so observers also see the character faint from hunger.
    /// </summary>
    public void FaintingFromStarvingCharacter(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_fainted_from_lack_of_food.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// The message names the fixture and the explosion's element. The character appears only as the
    /// leading glyph and as the visibility test.
    /// </summary>
    public void FixtureAccident(Character Character, Fixture Fixture, WorkbenchAccident Accident)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Fixture.Glyph, Format.The_FixtureName_released_an_explosion_of_ExplosionName_energy.Get(Fixture.GetDescription(), Accident.Explosion.GetName())));
    }

    /// <summary>
    /// Like DisarmAsset, but for a self-inflicted drop, with the character's gender possessive.
    /// </summary>
    public void FumbleAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_fumbled_and_dropped_GenderHis_AssetName.Get(ReferenceCharacter(Actor, Character), Character.Gender.GetHis(), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Names the portal of the passage; no second glyph is shown.
    /// </summary>
    public void TripPassage(Character Character, Passage Passage)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_tripped_and_fell_on_the_PortalName.Get(ReferenceCharacter(Actor, Character), Passage.Portal.GetName()));
      });
    }

    /// <summary>
    /// Skill glyph is shown beside the character's.
    /// </summary>
    public void GainSkill(Character Character, Skill Skill)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Skill.Glyph, Format.CharacterName_gained_skill_in_SkillName.Get(ReferenceCharacter(Actor, Character), Skill.GetName())));
    }

    /// <summary>
    /// Also called by AdjustTalent once for each newly gained property.
    /// </summary>
    public void GainTalent(Character Character, Property Property)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Property.Glyph, Format.CharacterName_gained_the_talent_of_PropertyName.Get(ReferenceCharacter(Actor, Character), Property.GetName())));
    }

    /// <summary>
    /// Extinction of a whole kind; GenocideEntity is the narrower form for a single entity.
    /// </summary>
    public void GenocideKind(Character Character, Kind Kind)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_made_extinct_all_kinds_of_KindName.Get(ReferenceCharacter(Actor, Character), Kind.GetName())));
    }

    /// <summary>
    /// Percent is printed as given, before the element name, with the element's glyph shown.
    /// </summary>
    public void StateResistance(Character Character, Element Element, int Percent)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Element.Glyph, Format.CharacterName_has_Percent_ElementName_resistance.Get(ReferenceCharacter(Actor, Character), Percent, Element.GetName())));
    }

    /// <summary>
    /// Single-entity form of GenocideKind, with its own wording.
    /// </summary>
    public void GenocideEntity(Character Character, Entity Entity)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_made_extinct_every_EntityName.Get(ReferenceCharacter(Actor, Character), Entity.GetName())));
    }

    /// <summary>
    /// Success counterpart of DenyBoon.
    /// </summary>
    public void GrantBoon(Character Character, Boon Boon)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_was_granted_the_boon_of_BoonName.Get(ReferenceCharacter(Actor, Character), Boon.GetName())));
    }

    /// <summary>
    /// Success counterpart of DenyService.
    /// </summary>
    public void GrantService(Character Character, Service Service)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_was_granted_the_service_of_ServiceName.Get(ReferenceCharacter(Actor, Character), Service.GetName())));
    }

    /// <summary>
    /// Two-character event, so observers of either party receive it.
    /// </summary>
    public void Grappled(Character DefenderCharacter, Character AttackerCharacter)
    {
      WriteExternalEvent(DefenderCharacter, AttackerCharacter, Actor => Actor.Log.WriteEvent(DefenderCharacter.GetGlyph(), AttackerCharacter.GetGlyph(), Format.DefenderCharacterName_was_grappled_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, DefenderCharacter), ReferenceCharacter(Actor, AttackerCharacter))));
    }

    /// <summary>
    /// Written when there was nothing left to identify.
    /// </summary>
    public void IdentifiedAllAssets(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_had_already_identified_all_items.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Unlike most asset events, no asset glyph is passed, only the character's.
    /// </summary>
    public void IdentifyAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_identified_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset)));
      });
    }

    /// <summary>
    /// The block's glyph and name show what the character was turned into.
    /// </summary>
    public void IncarcerateCharacter(Character Character, Block Block)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Block.Glyph, Format.CharacterName_turned_into_a_BlockName.Get(ReferenceCharacter(Actor, Character), Block.GetName())));
    }

    /// <summary>
    /// Reverse of IncarcerateCharacter, naming the block the character came out of.
    /// </summary>
    public void LiberateCharacter(Character Character, Block Block)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Block.Glyph, Format.CharacterName_revived_from_a_BlockName.Get(ReferenceCharacter(Actor, Character), Block.GetName())));
    }

    /// <summary>
    /// Internal: only the character's own actor learns its new standing.
    /// </summary>
    public void StandingChanged(Character Character, Standing Standing)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Standing.Glyph, Format.CharacterName_is_feeling_StandingName.Get(ReferenceCharacter(Actor, Character), Standing.GetName())));
    }

    /// <summary>
    /// Critical event: it reaches observers of the attacker, observers of the defender, and every
    /// actor when the defender is an actor. The branches are tried in order and the first match
    /// wins. Cause strings are compared exactly against "fright" and "decapitation".
    /// </summary>
    public void KillCharacter(Character Attacker, Character Defender, string Cause)
    {
      WriteCriticalEvent(Attacker, Defender, Actor =>
      {
        // With no separate attacker and a known cause, the message uses the cause text. For
        // example Attacker=null, Defender=D, Cause "drowning" reports D killed by that cause. With
        // Attacker == Defender and no cause, the second branch reports suicide with a reflexive
        // pronoun. With no attacker and no cause, no branch matches and nothing is written.
        if ((Attacker == null || Attacker == Defender) && Defender != null && Cause != null)
          Actor.Log.WriteEvent(Defender.GetGlyph(), Format.CharacterName_was_killed_by_LiteralText.Get(ReferenceCharacter(Actor, Defender), Cause.GetKilledByCause()));
        else if (Attacker == Defender)
          Actor.Log.WriteEvent(Defender.GetGlyph(), Format.CharacterName_killed_GenderHimself.Get(ReferenceCharacter(Actor, Defender), Defender.Gender.GetHimself()));
        else if (Attacker != null && Defender == Actor.Character && Cause == "fright")
          Actor.Log.WriteEvent(Defender.GetGlyph(), Attacker.GetGlyph(), Format.DefenderCharacterName_was_frightened_to_death_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, Defender), ReferenceCharacter(Actor, Attacker)));
        else if (Attacker != null && Defender == Actor.Character && Cause == "decapitation")
          Actor.Log.WriteEvent(Defender.GetGlyph(), Attacker.GetGlyph(), Format.DefenderCharacterName_was_decapitated_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, Defender), ReferenceCharacter(Actor, Attacker)));
        else if (Attacker != null && Defender == Actor.Character)
          Actor.Log.WriteEvent(Defender.GetGlyph(), Attacker.GetGlyph(), Format.DefenderCharacterName_was_killed_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, Defender), ReferenceCharacter(Actor, Attacker)));
        else if (Attacker != null && Defender != null && Cause == "decapitation")
          Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerCharacterName_decapitated_DefenderCharacterName.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender)));
        else if (Attacker != null && Defender != null && Cause == "fright")
          Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerCharacterName_frightened_to_death_DefenderCharacterName.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender)));
        else if (Attacker != null && Defender != null)
          Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerCharacterName_killed_DefenderCharacterName.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender)));
      });
    }

    /// <summary>
    /// Spell glyph is shown beside the character's.
    /// </summary>
    public void LearnSpell(Character Character, Spell Spell)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Spell.Glyph, Format.CharacterName_learned_how_to_cast_SpellName.Get(ReferenceCharacter(Actor, Character), Spell.GetName())));
    }

    /// <summary>
    /// Spell efficiency improved; MaximumSpell covers the case where it is already at its maximum.
    /// </summary>
    public void ImproveSpell(Character Character, Spell Spell)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Spell.Glyph, Format.CharacterName_improved_efficiency_with_SpellName.Get(ReferenceCharacter(Actor, Character), Spell.GetName())));
    }

    /// <summary>
    /// Written when no further improvement is possible.
    /// </summary>
    public void MaximumSpell(Character Character, Spell Spell)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Spell.Glyph, Format.CharacterName_already_has_maximum_efficiency_with_SpellName.Get(ReferenceCharacter(Actor, Character), Spell.GetName())));
    }

    /// <summary>
    /// Critical event: it reaches observers of the mounting character, and every actor when the
    /// steed is an actor.
    /// </summary>
    public void MountSteed(Character MountCharacter, Character SteedCharacter)
    {
      WriteCriticalEvent(MountCharacter, SteedCharacter, Actor => Actor.Log.WriteEvent(MountCharacter.GetGlyph(), SteedCharacter.GetGlyph(), Format.MountCharacter_mounted_SteedCharacter.Get(ReferenceCharacter(Actor, MountCharacter), ReferenceCharacter(Actor, SteedCharacter))));
    }

    /// <summary>
    /// Only the defender is named. The attacker matters only for visibility, through observers of
    /// the attacker.
    /// </summary>
    public void RevivedCharacter(Character Attacker, Character Defender)
    {
      WriteCriticalEvent(Attacker, Defender, Actor => Actor.Log.WriteEvent(Defender.GetGlyph(), Format.Character_was_revived.Get(ReferenceCharacter(Actor, Defender))));
    }

    /// <summary>
    /// Counterpart of GainSkill.
    /// </summary>
    public void LoseSkill(Character Character, Skill Skill)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Skill.Glyph, Format.CharacterName_lost_skill_in_SkillName.Get(ReferenceCharacter(Actor, Character), Skill.GetName())));
    }

    /// <summary>
    /// Also called by AdjustTalent once for each lost property.
    /// </summary>
    public void LoseTalent(Character Character, Property Property)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Property.Glyph, Format.CharacterName_lost_the_talent_of_PropertyName.Get(ReferenceCharacter(Actor, Character), Property.GetName())));
    }

    /// <summary>
    /// The attacker caused the defender to become hostile; TurnHostile below has the attacker
    /// itself turn on the defender.
    /// </summary>
    public void TurnedHostile(Character Attacker, Character Defender)
    {
      WriteExternalEvent(Attacker, Defender, Actor => Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerName_turned_DefenderName_hostile.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender))));
    }

    /// <summary>
    /// Same audience rule as TurnedHostile, with the reversed meaning.
    /// </summary>
    public void TurnHostile(Character Attacker, Character Defender)
    {
      WriteExternalEvent(Attacker, Defender, Actor => Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerName_turned_hostile_against_DefenderName.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender))));
    }

    /// <summary>
    /// Internal, so only the character's actor sees the lost nutrition.
    /// </summary>
    public void VomitCharacter(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_vomited_and_wasted_valuable_nutrition.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Internal notice that eating past satiation wasted nutrition.
    /// </summary>
    public void NutritionWasted(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_cannot_be_more_satiated_and_has_wasted_valuable_nutrition.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Internal notice that karma could not rise further, with the gender possessive.
    /// </summary>
    public void KarmaWasted(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_already_achieved_GenderHis_karmic_potential.Get(ReferenceCharacter(Actor, Character), Character.Gender.GetHis())));
    }

    /// <summary>
    /// Critical, so if the character is an actor, every actor hears of the appetite change, not
    /// only its observers.
    /// </summary>
    public void AppetiteChanged(Character Character, Appetite NewAppetite)
    {
      WriteCriticalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), NewAppetite.Glyph, Format.CharacterName_is_AppetiteName.Get(ReferenceCharacter(Actor, Character), NewAppetite.GetName())));
    }

    /// <summary>
    /// Internal, and the message names only the new qualification and the skill.
    /// </summary>
    public void CompetencyQualificationChanged(Character Character, Skill Skill, Qualification OldQualification, Qualification NewQualification)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Skill.Glyph, Format.CharacterName_is_now_QualificationName_in_SkillName.Get(ReferenceCharacter(Actor, Character), NewQualification.GetName(), Skill.GetName())));
    }

    /// <summary>
    /// The asset is named without quantity for a use beyond its normal charges.
    /// </summary>
    public void OveruseAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor =>
      {
        Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_wrested_one_more_use_from_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false)));
      });
    }

    /// <summary>
    /// Message names only the asset, with quantity.
    /// </summary>
    public void TeleportAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.AssetName_suddenly_disappeared.Get(ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Reads Character.Glyph and a plain name instead of ReferenceCharacter, so every actor sees
    /// the same name: the character's Name, or else the entity it is at the time of the call.
    /// </summary>
    public void PolymorphCharacter(Character Character, Entity Entity)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.Glyph, Entity.Glyph, Format.CharacterName_polymorphed_into_EntityName_form.Get(Character.Name ?? Character.Entity.GetName(), Entity.GetName())));
    }

    /// <summary>
    /// Reuses the polymorph format. The impersonator's plain name comes first, and the victim's
    /// per-actor description stands in for the form.
    /// </summary>
    public void ImpersonateCharacter(Character Impersonator, Character Victim)
    {
      WriteExternalEvent(Impersonator, Victim, Actor => Actor.Log.WriteEvent(Impersonator.Glyph, Victim.Glyph, Format.CharacterName_polymorphed_into_EntityName_form.Get(Impersonator.Name ?? Impersonator.Entity.GetName(), ReferenceCharacter(Actor, Victim))));
    }

    /// <summary>
    /// Level is printed as given, as in AdvanceLevel.
    /// </summary>
    public void RegressLevel(Character Character, int Level)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_has_regressed_to_level_LevelNumber.Get(ReferenceCharacter(Actor, Character), Level)));
    }

    /// <summary>
    /// Unlike EquipAsset, no asset glyph is passed.
    /// </summary>
    public void RemoveAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_removed_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Single-character external event for a character no longer stuck.
    /// </summary>
    public void Unstuck(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_is_no_longer_stuck.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// Internal, so the rumour text reaches only the reader's own actor.
    /// </summary>
    public void ReadRumour(Character Character, Rumour Rumour)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_read_RumourMessage.Get(ReferenceCharacter(Actor, Character), Rumour.GetMessage())));
    }

    /// <summary>
    /// Internal to the attacker: only the attacker's actor sees the regret, even though the
    /// defender is named.
    /// </summary>
    public void Regret(Character Attacker, Character Defender)
    {
      WriteInternalEvent(Attacker, Actor => Actor.Log.WriteEvent(Attacker.GetGlyph(), Defender.GetGlyph(), Format.AttackerCharacterName_regrets_what_happened_to_DefenderCharacterName.Get(ReferenceCharacter(Actor, Attacker), ReferenceCharacter(Actor, Defender))));
    }

    /// <summary>
    /// Visibility follows only the defender who condemns; the attacker appears in the text and
    /// glyph but does not widen the audience.
    /// </summary>
    public void Condemn(Character Defender, Character Attacker, Entity Entity)
    {
      WriteExternalEvent(Defender, Actor => Actor.Log.WriteEvent(Defender.GetGlyph(), Attacker.GetGlyph(), Format.DefenderCharacterName_condemns_the_desecration_by_AttackerCharacterName.Get(ReferenceCharacter(Actor, Defender), ReferenceCharacter(Actor, Attacker))));
    }

    /// <summary>
    /// Asset named with quantity.
    /// </summary>
    public void ReplicateAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_replicated_the_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Adds the engine's assessment of the character to the message, as WelcomeCharacter does, but
    /// as an external event.
    /// </summary>
    public void ResurrectCharacter(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.Resurrected_CharacterName_CharacterDescription.Get(ReferenceCharacter(Actor, Character), Engine.CharacterAssessment(Character))));
    }

    /// <summary>
    /// Counterpart of Awake.
    /// </summary>
    public void AsleepCharacter(Character Character)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_fell_asleep.Get(ReferenceCharacter(Actor, Character))));
    }

    /// <summary>
    /// The sacrificed asset is named without quantity, and no asset glyph is passed.
    /// </summary>
    public void Sacrifice(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_sacrificed_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false))));
    }

    /// <summary>
    /// Announces a temporary property starting, with the property's glyph.
    /// </summary>
    public void StartTransient(Character Character, Property Property)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Property.Glyph, Format.CharacterName_has_PropertyName.Get(ReferenceCharacter(Actor, Character), Property.GetName())));
    }

    /// <summary>
    /// Counterpart of StartTransient for its end.
    /// </summary>
    public void StopTransient(Character Character, Property Property)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Property.Glyph, Format.CharacterName_no_longer_has_PropertyName.Get(ReferenceCharacter(Actor, Character), Property.GetName())));
    }

    /// <summary>
    /// Two-character event, so observers of the thief or the victim are told. With exactly one
    /// asset it is named with its quantity and glyph. With several, a generic "stole items" line is
    /// used. An empty array writes nothing, although the actor loop still runs.
    /// </summary>
    public void StealAsset(Character ThiefCharacter, Character VictimCharacter, params Asset[] AssetArray)
    {
      WriteExternalEvent(ThiefCharacter, VictimCharacter, Actor =>
      {
        if (AssetArray.Length == 1)
        {
          var Asset = AssetArray[0];

          Actor.Log.WriteEvent(ThiefCharacter.GetGlyph(), Actor.Visualise(Asset), Format.ThiefCharacterName_stole_AssetName_from_VictimCharacterName.Get(ReferenceCharacter(Actor, ThiefCharacter), ReferenceAsset(Actor, Asset), ReferenceCharacter(Actor, VictimCharacter)));
        }
        else if (AssetArray.Length > 1)
        {
          Actor.Log.WriteEvent(ThiefCharacter.GetGlyph(), Format.ThiefCharacterName_stole_items_from_VictimCharacterName.Get(ReferenceCharacter(Actor, ThiefCharacter), ReferenceCharacter(Actor, VictimCharacter)));
        }
      });
    }

    /// <summary>
    /// Asset named with quantity for pick-ups.
    /// </summary>
    public void TakeAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_picked_up_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset))));
    }

    /// <summary>
    /// Uses the door's gate name; no second glyph.
    /// </summary>
    public void LockedDoor(Character Character, Door Door)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_locked_the_GateName.Get(ReferenceCharacter(Actor, Character), Door.Gate.GetName())));
    }

    /// <summary>
    /// Counterpart of LockedDoor.
    /// </summary>
    public void UnlockedDoor(Character Character, Door Door)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_unlocked_the_GateName.Get(ReferenceCharacter(Actor, Character), Door.Gate.GetName())));
    }

    /// <summary>
    /// Same gate naming for a trapped door.
    /// </summary>
    public void TrappedDoor(Character Character, Door Door)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_triggered_the_trap_on_the_GateName.Get(ReferenceCharacter(Actor, Character), Door.Gate.GetName())));
    }

    /// <summary>
    /// Container counterpart of LockedDoor, named without quantity.
    /// </summary>
    public void LockedContainer(Character Character, Asset ContainerAsset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_locked_the_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, ContainerAsset, false))));
    }

    /// <summary>
    /// Counterpart of LockedContainer.
    /// </summary>
    public void UnlockedContainer(Character Character, Asset ContainerAsset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_unlocked_the_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, ContainerAsset, false))));
    }

    /// <summary>
    /// The ground's glyph is shown beside the character's.
    /// </summary>
    public void SlippedGround(Character Character, Ground Ground)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Ground.Glyph, Format.CharacterName_slipped_on_the_GroundName.Get(ReferenceCharacter(Actor, Character), Ground.GetName())));
    }

    /// <summary>
    /// Container counterpart of TrappedDoor, named without quantity.
    /// </summary>
    public void TrappedContainer(Character Character, Asset ContainerAsset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_triggered_the_trap_on_AssetName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, ContainerAsset, false))));
    }

    /// <summary>
    /// Internal. The traversal's past-tense name is lowercased (current culture) so it reads
    /// mid-sentence before the map name.
    /// </summary>
    public void TraverseCharacter(Character Character, Traversal Traversal, Map Map)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_TraversalPastName_to_dungeon_MapName.Get(ReferenceCharacter(Actor, Character), Traversal.GetPastName().ToLower(), Map.GetName())));
    }

    /// <summary>
    /// Device glyph is shown beside the character's.
    /// </summary>
    public void TriggerTrap(Character Character, Device Device)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Device.Glyph, Format.CharacterName_triggered_the_DeviceName.Get(ReferenceCharacter(Actor, Character), Device.GetName())));
    }

    /// <summary>
    /// Device overload of Untrap, naming the device.
    /// </summary>
    public void Untrap(Character Character, Device Device)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Device.Glyph, Format.CharacterName_untrapped_the_DeviceName.Get(ReferenceCharacter(Actor, Character), Device.GetName())));
    }

    /// <summary>
    /// Asset overload of Untrap: same format, with the asset named without quantity in place of the
    /// device.
    /// </summary>
    public void Untrap(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_untrapped_the_DeviceName.Get(ReferenceCharacter(Actor, Character), ReferenceAsset(Actor, Asset, false))));
    }

    /// <summary>
    /// Reverse of AllyCharacter, with the same two-sided audience.
    /// </summary>
    public void DismissCharacter(Character SourceCharacter, Character TargetCharacter)
    {
      WriteExternalEvent(SourceCharacter, TargetCharacter, Actor => Actor.Log.WriteEvent(SourceCharacter.GetGlyph(), TargetCharacter.GetGlyph(), Format.LeaderCharacterName_and_FollowerCharacterName_are_no_longer_allied.Get(ReferenceCharacter(Actor, SourceCharacter), ReferenceCharacter(Actor, TargetCharacter))));
    }

    /// <summary>
    /// Glyphs are the character's own and the Entity argument's. An unnamed character is called by
    /// the Entity argument's name, and the form reverted to is the character's current Entity.
    /// </summary>
    public void UnpolymorphCharacter(Character Character, Entity Entity)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.Glyph, Entity.Glyph, Format.CharacterName_reverted_to_EntityName_form.Get(Character.Name ?? Entity.GetName(), Character.Entity.GetName())));
    }

    /// <summary>
    /// Reuses the generic motion format with the "threw" literal as the verb and the asset named
    /// without quantity.
    /// </summary>
    public void ThrowAsset(Character Character, Asset Asset)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), Format.CharacterName_MotionPastName_AssetName.Get(ReferenceCharacter(Actor, Character), Literal.threw, ReferenceAsset(Actor, Asset, false))));
    }

    /// <summary>
    /// The format is picked once, outside the closure, since it does not depend on the reader.
    /// Ineptly wins over Adroitly, so both true gives the "ineptly" wording, and neither gives the
    /// plain wording.
    /// </summary>
    public void UseAsset(Character Character, Asset Asset, Asset With, Use Use, bool Ineptly, bool Adroitly)
    {
      if (With == null)
      {
        var UseFormat = Ineptly ? Format.CharacterName_ineptly_MotionPastName_AssetName : Adroitly ? Format.CharacterName_adroitly_MotionPastName_AssetName : Format.CharacterName_MotionPastName_AssetName;

        WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), UseFormat.Get(ReferenceCharacter(Actor, Character), Use.Motion.GetPastName(), ReferenceAsset(Actor, Asset, false))));
      }
      else
      {
        // With a second asset, the "with" formats are used. Both assets are named without
        // quantity, and only the first asset's glyph is shown.
        var UseFormat = Ineptly ? Format.CharacterName_ineptly_MotionPastName_UseAssetName_with_WithAssetName : Adroitly ? Format.CharacterName_adroitly_MotionPastName_UseAssetName_with_WithAssetName : Format.CharacterName_MotionPastName_UseAssetName_with_WithAssetName;

        WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), UseFormat.Get(ReferenceCharacter(Actor, Character), Use.Motion.GetPastName(), ReferenceAsset(Actor, Asset, false), ReferenceAsset(Actor, With, false))));
      }
    }

    /// <summary>
    /// Unlike UseAsset, there is no "adroitly" wording here, only inept or plain.
    /// </summary>
    public void UseAssetNothingHappened(Character Character, Asset Asset, Use Use, bool Ineptly)
    {
      WriteExternalEvent(Character, Actor =>
      {
        var UseFormat = Ineptly ? Format.CharacterName_ineptly_MotionPastName_the_AssetName_and_nothing_happened : Format.CharacterName_MotionPastName_AssetName_but_nothing_happened;

        Actor.Log.WriteEvent(Character.GetGlyph(), Actor.Visualise(Asset), UseFormat.Get(ReferenceCharacter(Actor, Character), Use.Motion.GetPastName(), ReferenceAsset(Actor, Asset, false)));
      });
    }

    /// <summary>
    /// A null With chooses the fixture-only wording; otherwise the asset used on the fixture is
    /// named without quantity.
    /// </summary>
    public void UseFixture(Character Character, Fixture Fixture, Asset With, Use Use)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Fixture.Glyph, With == null ? Format.CharacterName_MotionPastName_FixtureName.Get(ReferenceCharacter(Actor, Character), Use.Motion.GetPastName(), Fixture.GetDescription()) : Format.CharacterName_MotionPastName_UseFixtureName_with_WithAssetName.Get(ReferenceCharacter(Actor, Character), Use.Motion.GetPastName(), Fixture.GetDescription(), ReferenceAsset(Actor, With, false))));
    }

    /// <summary>
    /// A null shop is reported as entering the bazaar, with no shop glyph. A real shop adds its
    /// glyph and name.
    /// </summary>
    public void VisitShop(Character Character, Shop Shop)
    {
      WriteExternalEvent(Character, Actor =>
      {
        if (Shop == null)
          Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_enters_ShopName.Get(ReferenceCharacter(Actor, Character), Literal.bazaar.Get()));
        else
          Actor.Log.WriteEvent(Character.GetGlyph(), Shop.Glyph, Format.CharacterName_enters_ShopName.Get(ReferenceCharacter(Actor, Character), Shop.GetName()));
      });
    }

    /// <summary>
    /// Shrine glyph is shown beside the character's.
    /// </summary>
    public void VisitShrine(Character Character, Shrine Shrine)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Shrine.Glyph, Format.CharacterName_enters_ShrineName.Get(ReferenceCharacter(Actor, Character), Shrine.GetName())));
    }

    /// <summary>
    /// No zoo glyph is passed, only the character's.
    /// </summary>
    public void VisitZoo(Character Character, Zoo Zoo)
    {
      WriteExternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_enters_ZooName.Get(ReferenceCharacter(Actor, Character), Zoo.GetName())));
    }

    /// <summary>
    /// Internal greeting with the engine's assessment; ResurrectCharacter writes a similar line as
    /// an external event.
    /// </summary>
    public void WelcomeCharacter(Character Character)
    {
      WriteInternalEvent(Character, Actor => Actor.Log.WriteEvent(Character.GetGlyph(), Format.Hail_CharacterName_CharacterDescription.Get(ReferenceCharacter(Actor, Character), Engine.CharacterAssessment(Character))));
    }

    /// <summary>
    /// Only the sign of Adjustment matters: -3 reports the area as less dangerous, any positive
    /// value as more dangerous, and 0 writes nothing.
    /// </summary>
    public void ThreatCharacter(Character Character, int Adjustment)
    {
      WriteInternalEvent(Character, Actor => { if (Adjustment < 0) Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_feels_this_area_is_becoming_less_dangerous.Get(ReferenceCharacter(Actor, Character))); else if (Adjustment > 0) Actor.Log.WriteEvent(Character.GetGlyph(), Format.CharacterName_feels_this_area_is_becoming_more_dangerous.Get(ReferenceCharacter(Actor, Character))); });
    }

    /// <summary>
    /// Runs the write for each actor whose own character is ThisCharacter; a null character reaches
    /// no actor.
    /// </summary>
    private void WriteInternalEvent(Character ThisCharacter, Action<Actor> WriteAction)
    {
      // characters always get the same internal journal events.

      foreach (var Actor in Engine.Adventure.GetActors())
        if (CanWriteInternalEvent(Actor, ThisCharacter))
          WriteAction(Actor);
    }

    /// <summary>
    /// An actor gets the message at most once, even when it can observe both characters, because
    /// the two tests are joined with OR.
    /// </summary>
    private void WriteExternalEvent(Character SourceCharacter, Character TargetCharacter, Action<Actor> WriteAction)
    {
      // characters only get the external journal events for actor characters OR observable characters.

      foreach (var Actor in Engine.Adventure.GetActors())
        if (CanWriteExternalEvent(Actor, SourceCharacter) || CanWriteExternalEvent(Actor, TargetCharacter))
          WriteAction(Actor);
    }

    /// <summary>
    /// Single-character form: only actors that can observe ThisCharacter receive the message.
    /// </summary>
    private void WriteExternalEvent(Character ThisCharacter, Action<Actor> WriteAction)
    {
      // characters only get the external journal events for actor characters OR observable characters.

      foreach (var Actor in Engine.Adventure.GetActors())
        if (CanWriteExternalEvent(Actor, ThisCharacter))
          WriteAction(Actor);
    }

    /// <summary>
    /// The source side uses the plain observability test. The target side also passes every actor
    /// when the target is itself an actor, so such an event reaches the whole party.
    /// </summary>
    private void WriteCriticalEvent(Character SourceCharacter, Character TargetCharacter, Action<Actor> WriteAction)
    {
      // characters only get the external journal events for actor characters OR observable characters OR actors.

      foreach (var Actor in Engine.Adventure.GetActors())
        if (CanWriteExternalEvent(Actor, SourceCharacter) || CanWriteCriticalEvent(Actor, TargetCharacter))
          WriteAction(Actor);
    }

    /// <summary>
    /// Single-character critical form: if ThisCharacter is an actor, every actor receives the
    /// message.
    /// </summary>
    private void WriteCriticalEvent(Character ThisCharacter, Action<Actor> WriteAction)
    {
      // characters only get the external journal events for actor characters OR observable characters OR actors.

      foreach (var Actor in Engine.Adventure.GetActors())
        if (CanWriteCriticalEvent(Actor, ThisCharacter))
          WriteAction(Actor);
    }

    /// <summary>
    /// Names a character as the given actor perceives it, so the same event can read differently in
    /// each actor's log.
    /// </summary>
    private string ReferenceCharacter(Actor Actor, Character Character)
    {
      return Actor.Describe(Character);
    }

    /// <summary>
    /// Asset names come from the engine for the given actor. WithQuantity defaults to true, and
    /// callers pass false when a count would read oddly.
    /// </summary>
    private string ReferenceAsset(Actor Actor, Asset Asset, bool WithQuantity = true)
    {
      return Engine.Describe(Actor, Asset, WithQuantity);
    }

    /// <summary>
    /// True only when the actor controls exactly this character.
    /// </summary>
    private bool CanWriteInternalEvent(Actor Actor, Character ThisCharacter)
    {
      return ThisCharacter != null && Actor.Character == ThisCharacter;
    }

    /// <summary>
    /// Uses the actor's own character as the observer.
    /// </summary>
    private bool CanWriteExternalEvent(Actor Actor, Character ThisCharacter)
    {
      return Engine.IsObservableCharacter(Actor.Character, ThisCharacter);
    }

    /// <summary>
    /// Adds the actor test to observability, which is what gives critical events their wider reach.
    /// </summary>
    private bool CanWriteCriticalEvent(Actor Actor, Character ThisCharacter)
    {
      return Engine.IsObservableCharacter(Actor.Character, ThisCharacter) || Engine.IsActor(ThisCharacter);
    }
  }
}
