/*
 * Builds a shaded modal panel once in the constructor, with an optional 64-pixel image as the
 * header, a large white label as the body and a Close button as the footer. The three public Show
 * methods all feed one private Show, which fills the caption, image and text and then shows the
 * query.
 */
namespace Pathos
{
    /// <summary>
    /// A shaded panel that explains one subject: a help guide, an item or a property.
    /// </summary>
    internal sealed class HelpQuery : Inv.Panel<CustomQuery>
    {
        public HelpQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Base = new CustomQuery(Surface);
            Base.IsShaded = true;

            this.Panel = new CustomPanel(Shell, Surface);
            Base.Content = Panel;
            Panel.Alignment.Center();
            Panel.Margin.Set(20);

            var Dock = Surface.NewVerticalDock();
            Panel.Content = Dock;
            Dock.Padding.Set(20);
            this.Graphic = Surface.NewGraphic();
            Dock.AddHeader(Graphic);
            Graphic.Size.Set(64);
            this.Label = Surface.NewLabel();
            Dock.AddClient(Label);
            Label.Font.Large().In(Inv.Colour.White);

            var CloseButton = new CaptionButton(Shell, Surface);
            Dock.AddFooter(CloseButton);
            CloseButton.Text = Literal.CLOSE;
            CloseButton.IsFocusable = true;
            // Hide is subscribed directly, so Close only hides the query and keeps the panel for
            // the next Show.
            CloseButton.SingleTapEvent += Hide;
        }

        /// <summary>
        /// Guides have no glyph, so the header image is hidden for them.
        /// </summary>
        public void Show(Guide Guide) => Show(Guide.Title, null, Guide.Text);
        public void ShowItem(Item Item) => Show(Translation.GetName(Item), Item.Glyph, Translation.GetName(Item.Type));
        /// <summary>
        /// A property passes no text, so the label is emptied rather than keeping the previous
        /// subject's text.
        /// </summary>
        public void ShowProperty(Property Property) => Show(Translation.GetName(Property), Property.Glyph, null);
        public void Hide() => Base.Hide();

        private void Show(string Title, Glyph Glyph, string Text)
        {
            Panel.Caption = Title.ToUpper();
            Graphic.Image = Theme.GetImage(Glyph);
            // Visibility follows the glyph, so a null glyph leaves no blank 64-pixel space above
            // the text.
            Graphic.Visibility.Set(Glyph != null);
            Label.Text = Text;
            Base.Show();
        }

        private readonly CustomPanel Panel;
        private readonly Inv.Graphic Graphic;
        private readonly Inv.Label Label;
    }
}
