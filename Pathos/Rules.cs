namespace Pathos
{
    /// <summary>
    /// The fixed numbers of the game's rules.
    /// </summary>
    public static class Rules
    {
        public const int InitialKarmaScore = 0;
        public const int InitialNutritionScore = 900;
        /// <summary>
        /// Speed rates are clamped to these bounds; 1.0 is normal speed.
        /// </summary>
        public const float MinimumSpeedRate = 0.2F;
        public const float MaximumSpeedRate = 5.0F;
        public const float SpeedBoostPerEnchantment = 0.1F;
        /// <summary>
        /// A trap is pressed by at least this much weight on its square.
        /// </summary>
        public static readonly Weight ActivateTrapWeight = Weight.TenPounds;
        /// <summary>
        /// Carrying capacity per point of strength.
        /// </summary>
        public static readonly Weight EncumbranceCapacityMultiplier = Weight.FifteenPounds;
        public static readonly Dice QualifiedUnarmedBaseDamageDice = 1.d4();
        public static readonly Dice UnskilledUnarmedBaseDamageDice = 1.d2();

        /// <summary>
        /// Five nutrition for each pound of food.
        /// </summary>
        public static int FoodNutrition(Weight Weight) => Weight.GetUnits() / 20;
        public static int TinNutrition(Weight Weight) => Weight.GetUnits() / 20;
        public static int EggNutrition(Weight Weight) => Weight.GetUnits() / 10;
        /// <summary>
        /// A tin holds a twentieth of the creature, an egg a hundredth.
        /// </summary>
        public static Weight GetTinReduction(Weight Weight) => Weight / 20;
        public static Weight GetEggReduction(Weight Weight) => Weight / 100;
        /// <summary>
        /// A porter carries half the weight of what it holds.
        /// </summary>
        public static Weight GetPorterReduction(Weight Weight) => Weight / 2;
    }
}
