namespace Pathos
{
    internal sealed partial class Engine
    {
        internal Asset GetPrimaryWield(Character Character) => Character.Inventory.GetEquippedAsset(Manifest.Slots.both_hands) ?? Character.Inventory.GetEquippedAsset(Manifest.Slots.main_hand);
        internal Asset GetSecondaryWield(Character Character) => Character.Inventory.GetEquippedAsset(Manifest.Slots.offhand);
        internal bool IsDualWeapon(Character Character) => Character.Inventory.GetEquippedAsset(Manifest.Slots.main_hand)?.Item.IsWeapon() == true && GetSecondaryWield(Character)?.Item.IsWeapon() == true;
        /// <summary>
        /// Fights hand to hand: a melee weapon is wielded.
        /// </summary>
        internal bool IsCloseCombat(Character Character) => GetPrimaryWield(Character)?.Item.IsMeleeWeapon() == true || GetSecondaryWield(Character)?.Item.IsMeleeWeapon() == true;
        /// <summary>
        /// A loaded launcher can fire at an adjacent target.
        /// </summary>
        internal bool IsPointBlankQuivered(Character Character) => IsRangedEquipped(Character);
        /// <summary>
        /// A launcher with matching ammunition in the quiver.
        /// </summary>
        internal bool IsRangedEquipped(Character Character, Asset Asset) => Asset != null && Asset.Item.IsRangedWeapon() && Character.Inventory.GetEquippedAsset(Manifest.Slots.quiver) is Asset Quiver && Asset.IsAmmunition(Quiver);
        internal bool IsRangedEquipped(Character Character) => IsRangedEquipped(Character, GetPrimaryWield(Character)) || IsRangedEquipped(Character, GetSecondaryWield(Character)) || IsRangedEquipped(Character, Character.Animated?.Asset);
        internal bool IsThrownEquipped(Character Character, Asset Asset) => Asset != null && Asset.Item.IsThrownWeapon();
        /// <summary>
        /// Throwing weapons in the quiver, or an animated throwing weapon.
        /// </summary>
        internal bool IsThrownEquipped(Character Character) => IsThrownEquipped(Character, Character.Inventory.GetEquippedAsset(Manifest.Slots.quiver)) || IsThrownEquipped(Character, Character.Animated?.Asset);
        internal bool IsReachedEquipped(Character Character, Asset Asset) => Asset != null && Asset.Item.Type == ItemType.ReachWeapon;
        internal bool IsReachedEquipped(Character Character) => IsReachedEquipped(Character, GetPrimaryWield(Character)) || IsReachedEquipped(Character, GetSecondaryWield(Character)) || IsReachedEquipped(Character, Character.Animated?.Asset);
        /// <summary>
        /// Eight squares plus the dexterity rank, four more for a heavy launcher.
        /// </summary>
        internal int GetShootRange(Character Character, Asset Launcher)
        {
            return Math.Max(1, 8 + (Launcher.Item.Weapon?.TwoHanded == true ? 4 : 0) + Character.GetActiveForm(false)[Manifest.Attributes.dexterity].GetModifier().GetRank());
        }
        /// <summary>
        /// Three squares plus the strength rank, three more for a weapon made for throwing.
        /// </summary>
        internal int GetThrowRange(Character Character, Asset Asset)
        {
            return Math.Max(1, 3 + (Asset.Item.IsThrownWeapon() ? 3 : 0) + Character.GetActiveForm(false)[Manifest.Attributes.strength].GetModifier().GetRank());
        }
        /// <summary>
        /// How far an attack can reach in one direction.
        /// </summary>
        internal int GetRange(Character Character)
        {
            if (IsRangedEquipped(Character))
                return GetShootRange(Character, new[] { GetPrimaryWield(Character), GetSecondaryWield(Character), Character.Animated?.Asset }.First(A => IsRangedEquipped(Character, A)));

            if (IsThrownEquipped(Character))
                return GetThrowRange(Character, Character.Inventory.GetEquippedAsset(Manifest.Slots.quiver) ?? Character.Animated.Asset);

            return IsReachedEquipped(Character) ? 2 : 1;
        }
        /// <summary>
        /// The attacks the character can make now: voices need a voice, gazes need sight, casts need
        /// concentration (and no mimicry) and open-handed attacks need empty hands.
        /// </summary>
        internal IEnumerable<Attack> GetViableAttacks(Character Character, IEnumerable<Attack> Attacks, int Range)
        {
            return Attacks.Where(A =>
                (!A.Type.IsVoice || CanVoice(Character)) &&
                (!A.Type.IsVision || CanVision(Character)) &&
                (!A.Type.IsCasting || (CanConcentrate(Character) && !Character.IsMimic())) &&
                (!A.Type.IsOpenWielding || GetPrimaryWield(Character) == null));
        }
        /// <summary>
        /// Anyone on the square but oneself and one's mount; a phasing target can be reached only by a
        /// phasing attacker.
        /// </summary>
        internal bool CanAttack(Square Square, Character Attacker, PropertySet AttackerSet)
        {
            var Defender = Square.Character;

            return Defender != null && !Attacker.IsComposed(Defender) && Defender != Attacker.Steed && Defender != Attacker.Rider && (!Defender.IsPassthrough() || PropertyLookup.Passthrough.Found(AttackerSet));
        }
        /// <summary>
        /// Illusions around the defender mislead an attacker who cannot see through them, and an
        /// unseen defender or a blinded attacker costs two.
        /// </summary>
        internal Modifier RelativeAttackModifier(Character Attacker, Figure AttackerFigure, PropertySet AttackerSet, bool Reached, Character Defender, Figure DefenderFigure, PropertySet DefenderSet)
        {
            var Result = Modifier.Zero;

            if (!PropertyLookup.IllusionNegation.Found(AttackerSet))
            {
                foreach (var Property in Manifest.Properties.GetProperties(DefenderSet).Where(P => P.IllusionAttackModifying))
                    Result += Property.IllusionAttackModifier;
            }

            if (PropertyLookup.Unseen.Found(DefenderSet, P => !AttackerSet.Contains(P.UnseenNegationProperty)) || PropertyLookup.VisionPrevented.Found(AttackerSet))
                Result += Modifier.Minus2;

            return Result;
        }
        /// <summary>
        /// A weapon whose element the target's material is weak to deals its damage dice once more.
        /// </summary>
        internal int DamageVersus(Weapon Weapon, Entity Entity, Material Material)
        {
            return Weapon != null && Weapon.DamageElement != null && Material != null && Material.Weaknesses.Contains(Weapon.DamageElement) ? RandomSupport.Roll(Weapon.DamageDice) : 0;
        }

        /// <summary>
        /// A practised step is one point, or one to three for a critical or blessed use.
        /// </summary>
        internal void ImproveCompetency(Character Character, Skill Skill, bool Multiple) => ImproveCompetency(Character, Skill, Multiple ? RandomSupport.Roll(1.d3()) : 1);
        /// <summary>
        /// Only skills already learned are practised.
        /// </summary>
        internal void ImproveCompetency(Character Character, Skill Skill, int Points)
        {
            if (Character.GetCompetency(Skill) != null)
                AlterCompetency(Character, Skill, Points);
        }
        /// <summary>
        /// A miss against the character practises the skill of a random piece of its armour.
        /// </summary>
        internal void ImproveArmourCompetency(Character Character)
        {
            var Armour = Character.Inventory.GetEquippedAssets().Where(A => A.Item.Armour?.Skill != null).GetRandomOrNull();
            if (Armour != null)
                ImproveCompetency(Character, Armour.Item.Armour.Skill, false);
        }
        /// <summary>
        /// Moves the rating by Points and reports a change of qualification; at -1000 or below the
        /// skill is forgotten.
        /// </summary>
        internal void AlterCompetency(Character Character, Skill Skill, int Points)
        {
            var Competency = Character.ForceCompetency(Skill);
            var OldQualification = Competency.Qualification;
            var Rating = Competency.Rating + Points;
            var NewQualification = Manifest.Qualifications.GetQualification(Rating);

            if (Rating <= -1000)
                Character.RemoveCompetency(Skill);
            else
                Competency.Set(NewQualification, Rating);

            if (NewQualification != OldQualification)
            {
                if (NewQualification == null)
                    Journal.LoseSkill(Character, Skill);
                else if (OldQualification == null)
                    Journal.GainSkill(Character, Skill);
                else
                    Journal.CompetencyQualificationChanged(Character, Skill, OldQualification, NewQualification);
            }
        }
    }
}
