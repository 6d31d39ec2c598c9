using Xunit;

namespace Pathos.Tests
{
    /// <summary>
    /// Drives a shell as a player would: it is launched on a data folder, then buttons are tapped by
    /// their caption and keys pressed on the active surface, each followed by a frame.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>
        /// A new application on the game in Folder, started and its first frame run.
        /// </summary>
        public static Shell Launch(string Folder)
        {
            var Application = new Inv.Application();
            var Shell = new Game(Folder).NewShell(Application);
            Application.Start();
            Application.Window.Process();
            return Shell;
        }
        public static void Tap(Shell Shell, params string[] Captions)
        {
            foreach (var Caption in Captions)
            {
                var Surface = Shell.Window.ActiveSurface;
                var Button = Surface.FindButton(Caption);
                Assert.True(Button != null, Caption + " is not offered:" + Environment.NewLine + Surface.Outline());
                Button.SingleTap();
                Shell.Window.Process();
            }
        }
        // A press on the board at the square, as a tap there.
        public static void Press(Shell Shell, BoardPanel Board, Square Square)
        {
            var Surface = Shell.Window.ActiveSurface;
            Surface.Outline();
            Surface.Targets.OfType<Inv.Render>().First().Press(new Inv.Point(Board.DrawX + (Square.X - Board.ViewRegion.Left) * Board.SquareSize + 1, Board.DrawY + (Square.Y - Board.ViewRegion.Top) * Board.SquareSize + 1));
            Shell.Window.Process();
        }
        public static void Keys(Shell Shell, params Inv.Key[] Keys)
        {
            foreach (var Key in Keys)
            {
                Shell.Window.ActiveSurface.Keystroke(new Inv.Keystroke(Key, false, false, false));
                Shell.Window.Process();
            }
        }
    }
}
