// Stands in for the Inv panel properties: Background, Border, Margin, Padding, Alignment, Visibility, Elevation, Corner, Font, Tooltip.
namespace Inv
{
    public sealed class Background
    {
        public Colour Colour { get; set; }

        public void In(Colour Colour) => this.Colour = Colour;
    }

    public sealed class Border
    {
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public Colour Colour { get; set; }

        public Border Set(int Thickness) => Set(Thickness, Thickness, Thickness, Thickness);
        public Border Set(int Left, int Top, int Right, int Bottom)
        {
            this.Left = Left;
            this.Top = Top;
            this.Right = Right;
            this.Bottom = Bottom;
            return this;
        }
        public Border In(Colour Colour)
        {
            this.Colour = Colour;
            return this;
        }
    }

    public abstract class Edge
    {
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public void Set(int Size) => Set(Size, Size, Size, Size);
        public void Set(int Left, int Top, int Right, int Bottom)
        {
            this.Left = Left;
            this.Top = Top;
            this.Right = Right;
            this.Bottom = Bottom;
        }
    }

    public sealed class Margin : Edge
    {
    }

    public sealed class Padding : Edge
    {
    }

    public sealed class Corner : Edge
    {
    }

    public sealed class Elevation
    {
    }

    public enum HorizontalPosition
    {
        Left,
        Center,
        Right
    }

    public enum VerticalPosition
    {
        Top,
        Center,
        Bottom
    }

    // A null position means stretch along that axis (the default).
    public sealed class Alignment
    {
        public VerticalPosition? Vertical { get; private set; }
        public HorizontalPosition? Horizontal { get; private set; }

        public void Center() => Set(VerticalPosition.Center, HorizontalPosition.Center);
        public void CenterLeft() => Set(VerticalPosition.Center, HorizontalPosition.Left);
        public void CenterStretch() => Set(VerticalPosition.Center, null);
        public void BottomCenter() => Set(VerticalPosition.Bottom, HorizontalPosition.Center);
        public void BottomRight() => Set(VerticalPosition.Bottom, HorizontalPosition.Right);
        public void TopCenter() => Set(VerticalPosition.Top, HorizontalPosition.Center);
        public void TopLeft() => Set(VerticalPosition.Top, HorizontalPosition.Left);
        public void TopStretch() => Set(VerticalPosition.Top, null);
        public void StretchCenter() => Set(null, HorizontalPosition.Center);
        public void StretchLeft() => Set(null, HorizontalPosition.Left);

        private void Set(VerticalPosition? Vertical, HorizontalPosition? Horizontal)
        {
            this.Vertical = Vertical;
            this.Horizontal = Horizontal;
        }
    }

    public sealed class Justify
    {
        public HorizontalPosition Position { get; private set; }

        public void Left() => Position = HorizontalPosition.Left;
        public void Center() => Position = HorizontalPosition.Center;
    }

    public sealed class Visibility
    {
        public bool IsVisible { get; private set; } = true;

        public bool Get() => IsVisible;
        public void Set(bool IsVisible) => this.IsVisible = IsVisible;
        public void Show() => IsVisible = true;
        public void Collapse() => IsVisible = false;
    }

    public enum FontWeight
    {
        Thin,
        Regular,
        Medium
    }

    public sealed class Font
    {
        public int Size { get; private set; } = 14;
        public Colour Colour { get; private set; }
        public FontWeight Weight { get; set; } = FontWeight.Regular;
        public bool IsBold { get; set; }
        public bool IsItalics { get; set; }

        public Font Custom(int Size)
        {
            this.Size = Size;
            return this;
        }
        public Font Normal() => Custom(14);
        public Font Large() => Custom(18);
        public Font ExtraLarge() => Custom(22);
        public Font Massive() => Custom(28);
        public Font Thin()
        {
            Weight = FontWeight.Thin;
            return this;
        }
        public Font Medium()
        {
            Weight = FontWeight.Medium;
            return this;
        }
        public Font In(Colour Colour)
        {
            this.Colour = Colour;
            return this;
        }
    }

    public sealed class Tooltip
    {
        public Panel Content { get; set; }
        public string Text { get; private set; }

        public void Set(string Text) => this.Text = Text;
    }
}
