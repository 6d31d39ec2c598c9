/*
 * Holds the fixed colours used across the screens as static read-only values, and hands out one
 * image per glyph name. GetImage turns a glyph into its name and passes it to GetBlankImage.
 * GetBlankImage looks the name up in a shared dictionary and creates and stores an image only on
 * the first request, so later calls with the same name return the same instance.
 */
using System.Collections.Generic;

namespace Pathos
{
    /// <summary>
    /// The colours of the screens, and the picture for each glyph.
    /// </summary>
    internal static class Theme
    {
        public static readonly Inv.Colour BackgroundColour = Inv.Colour.FromArgb(0xFF1A1A1A);
        public static readonly Inv.Colour MasterModeColour = Inv.Colour.FromArgb(0xFF2A0A0A);
        public static readonly Inv.Colour PanelColour = Inv.Colour.FromArgb(0xFF2D2D30);
        /// <summary>
        /// PanelBrush is a second name for the PanelColour value.
        /// </summary>
        public static readonly Inv.Colour PanelBrush = PanelColour;
        /// <summary>
        /// Black at half opacity, for shading what lies behind.
        /// </summary>
        public static readonly Inv.Colour ShadeBrush = Inv.Colour.Black.Opacity(0.5F);
        public static readonly Inv.Colour SettingsColour = Inv.Colour.FromArgb(0xFF202028);
        public static readonly Inv.Colour SettingsShade = SettingsColour.Opacity(0.95F);
        public static readonly Inv.Colour HelpBrush = Inv.Colour.DarkGreen;
        public static readonly Inv.Colour AboutBrush = Inv.Colour.SteelBlue;
        public static readonly Inv.Colour ContactColour = Inv.Colour.ForestGreen;
        public static readonly Inv.Colour NegativeActionColour = Inv.Colour.DarkRed;
        public static readonly Inv.Colour DefaultActionColour = Inv.Colour.DarkSlateBlue;
        public static readonly Inv.Colour ConsequenceColour = Inv.Colour.Gold;
        public static readonly Inv.Colour DescriptionColour = Inv.Colour.White;
        public static readonly Inv.Colour BlinkColour = Inv.Colour.Purple;
        public static readonly Inv.Colour SlideColour = Inv.Colour.DarkTurquoise;
        public static readonly Inv.Colour TelekinesisColour = Inv.Colour.Orange;
        public static readonly Inv.Colour JumpColour = Inv.Colour.Chocolate;
        public static readonly Inv.Colour HighlightBrush = Inv.Colour.DodgerBlue.Opacity(0.5F);
        public static readonly Inv.Colour HighlightPen = Inv.Colour.DodgerBlue;

        /// <summary>
        /// Glyph art is not in the tree: every glyph gets one blank placeholder image named after it.
        /// </summary>
        public static Inv.Image GetImage(Glyph Glyph)
        {
            // A null glyph gives a null image rather than a blank one, so callers must allow for
            // no picture.
            return Glyph == null ? null : GetBlankImage(Glyph.Name);
        }
        public static Inv.Image GetBlankImage(string Name)
        {
            // Name must not be null, since the dictionary rejects null keys. Two glyphs with the
            // same name share one image object.
            if (!ImageDictionary.TryGetValue(Name, out var Result))
            {
                Result = new Inv.Image(Name);
                ImageDictionary.Add(Name, Result);
            }

            return Result;
        }

        /// <summary>
        /// Static, so every caller in the process shares it; it is filled by GetBlankImage and
        /// nothing here removes entries.
        /// </summary>
        private static readonly Dictionary<string, Inv.Image> ImageDictionary = new Dictionary<string, Inv.Image>();
    }
}
