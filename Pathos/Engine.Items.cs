using Inv;

namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// No effects, for steps that apply none.
        /// </summary>
        internal readonly Effect[] EmptyEffect = Array.Empty<Effect>();

        /// <summary>
        /// Takes the asset off the character (worn or carried); false when it had no such asset.
        /// </summary>
        internal bool StripAsset(Character Stripper, Character Character, Asset Asset)
        {
            var Equipment = Character.Inventory.GetEquipment(Asset);
            if (Equipment != null)
            {
                EquipAsset(Stripper, Character, () => Equipment.RemoveAsset(Asset));
                return true;
            }

            if (Character.Inventory.IsCarried(Asset))
            {
                LoseCarriedAsset(Character, Asset);
                return true;
            }

            return false;
        }
        internal Delay StripDelay(Character Character) => GetActionDelay(Character);
        /// <summary>
        /// Removes the asset from the character who has it, or else from the square.
        /// </summary>
        internal void EraseAsset(Character SourceCharacter, Character TargetCharacter, Square Square, Asset Asset)
        {
            if (TargetCharacter == null || !StripAsset(SourceCharacter, TargetCharacter, Asset))
                Square?.RemoveAsset(Asset);
        }
        /// <summary>
        /// What a lost asset holds survives it: a container's contents land on the square and a
        /// confined creature is let out.
        /// </summary>
        internal void SalvageAsset(Character Character, Square Square, Asset Asset)
        {
            if (Asset.Container != null)
            {
                foreach (var StashAsset in Asset.Container.Stash.RemoveAll())
                    LandAsset(Character, Square, StashAsset, true);
            }

            if (Asset.IsPorter())
                ReleaseAsset(Asset, Square, false);
        }
        /// <summary>
        /// A carried asset whose state has changed is packed again, so it stacks with its like.
        /// </summary>
        internal void AdjustAsset(Character Character, Asset Asset)
        {
            if (Character.Inventory.IsCarried(Asset))
            {
                LoseCarriedAsset(Character, Asset);
                GainCarriedAsset(Character, Asset);
            }
        }
        internal void DestructAsset(Character Character, Square Square, Asset Asset) => DestructAsset(Character, Square, Asset, Colour.Black);
        internal void RemoveCarried(Character Character, Equipment Equipment)
        {
            if (Equipment.Asset != null && Character.Inventory.IsCarried(Equipment.Asset))
                LoseCarriedAsset(Character, Equipment.Asset);
        }
        /// <summary>
        /// The equipment's asset is worn again, and the effects apply to the wearer.
        /// </summary>
        internal void AddWorn(Character Character, Equipment Equipment, IEnumerable<Effect> Effects)
        {
            if (Equipment.Asset != null)
                ApplyEffects(new Interaction(Character, Equipment.Asset, Character, Equipment.Asset), Effects);
        }
        /// <summary>
        /// Sets the sanctity of an asset that can have one, with a glow in its colour.
        /// </summary>
        internal void ApplySanctity(Character Character, Delay Delay, Square Square, Asset Asset, Sanctity Sanctity)
        {
            if (Asset.Item.HasSanctity && !Asset.Replicated && Asset.Sanctity != Sanctity)
            {
                Asset.SetSanctity(Sanctity);
                Story.Invoking(Delay, Square, Asset, Sanctity.IsNegative ? Colour.Black : Sanctity.IsPositive ? Colour.Gold : Colour.White);
            }
        }
        /// <summary>
        /// Up to Count cursed assets, the given one first, take the sanctity.
        /// </summary>
        internal void RemoveCurse(Character Character, Asset Asset, int Count, Sanctity Sanctity)
        {
            var Delay = GetActionDelay(Character);

            foreach (var CursedAsset in new[] { Asset }.Concat(Character.Inventory.GetOwnedAssets()).Where(A => A != null && A.IsCursed()).Distinct().Take(Count).ToArray())
                ApplySanctity(Character, Delay, Character.Square, CursedAsset, Sanctity);
        }
        /// <summary>
        /// Actors pick up the coins they step on.
        /// </summary>
        internal void AutoPickup(Character Character)
        {
            if (IsActor(Character) && Character.Square != null && CanReach(Character))
            {
                foreach (var Coins in Character.Square.GetAssets().Where(A => A.Item.Type == ItemType.Coin).ToArray())
                    TakeAsset(Character, Coins, 0);
            }
        }
        /// <summary>
        /// Wearing an asset makes it known, and a curse makes itself felt.
        /// </summary>
        internal void FamiliariseAsset(Character Character, Asset Asset)
        {
            HandleAsset(Character, Asset);

            if (Asset.IsCursed() && Asset.CanDivine())
                Asset.SetDivined();

            DetermineAsset(Character, Asset);
        }
        /// <summary>
        /// Pays coins from the payer's purse and pack to the payee; false, and nothing paid, when they
        /// are not enough.
        /// </summary>
        internal bool TransferCoins(Character Payer, Character Payee, int Coins)
        {
            var PurseArray = GetPurseCoins(Payer).ToArray();
            if (PurseArray.Sum(A => A.Quantity) < Coins)
                return false;

            foreach (var Purse in PurseArray)
            {
                if (Coins <= 0)
                    break;

                var Payment = Purse.Split(Math.Min(Coins, Purse.Quantity));
                Coins -= Payment.Quantity;

                if (Purse.Quantity <= 0)
                    LoseCarriedAsset(Payer, Purse);

                GainCarriedAsset(Payee, Payment);
            }

            return true;
        }

        /// <summary>
        /// A random other item of the same stock, type and grade; none when there is no such item.
        /// </summary>
        private Item PolymorphItem(Asset Asset) => Manifest.Items.List.Where(Asset.CanPolymorph).GetRandomOrNull();
        internal void Polymorph(int Level, Character Caster, Asset Asset)
        {
            var Item = PolymorphItem(Asset);
            if (Item != null)
            {
                if (Caster != null)
                    Journal.ConvertAsset(Caster, Asset, Item);

                Asset.Convert(Item, Manifest.Sanctities.Mundane);
            }
        }
        internal void PolymorphAsset(int Level, Character Caster, Character Character, Asset Asset) => Polymorph(Level, Character ?? Caster, Asset);
        internal void PolymorphCarriedLocation(int Level, Character Caster, Character Character, Asset Asset)
        {
            LoseCarriedAsset(Character, Asset);
            Polymorph(Level, Character, Asset);
            GainCarriedAsset(Character, Asset);
        }

        /// <summary>
        /// The character takes on the talents and resistances of the equipment it holds.
        /// </summary>
        internal void VisitMagicalAssets(Character Character)
        {
            foreach (var Equip in Character.Inventory.GetOwnedAssets().Select(A => A.Item.Equip).Where(E => E != null).ToArray())
            {
                foreach (var Talent in Equip.Talents ?? Array.Empty<Property>())
                    Character.AcquiredTalentSet.Add(Talent);

                foreach (var Element in Equip.Resistances ?? Array.Empty<Element>())
                    Character.SetResistance(Element, 100);
            }
        }
        /// <summary>
        /// Weights that depend on what the assets hold are worked out again.
        /// </summary>
        internal void CalculateStatistic(Character Character)
        {
            foreach (var Asset in Character.Inventory.GetOwnedAssets())
                Asset.ResetCalculatedWeight();
        }
        /// <summary>
        /// The actor's handling properties appraise and divine what lies on the square it enters.
        /// </summary>
        internal void ApplyResolvedProperties(PropertySet PropertySet, Stash Stash)
        {
            if (Stash == null)
                return;

            foreach (var Asset in Stash.GetAssets())
            {
                if (Asset.CanAppraise() && PropertyLookup.HandleAppraising.Found(PropertySet))
                    Asset.SetAppraised();

                if (Asset.CanDivine() && PropertyLookup.HandleDivining.Found(PropertySet))
                    Asset.SetDivined();
            }
        }
        /// <summary>
        /// One egg of the stack hatches onto the square (or the nearest free one): a carried creature
        /// wakes, any other egg brings forth its hatchling.
        /// </summary>
        internal void Hatch(Character Character, Square Square, Asset Asset)
        {
            var EggAsset = Asset.Split(1);
            if (Asset.Quantity <= 0)
                EraseAsset(Character, Character, Square, Asset);

            var HatchSquare = Square.Character == null ? Square : ConcentricFindSquare(Square, 10);
            if (HatchSquare == null)
                return;

            Character Hatchling;
            if (EggAsset.IsCharacterEgg())
            {
                Hatchling = EggAsset.Character;
                Hatchling.SetDormant(false);
                MoveCharacter(Hatchling, HatchSquare);
            }
            else
            {
                Generator.PlaceSpecificCharacter(HatchSquare, EggAsset.Egg.Hatchling);
                Hatchling = HatchSquare.Character;
            }

            if (Hatchling != null)
            {
                var Delay = GetMoveDelay(Hatchling);
                SetBusy(Hatchling, Delay);
                Story.FadingIn(Delay, Hatchling);
            }
        }
    }
}
