using System.Reflection;

namespace Pathos
{
    /// <summary>
    /// Applies effects: each effect goes to the private handler whose second parameter is its type.
    /// </summary>
    internal sealed partial class Reactor
    {
        internal Reactor(Engine Engine)
        {
            this.Engine = Engine;
            this.HandlerDictionary = new Dictionary<Type, MethodInfo>();

            foreach (var Method in typeof(Reactor).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var ParameterArray = Method.GetParameters();
                if (ParameterArray.Length == 2 && ParameterArray[0].ParameterType == typeof(Interaction) && ParameterArray[1].ParameterType.IsSubclassOf(typeof(Effect)))
                    HandlerDictionary.Add(ParameterArray[1].ParameterType, Method);
            }
        }

        internal Engine Engine { get; }

        /// <summary>
        /// An effect type without a handler throws, naming the type.
        /// </summary>
        internal void Execute(Interaction Interaction, IEnumerable<Effect> Effects)
        {
            foreach (var Effect in Effects)
                HandlerDictionary[Effect.GetType()].Invoke(this, BindingFlags.DoNotWrapExceptions, null, new object[] { Interaction, Effect }, null);
        }

        private void Nothing(Interaction Interaction, NothingEffect Effect)
        {
        }
        /// <summary>
        /// Shows each asset changing shape, then reshapes it.
        /// </summary>
        private void ShapeAssetList(Action<Asset> StoryAction, Action<Asset> ShapeAction, params Asset[] AssetArray)
        {
            foreach (var Asset in AssetArray)
            {
                StoryAction(Asset);
                ShapeAction(Asset);
            }
        }
        /// <summary>
        /// Assets that an animation can consume.
        /// </summary>
        private bool DestructAsset(Asset Asset) => Asset.HasCapacity(AssetCapacity.Animate);

        private readonly Dictionary<Type, MethodInfo> HandlerDictionary;
    }

    /// <summary>
    /// What an asset can be made to do.
    /// </summary>
    public enum AssetCapacity
    {
        Animate
    }
}
