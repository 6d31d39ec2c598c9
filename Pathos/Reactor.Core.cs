namespace Pathos
{
    /// <summary>
    /// Applies effects: each effect goes to the private handler whose second parameter is its type,
    /// found by the typeswitch compiled over this instance.
    /// </summary>
    internal sealed partial class Reactor
    {
        internal Reactor(Engine Engine)
        {
            this.Engine = Engine;
            this.Base = new Inv.Typeswitch<Interaction, Effect>();
            this.Base.Compile(this);
        }

        internal Engine Engine { get; }

        /// <summary>
        /// An effect type without a handler throws, naming the type.
        /// </summary>
        internal void Execute(Interaction Interaction, IEnumerable<Effect> Effects)
        {
            foreach (var Effect in Effects)
                Base.Execute(Interaction, Effect);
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
        /// Gather flings the character onto the square as repel does: unique entities, worm tails,
        /// shop residents and anchored characters stay put, as does anyone who cannot move onto it.
        /// </summary>
        private void ShoveCharacter(Character Character, Square Square)
        {
            if (Character.Entity.IsUnique || Character.IsWormTail() || Character.IsResident() || Engine.PropertyLookup.SpatialAnchoring.Found(Engine.GetPropertySet(Character)) || !Engine.CanMove(Square, Character))
                return;

            var MoveDelay = Engine.GetMoveDelay(Character);
            Engine.SetBusy(Character, MoveDelay);
            // The pending decision and story are cancelled because the character is moved
            // involuntarily and any planned action would start from the wrong square.
            Character.Decision.Cancel();
            Engine.Story.Cancel(Character);
            Engine.FlingingCharacter(Character, Square, MoveDelay);
        }
        /// <summary>
        /// Assets that an animation can consume.
        /// </summary>
        private bool DestructAsset(Asset Asset) => Asset.HasCapacity(AssetCapacity.Animate);

        private readonly Inv.Typeswitch<Interaction, Effect> Base;
    }

    /// <summary>
    /// What an asset can be made to do.
    /// </summary>
    public enum AssetCapacity
    {
        Animate
    }
}
