/*
 * Frames an Inv.Render drawing surface inside a CustomPanel so that caption, description and
 * footer text go to the outer panel while drawing and pointer events go to the inner render. Most
 * layout and styling properties read from the outer panel. An implicit conversion lets it be used
 * wherever an Inv.Panel is expected.
 */
namespace Pathos
{
    internal sealed partial class RenderPanel
    {
        private CustomPanel Base;
        private Inv.Render Render;

        public RenderPanel(Inv.Surface Surface)
        {
            this.Base = new CustomPanel(Surface);
            // The render comes from the same surface as the panel, then becomes its content, so
            // the panel frames it.
            this.Render = Surface.NewRender();
            this.Render.Background.Colour = Theme.PanelBrush;
            this.Base.Content = this.Render;
        }
        public string Caption { set { this.Base.Caption = value; } }
        public string Description { set { this.Base.Description = value; } }
        public string Footer { set { this.Base.Footer = value; } }
        public Inv.Border Border { get { return this.Base.Border; } }
        public Inv.Background Background { get { return this.Base.Background; } }
        public Inv.Elevation Elevation { get { return Base.Elevation; } }
        public Inv.Size Size { get { return this.Base.Size; } }
        /// <summary>
        /// Unlike Size, this reports the inner render, excluding the panel's caption and footer.
        /// </summary>
        public Inv.Size RenderSize { get { return this.Render.Size; } }
        public Inv.Visibility Visibility { get { return this.Base.Visibility; } }
        public Inv.Alignment Alignment { get { return this.Base.Alignment; } }
        /// <summary>
        /// Handlers attach directly to the render, so removal needs the same delegate instance.
        /// </summary>
        public event System.Action<Inv.RenderContract> DrawEvent { add { this.Render.DrawEvent += value; } remove { this.Render.DrawEvent -= value; } }
        public event System.Action<Inv.Point> MoveEvent { add { this.Render.MoveEvent += value; } remove { this.Render.MoveEvent -= value; } }
        public event System.Action<Inv.Point> PressEvent { add { this.Render.PressEvent += value; } remove { this.Render.PressEvent -= value; } }
        public event System.Action<Inv.Point> ReleaseEvent { add { this.Render.ReleaseEvent += value; } remove { this.Render.ReleaseEvent -= value; } }

        public void Draw()
        {
            this.Render.Draw();
        }

        public static implicit operator Inv.Panel(RenderPanel Panel)
        {
            // A null RenderPanel converts to null instead of throwing.
            return Panel?.Base;
        }
    }
}
