/*
 * Builds a vertical dock with caption and description labels as headers, a frame as client for the
 * content, and a footer label; each label is created collapsed. Setting Caption, Description or
 * Footer shows its label only when the text is non-empty, so unset parts take no space. Extra
 * footer panels join the dock's footers alongside the footer label.
 */
namespace Pathos
{
    /// <summary>
    /// A framed panel: caption and description above the content, an optional footer text and footer panels below.
    /// </summary>
    internal sealed class CustomPanel : Inv.Panel<Inv.Dock>
    {
        /// <summary>
        /// Takes a shell but passes only the surface on to the other constructor.
        /// </summary>
        public CustomPanel(Shell Shell, Inv.Surface Surface)
            : this(Surface)
        {
        }
        public CustomPanel(Inv.Surface Surface)
        {
            this.Base = Surface.NewVerticalDock();
            Base.Background.In(Theme.PanelColour);

            this.CaptionLabel = NewLabel(Surface, 20);
            Base.AddHeader(CaptionLabel);
            this.DescriptionLabel = NewLabel(Surface, 16);
            Base.AddHeader(DescriptionLabel);

            this.Frame = Surface.NewFrame();
            Base.AddClient(Frame);

            this.FooterLabel = NewLabel(Surface, 14);
            Base.AddFooter(FooterLabel);
        }

        public string Caption
        {
            set => SetText(CaptionLabel, value);
        }
        public string Description
        {
            set => SetText(DescriptionLabel, value);
        }
        public string Footer
        {
            set => SetText(FooterLabel, value);
        }
        public Inv.Panel Content
        {
            get => Frame.Content;
            set => Frame.Content = value;
        }
        public Inv.Background Background => Base.Background;
        public Inv.Border Border => Base.Border;
        public Inv.Margin Margin => Base.Margin;
        public Inv.Alignment Alignment => Base.Alignment;
        public Inv.Size Size => Base.Size;
        public Inv.Elevation Elevation => Base.Elevation;
        public Inv.Visibility Visibility => Base.Visibility;

        public void AddFooter(Inv.Panel Panel)
        {
            Base.AddFooter(Panel);
        }

        /// <summary>
        /// Labels start collapsed, with padding of 10 on two sides and 5 on the other two, in white
        /// at the given size: 20 for the caption, 16 for the description and 14 for the footer.
        /// </summary>
        private static Inv.Label NewLabel(Inv.Surface Surface, int FontSize)
        {
            var Result = Surface.NewLabel();
            Result.Visibility.Collapse();
            Result.Padding.Set(10, 5, 10, 5);
            Result.Font.Custom(FontSize).In(Inv.Colour.White);
            return Result;
        }
        /// <summary>
        /// Null or empty text collapses the label again, so setting Caption to an empty string
        /// hides a caption that was shown before.
        /// </summary>
        private static void SetText(Inv.Label Label, string Text)
        {
            Label.Text = Text;
            Label.Visibility.Set(!string.IsNullOrEmpty(Text));
        }

        private readonly Inv.Label CaptionLabel;
        private readonly Inv.Label DescriptionLabel;
        private readonly Inv.Label FooterLabel;
        private readonly Inv.Frame Frame;
    }
}
