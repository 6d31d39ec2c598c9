namespace Pathos
{
    internal static class WindowHelper
    {
        /// <summary>
        /// A window under 600 points on either side.
        /// </summary>
        public static bool IsSmallScreen(Inv.Window Window) => Window.IsSmallScreen();
    }
}
