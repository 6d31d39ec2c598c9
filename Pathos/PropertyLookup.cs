using System.Reflection;

namespace Pathos
{
    /// <summary>
    /// The properties grouped by what they do, so a property set can be tested for a behaviour.
    /// Each index field gathers the properties whose member of the same name is true (or set).
    /// </summary>
    internal sealed class PropertyLookup
    {
        internal PropertyLookup(ManifestProperties Properties)
        {
            foreach (var Field in typeof(PropertyLookup).GetFields().Where(F => F.FieldType == typeof(PropertyIndex)))
            {
                var Member = typeof(Property).GetProperty(Field.Name);

                Field.SetValue(this, new PropertyIndex(Properties.List.Where(P => Member.GetValue(P) is bool Value ? Value : Member.GetValue(P) != null).ToArray()));
            }

            this.ImmunityArray = Properties.List.Where(P => P.Immunities.Count > 0).Select(P => new PropertyImmunity(P, P.ImmunityArray)).ToArray();
        }

        public readonly PropertyIndex AirborneLifting, AirborneSteering, AtWillNutritionCostMultiplying, AttackFailing, AttackPrevented,
            CompromisedMetabolism, ConcentrationImpairing, CorporealPolymorphing, CorporealShifting, CorporealStabilising, DamageMultiplying,
            DecreasedMetabolism, DefenceModifying, FreezeAbilities, HandleAppraising, HandleDivining, HearingPrevented, IgnoreAffinity,
            IllusionBeamDodging, IllusionNegation, Incompatible, IncreasedMetabolism, InspireAggression, LifeRecovering, LifeRecoveryDoubling,
            ManaRecovering, ManaRecoveryDoubling, MissileDodging, Motionless, MountFailing, MovementQuieting, PassiveSearching, Passthrough,
            PreventCasting, Reflective, Revival, SpatialAnchoring, SpatialTeleporting, SpeedMultiplying, Staggering, SummonedAnimated, Symptom,
            TradePriceMultiplying, TraverseFailing, Unconscious, UncontrolledFury, Unseen, VisionImpairing, VisionPrevented, VoiceImpairing;
        /// <summary>
        /// A condition property is lifted while any of its resisting properties is present.
        /// </summary>
        public readonly PropertyImmunity[] ImmunityArray;
    }

    /// <summary>
    /// The properties with one behaviour; the optional filter narrows each test.
    /// </summary>
    internal sealed class PropertyIndex
    {
        internal PropertyIndex(Property[] PropertyArray)
        {
            this.List = PropertyArray;
            this.Set = new PropertySet(PropertyArray);
        }

        public IReadOnlyList<Property> List { get; }
        public PropertySet Set { get; }

        public bool Found(PropertySet PropertySet, Func<Property, bool> Filter = null) => Find(PropertySet, Filter) != null;
        public Property Find(PropertySet PropertySet, Func<Property, bool> Filter = null) => Scan(PropertySet, Filter).FirstOrDefault();
        public IEnumerable<Property> Scan(PropertySet PropertySet, Func<Property, bool> Filter = null) => List.Where(P => PropertySet.Contains(P) && (Filter == null || Filter(P)));
        public int Count(PropertySet PropertySet) => List.Count(P => PropertySet.Contains(P));
    }

    internal sealed class PropertyImmunity
    {
        internal PropertyImmunity(Property ConditionProperty, Property[] ResistPropertyArray)
        {
            this.ConditionProperty = ConditionProperty;
            this.ResistPropertyArray = ResistPropertyArray;
        }

        public Property ConditionProperty { get; }
        public Property[] ResistPropertyArray { get; }
    }
}
