/*
 * Builds a vertical dock for one subject. Its top row holds a 48-point picture, the caption and a
 * horizontal stack of header buttons, and a wrapping area of footer buttons fills the rest.
 * Buttons are made on demand by the Add methods. Only footer buttons are remembered, and Arrange
 * sizes only the footer buttons that exist when it runs, so call it again after adding footer
 * buttons or changing the panel's minimum width.
 */
namespace Pathos
{
    /// <summary>
    /// A panel of action buttons about one subject: its picture and caption, a header row of buttons
    /// and a wrapping footer of buttons.
    /// </summary>
    internal sealed class ActionPanel : Inv.Panel<Inv.Dock>
    {
        internal ActionPanel(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Surface = Surface;

            this.Base = Surface.NewVerticalDock();
            Base.Background.In(Theme.PanelColour);
            Base.Padding.Set(5);

            var TitleDock = Surface.NewHorizontalDock();
            Base.AddHeader(TitleDock);
            this.Graphic = Surface.NewGraphic();
            TitleDock.AddHeader(Graphic);
            Graphic.Size.Set(48);
            this.CaptionLabel = Surface.NewLabel();
            TitleDock.AddClient(CaptionLabel);
            CaptionLabel.Padding.Set(10, 0, 10, 0);
            CaptionLabel.Font.Large().In(Inv.Colour.White);

            this.HeaderStack = Surface.NewHorizontalStack();
            TitleDock.AddFooter(HeaderStack);

            this.FooterWrap = Surface.NewHorizontalWrap();
            Base.AddClient(FooterWrap);
        }

        public Inv.Alignment Alignment => Base.Alignment;
        public Inv.Size Size => Base.Size;
        public Inv.Image Image
        {
            set => Graphic.Image = value;
        }
        public string Caption
        {
            set => CaptionLabel.Text = value;
        }

        public ActionButton AddHeaderButton()
        {
            var Result = new ActionButton(Surface);
            HeaderStack.AddPanel(Result);
            return Result;
        }
        public ActionButton AddFooterButton()
        {
            var Result = new ActionButton(Surface);
            FooterWrap.AddPanel(Result);
            // Footer buttons are recorded so that Arrange can size them; header buttons are not
            // tracked and keep their natural width.
            FooterList.Add(Result);
            return Result;
        }
        /// <summary>
        /// Footer buttons share the panel's width in columns of at least 120 points.
        /// </summary>
        public void Arrange()
        {
            // When no minimum width is set on the panel, a width of 360 is assumed.
            var Width = Base.Size.MinimumWidth ?? 360;
            // For example, a width of 360 gives 3 columns and buttons 360 / 3 - 4 = 116 wide. The
            // 4 allows for each ActionButton's margin of 2 on both sides. Max keeps at least one
            // column, so widths under 240 give a single full-width column.
            var Columns = System.Math.Max(1, Width / 120);

            foreach (var Button in FooterList)
                Button.Size.SetWidth(Width / Columns - 4);
        }

        private readonly Inv.Surface Surface;
        private readonly Inv.Graphic Graphic;
        private readonly Inv.Label CaptionLabel;
        private readonly Inv.Stack HeaderStack;
        private readonly Inv.Wrap FooterWrap;
        private readonly Inv.DistinctList<ActionButton> FooterList = new Inv.DistinctList<ActionButton>();
    }
}
