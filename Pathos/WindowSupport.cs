/*
 * Screen-size helpers. A window under 600 in either dimension counts as small and gets smaller
 * header and footer fonts. The edge width is derived from the window width.
 */
namespace Pathos
{
    internal static class WindowSupport
    {
        internal static int HeaderFontSize(this Inv.Window Window)
        {
            return Window.IsSmallScreen() ? 16 : 22;
        }

        internal static int FooterFontSize(this Inv.Window Window)
        {
            return Window.IsSmallScreen() ? 10 : 14;
        }

        internal static bool IsSmallScreen(this Inv.Window Window)
        {
            return Window.Width < 600 || Window.Height < 600;
        }

        internal static bool IsSingleEdge(this Inv.Window Window)
        {
            return IsSingleEdge(Window.Width);
        }

        internal static int EdgeWidth(int WindowWidth)
        {
            // Example: width 1000 gives max(min(956, 320), min(400, 500)) = 400. Width 500 gives
            // max(320, 250) = 320, which is more than half of 500, so IsSingleEdge is true.
            return System.Math.Max(System.Math.Min(WindowWidth - 44, 320), System.Math.Min(400, WindowWidth / 2));
        }

        internal static bool IsSingleEdge(int WindowWidth)
        {
            return EdgeWidth(WindowWidth) > (WindowWidth / 2);
        }
    }
}
