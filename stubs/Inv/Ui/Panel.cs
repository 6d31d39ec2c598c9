// Stands in for Inv.Panel, Inv.Panel<T> and the common part of every Inv panel kind (a plain record of what the code sets).
namespace Inv
{
    public abstract class Panel
    {
        internal abstract Control AsControl { get; }
    }

    public abstract class Panel<T> : Panel
        where T : Panel
    {
        protected T Base { get; set; }

        internal override Control AsControl => Base?.AsControl;
    }

    // The part every panel kind shares; the outline reads Caption and Children.
    public abstract class Control : Panel
    {
        internal Control(Surface Surface)
        {
            this.Surface = Surface;
        }

        public Surface Surface { get; }
        public Background Background { get; } = new Background();
        public Border Border { get; } = new Border();
        public Margin Margin { get; } = new Margin();
        public Padding Padding { get; } = new Padding();
        public Alignment Alignment { get; } = new Alignment();
        public Visibility Visibility { get; } = new Visibility();
        public Size Size { get; } = new Size();
        public Corner Corner { get; } = new Corner();
        public Elevation Elevation { get; } = new Elevation();

        internal override Control AsControl => this;
        internal virtual string Caption => null;
        internal virtual IEnumerable<Panel> Children => [];
    }
}
