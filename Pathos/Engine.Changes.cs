namespace Pathos
{
    internal sealed partial class Engine
    {
        internal void ChangeTalents(Character Changer, Character Character, PropertySet BeforeTalentSet, PropertySet AfterTalentSet)
        {
            Journal.AdjustTalent(Character, BeforeTalentSet, AfterTalentSet);

            CheckLostProperty(Changer, Character, BeforeTalentSet.Except(AfterTalentSet));
        }
        /// <summary>
        /// The arrays hold a resistance percent per element index.
        /// </summary>
        internal void ChangeResistances(Character Changer, Character Character, int[] BeforeResistanceArray, int[] AfterResistanceArray)
        {
            foreach (var Element in Manifest.Elements.List.Where(E => BeforeResistanceArray[E.Index] != AfterResistanceArray[E.Index]))
                Journal.StateResistance(Character, Element, AfterResistanceArray[Element.Index]);
        }
        /// <summary>
        /// A character left with an ability score of zero or less dies of it.
        /// </summary>
        internal void CheckAbilities(Character Changer, Character Character)
        {
            var Ability = Character.GetActiveForm().Abilities.FirstOrDefault(A => A.Score <= 0);
            if (Ability != null && !Character.Deceased)
                KillCharacter(Changer, Character, Ability.Attribute.GetName());
        }
        /// <summary>
        /// Wears the ability down by one for good (never below 1), unless abilities are frozen.
        /// </summary>
        internal void ErodeAbility(Interaction Interaction, Attribute Attribute)
        {
            var Character = Interaction.TargetCharacter;

            if (PropertyLookup.FreezeAbilities.Found(GetPropertySet(Character)))
            {
                Journal.SustainAbility(Character, Attribute, Modifier.Minus1);
            }
            else if (Character.CurrentForm[Attribute].Score > 1)
            {
                Character.CurrentForm[Attribute].Score--;
                Character.MaximumForm[Attribute].Score = Math.Max(Character.CurrentForm[Attribute].Score, Character.MaximumForm[Attribute].Score - 1);

                Journal.AdjustAbility(Character, Attribute, Modifier.Minus1);
            }
        }
        /// <summary>
        /// Waking leaves the character groggy for an action.
        /// </summary>
        internal void Stagger(Character Character)
        {
            SetBusy(Character, GetActionDelay(Character));
        }

        /// <summary>
        /// A character already punished is not punished again.
        /// </summary>
        internal void PunishCharacter(Character Character, Punishment Punishment)
        {
            if (Character.IsPunished())
                return;

            Generator.PunishCharacter(Character, Punishment);

            if (Punishment.Sonic != null)
                Story.Emitting(Character.Square, Punishment.Sonic, 10, false, false);

            Journal.Punished(Character, Punishment);
        }
        /// <summary>
        /// The release loot of the punishment is dropped where the character stands.
        /// </summary>
        internal void UnpunishCharacter(Character Character)
        {
            var Punishment = Character.Punishment;

            Character.SetPunished(null);
            Journal.Unpunished(Character, Punishment);

            if (Punishment.ReleaseLoot != null && Character.Square != null)
                DropLoot(Character, Character.Square, Punishment.ReleaseLoot);
        }
        internal void UnafflictCharacter(Character Character)
        {
            var Affliction = Character.Affliction;

            Character.SetAfflicted(null);
            Journal.Unafflicted(Character, Affliction);
        }

        /// <summary>
        /// A character that escaped death by a revival property is restored to full life, and a
        /// transient, acquired or worn source of the revival is used up.
        /// </summary>
        internal void ReviveCharacter(Character Attacker, Character Defender, Property RevivalProperty)
        {
            if (Defender.HasTransient(RevivalProperty))
            {
                Defender.RemoveTransient(RevivalProperty);
            }
            else if (Defender.HasAcquiredTalent(RevivalProperty))
            {
                Defender.AcquiredTalentSet.Remove(RevivalProperty);
            }
            else
            {
                var RevivalAsset = Defender.Inventory.GetEquippedAssets().FirstOrDefault(A => A.Item.Equip?.Talents?.Contains(RevivalProperty) == true);
                if (RevivalAsset != null)
                {
                    StripAsset(null, Defender, RevivalAsset);
                    DestructAsset(Defender, Defender.Square, RevivalAsset);
                }
            }

            Defender.GetLife().Reset();

            Story.Symbol(Delay.HalfSecond, Defender.Square, RevivalProperty.Glyph);
            Journal.RevivedCharacter(Attacker, Defender);

            IfActor(Defender, Actor => Actor.Conduct.Revive());
        }
        /// <summary>
        /// The dead character rises on the square as a hostile revenant at full strength.
        /// </summary>
        internal void RevenantCharacter(Map Map, Square Square, Character Character)
        {
            Character.SetDeceased(false);
            Character.SetRevenant(true);
            Character.SetAfflicted(null);
            Character.Life.Reset();
            Character.Mana.Reset();

            if (Character.Party != null)
            {
                if (Character.Party.Leader == Character)
                    Character.Party.SetLeader(null);

                Character.Party.RemoveAlly(Character);
                Character.Party = null;
            }

            Generator.NeutraliseCharacter(Character, false);

            Character.SetSquare(null);
            MoveCharacter(Character, Square);
        }
        /// <summary>
        /// The character held by an asset that leaves the game goes its own way; a dead one is gone.
        /// </summary>
        internal Character ResorbCharacter(Character Character)
        {
            DismissAlly(Character);

            return Character.Deceased ? null : Character;
        }
        /// <summary>
        /// Kills the character outright when it is of one of the kinds (or any kind, when none are
        /// given); fright needs a mind to work on.
        /// </summary>
        internal void MurderCharacter(Character SourceCharacter, Character TargetCharacter, MurderType Type, Strike Strike, Kind[] KindArray)
        {
            if (TargetCharacter == SourceCharacter || TargetCharacter.Deceased)
                return;

            if (KindArray != null && KindArray.Length > 0 && !KindArray.Any(TargetCharacter.IsKindOf))
                return;

            if (Type == MurderType.Fright && !TargetCharacter.GetFigure().Has(Manifest.Anatomies.mind))
                return;

            if (Strike != null)
                Story.Striking(Delay.HalfSecond, TargetCharacter.Square, Strike);

            MakeHostile(SourceCharacter, TargetCharacter);
            KillCharacter(SourceCharacter, TargetCharacter, Type.ToString().ToLower());
        }

        /// <summary>
        /// Acquired talents and transients are dropped.
        /// </summary>
        internal void ResetPropertySet(Character Character)
        {
            Character.AcquiredTalentSet.Clear();
            Character.RemoveTransients();
        }
        /// <summary>
        /// Karma and nutrition go back to their starting scores.
        /// </summary>
        internal void ResetPersonalities(Character Character)
        {
            Generator.ResetKarma(Character);
            Generator.ResetNutrition(Character);
        }
        /// <summary>
        /// Abilities go back to the entity's defaults.
        /// </summary>
        internal void ResetAbilities(Character Character)
        {
            var Entity = Character.GetEntity();

            foreach (var Ability in Character.CurrentForm.Abilities)
                Ability.Score = Entity.DefaultForm[Ability.Attribute].Score;

            Character.MaximumForm.Assign(Character.CurrentForm);
        }
    }
}
