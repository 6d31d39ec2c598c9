// Does Android's part for MainActivity at a terminal: makes the activity with the installer package
// name given as the first argument (none = sideloaded, "com.android.vending" = the store), lets it
// install and start the application, then runs a frame, prints the active surface's outline and
// reads one command from stdin, until "quit" or the end of input.
//
//   tap <caption|n>        tap the button with that caption, or target [n] of the outline
//   hold <caption|n>       context tap (long press) the same way
//   press <n> <x> <y>      press and release render [n] at the point
//   type <n> <text>        set the text of edit [n]
//   key <Key> [shift|ctrl|alt]...   a keystroke (Inv.Key names: Escape, Enter, Up, A, n1 ...)
//   size <width> <height>  resize the window
//   wait [frames]          run frames without input (default 1)
//   quit
var Activity = new Pathos.MainActivity();
if (args.Length > 0)
    Activity.PackageManager.SetInstallerPackageName(Activity.PackageName, args[0]);
Activity.Create();

var Application = Activity.Application;
var Window = Application.Window;
Application.Web.InstallEvent += (Uri) => Console.WriteLine("(install " + Uri + ")");
Application.Web.LaunchEvent += (Uri) => Console.WriteLine("(launch " + Uri + ")");

Window.Process();
while (true)
{
    Console.WriteLine("----");
    Console.Write(Window.ActiveSurface?.Outline());
    Console.Write("> ");

    var Line = Console.ReadLine();
    if (Line == null || Line.Trim() == "quit")
        break;

    var Words = Line.Trim().Split(' ', 2);
    var Rest = Words.Length > 1 ? Words[1].Trim() : "";
    var Surface = Window.ActiveSurface;
    Inv.Control Target(string Text) => int.TryParse(Text, out var N) && N >= 1 && N <= Surface.Targets.Count ? Surface.Targets[N - 1] : Surface.FindButton(Text);

    try
    {
        switch (Words[0])
        {
            case "tap":
                (Target(Rest) as Inv.Button)?.SingleTap();
                break;
            case "hold":
                (Target(Rest) as Inv.Button)?.ContextTap();
                break;
            case "press":
                var P = Rest.Split(' ');
                var Render = Target(P[0]) as Inv.Render;
                var Point = new Inv.Point(int.Parse(P[1]), int.Parse(P[2]));
                Render?.Press(Point);
                Render?.Release(Point);
                break;
            case "type":
                var T = Rest.Split(' ', 2);
                if (Target(T[0]) is Inv.Edit Edit)
                    Edit.Text = T.Length > 1 ? T[1] : "";
                break;
            case "key":
                var K = Rest.Split(' ');
                Surface.Keystroke(new Inv.Keystroke(Enum.Parse<Inv.Key>(K[0], true), K.Contains("shift"), K.Contains("ctrl"), K.Contains("alt")));
                break;
            case "size":
                var S = Rest.Split(' ');
                Window.Resize(int.Parse(S[0]), int.Parse(S[1]));
                break;
            case "wait":
                for (var Frame = 1; Frame < (Rest == "" ? 1 : int.Parse(Rest)); Frame++)
                    Window.Process();
                break;
            default:
                Console.WriteLine("(commands: tap, hold, press, type, key, size, wait, quit)");
                break;
        }
    }
    catch (Exception Exception)
    {
        Console.WriteLine("(" + Exception.GetType().Name + ": " + Exception.Message + ")");
    }

    Window.Process();
}

Application.Stop();
