// Stands in for Inv.Size of the Inv framework: the requested width/height (and their limits) of a panel.
namespace Inv
{
    public sealed class Size
    {
        public int? Width { get; private set; }
        public int? Height { get; private set; }
        public int? MinimumWidth { get; private set; }
        public int? MinimumHeight { get; private set; }
        public int? MaximumWidth { get; private set; }
        public int? MaximumHeight { get; private set; }

        public void Set(int Size) => Set(Size, Size);
        public void Set(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }
        public void SetWidth(int Width) => this.Width = Width;
        public void SetHeight(int Height) => this.Height = Height;
        public void SetMinimum(int Width, int Height)
        {
            this.MinimumWidth = Width;
            this.MinimumHeight = Height;
        }
        public void SetMinimumWidth(int Width) => this.MinimumWidth = Width;
        public void SetMaximum(int Width, int Height)
        {
            this.MaximumWidth = Width;
            this.MaximumHeight = Height;
        }
        public void SetMaximumWidth(int Width) => this.MaximumWidth = Width;
    }
}
