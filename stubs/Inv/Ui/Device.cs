// Stands in for Inv.Keyboard (focus and keystrokes), Inv.Web (opening a link, installing a download) and Inv.Audio (volume range).
namespace Inv
{
    public sealed class Keyboard
    {
        public Panel Focused { get; private set; }

        public void SetFocus(Panel Panel)
        {
            var Old = Focused?.AsControl as Edit;
            this.Focused = Panel;
            Old?.Focus.Lost();
            (Panel?.AsControl as Edit)?.Focus.Got();
        }
    }

    public sealed class Keystroke
    {
        public Keystroke(Key Key, bool IsShift = false, bool IsCtrl = false, bool IsAlt = false)
        {
            this.Key = Key;
            this.IsShift = IsShift;
            this.IsCtrl = IsCtrl;
            this.IsAlt = IsAlt;
        }

        public Key Key { get; }
        public bool IsShift { get; }
        public bool IsCtrl { get; }
        public bool IsAlt { get; }

        public override string ToString() => (IsCtrl ? "Ctrl+" : "") + (IsAlt ? "Alt+" : "") + (IsShift ? "Shift+" : "") + Key;
    }

    public enum Key
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        n0, n1, n2, n3, n4, n5, n6, n7, n8, n9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Enter, Space, Tab, Backspace, Insert, Delete, Home, End, PageUp, PageDown,
        Left, Up, Right, Down, Plus, Minus, Period, Comma, Slash
    }

    // Nothing is opened or installed here; the host hears of each request through the events.
    public sealed class Web
    {
        public event Action<Uri> LaunchEvent;
        public event Action<Uri> InstallEvent;

        public void Launch(Uri Uri) => LaunchEvent?.Invoke(Uri);
        public void Install(Uri Uri) => InstallEvent?.Invoke(Uri);
    }

    public sealed class Audio
    {
        public float ZeroVolume => 0.0F;
        public float FullVolume => 1.0F;
    }
}
