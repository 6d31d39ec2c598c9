namespace Pathos
{
    public sealed partial class Actor
    {
        /// <summary>
        /// The character's properties from every source it carries: its entity, special and class
        /// feats up to its level, acquired talents, equipped items and transients.
        /// </summary>
        internal ResolvedPropertySet GetResolvedProperties()
        {
            var Result = new PropertySet();
            var Character = this.Character;

            if (Character.GetEntity() is Entity Entity)
                Result.AddRange(Entity.Startup.Talents);

            if (Character.Special != null)
                Result.AddRange(Character.Special.Startup.Talents);

            foreach (var Feat in Character.GetClass()?.Feats.TakeWhile(F => F.Level <= Character.Level) ?? Enumerable.Empty<Feat>())
                Result.AddRange(Feat.Talents);

            Result.AddSet(Character.AcquiredTalentSet);

            foreach (var Asset in Character.Inventory.GetEquippedAssets().Where(A => A.Quantity > 0 && A.Item.Equip?.Talents != null))
                Result.AddRange(Asset.Item.Equip.Talents);

            foreach (var Transient in Character.GetTransients())
                Result.Add(Transient.Property);

            return new ResolvedPropertySet(Result);
        }
    }
}
