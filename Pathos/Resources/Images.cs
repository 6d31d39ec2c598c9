/*
 * Holds one shared Inv.Image for each picture, each built before first use from its own field name
 * through nameof, so an image's name always matches its field. Callers use these fields directly,
 * so every use of a picture gets the same instance.
 */
namespace Resources
{
    /// <summary>
    /// The game's built-in pictures; the art is not in the tree, so each one is a blank placeholder
    /// that carries its name.
    /// </summary>
    internal static class Images
    {
        public static readonly Inv.Image ZoomIn = new Inv.Image(nameof(ZoomIn));
        public static readonly Inv.Image ZoomOut = new Inv.Image(nameof(ZoomOut));
        public static readonly Inv.Image ArrowBack = new Inv.Image(nameof(ArrowBack));
        public static readonly Inv.Image ArrowForward = new Inv.Image(nameof(ArrowForward));
        public static readonly Inv.Image ArrowDropUp = new Inv.Image(nameof(ArrowDropUp));
        public static readonly Inv.Image ArrowDropDown = new Inv.Image(nameof(ArrowDropDown));
        /// <summary>
        /// nameof copies the whole field name, so size suffixes such as 96x96 stay part of the
        /// image name.
        /// </summary>
        public static readonly Inv.Image Check96x96 = new Inv.Image(nameof(Check96x96));
        public static readonly Inv.Image CrossWhite96x96 = new Inv.Image(nameof(CrossWhite96x96));
        public static readonly Inv.Image PlusWhite48x48 = new Inv.Image(nameof(PlusWhite48x48));
        public static readonly Inv.Image DialogueRoot = new Inv.Image(nameof(DialogueRoot));
        public static readonly Inv.Image DialoguePoint128x128 = new Inv.Image(nameof(DialoguePoint128x128));
        public static readonly Inv.Image DialogueConsequence128x128 = new Inv.Image(nameof(DialogueConsequence128x128));
    }
}
