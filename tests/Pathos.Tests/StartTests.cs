/*
 * Starts the app through its activity, as a device does, and reads the launch surface it draws.
 * The installer package name can be set first, and null leaves it unset, as for a sideloaded
 * install. The update test points the app at a local address through an environment variable. It
 * starts the app with nothing listening, then with a local HTTP server that answers the version
 * file with a chosen version, and checks what the launch surface says in each case. Environment
 * variables are process-wide, so each test sets the update address it needs before starting.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

// The game draws from one random source, as a single-threaded program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pathos.Tests
{
    [Collection("Shell")]
    public class StartTests
    {
        internal static Inv.Application Start(string Installer)
        {
            // The configuration home is a per-process temporary folder, so whatever the start
            // writes there stays out of the user's own configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "pathos-tests-" + Environment.ProcessId));
            var Activity = new MainActivity();
            if (Installer != null)
                Activity.PackageManager.SetInstallerPackageName(Activity.PackageName, Installer);
            Activity.Create();
            // Processing the window draws the first surface, so the outline read afterwards
            // reflects it.
            Activity.Application.Window.Process();
            return Activity.Application;
        }

        [Fact]
        public void ActivityInstallsAndShowsTheLaunchSurface()
        {
            // With no update address set, the launch makes no update check.
            Environment.SetEnvironmentVariable("PATHOS_UPDATE_ADDRESS", null);
            var Application = Start("com.android.vending");
            var Outline = Application.Window.ActiveSurface.Outline();
            Assert.Contains("PLAY", Outline);
            Assert.Contains("SETTINGS", Outline);
        }

        [Fact]
        public void SideloadedUpdateCheckReportsEachCase()
        {
            int Port;
            // Binding port 0 lets the system choose a free loopback port. The listener is stopped
            // again, so the first start finds nothing there and the HTTP server can claim the port
            // later.
            using (var Listener = new TcpListener(IPAddress.Loopback, 0))
            {
                Listener.Start();
                Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
                Listener.Stop();
            }
            Environment.SetEnvironmentVariable("PATHOS_UPDATE_ADDRESS", "http://127.0.0.1:" + Port + "/");

            // No server: the version file can't be read.
            Assert.Contains("update not found", Start(null).Window.ActiveSurface.Outline());

            using var Server = new HttpListener();
            Server.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            Server.Start();
            // A game made with null reports the running version, the first version the server
            // offers.
            var Version = new Game(null).Version;
            // The server loop answers any path ending in setup.ver with the current value of
            // Version, and every other request with an empty body. The lambda captures the
            // variable, so assigning Version below changes what later requests get.
            Task.Run(() =>
            {
                while (Server.IsListening)
                {
                    var Context = Server.GetContext();
                    var Body = System.Text.Encoding.UTF8.GetBytes(Context.Request.Url.AbsolutePath.EndsWith("setup.ver") ? Version : "");
                    Context.Response.OutputStream.Write(Body);
                    Context.Response.Close();
                }
            });

            // The server offers the running version.
            Assert.Contains("check for updates", Start(null).Window.ActiveSurface.Outline());

            // The server offers another version; a tap on the offer installs the package.
            Version = "99.0.0";
            var Application = Start(null);
            var Surface = Application.Window.ActiveSurface;
            Assert.Contains("update available", Surface.Outline());
            Assert.Contains("click to download", Surface.Outline());
            var Installed = new List<Uri>();
            Application.Web.InstallEvent += Installed.Add;
            Surface.FindButton("update available click to download").SingleTap();
            Application.Window.Process();
            // The package address is built on the same base address as the version file.
            Assert.Equal("http://127.0.0.1:" + Port + "/android/package.apk", Assert.Single(Installed).ToString());

            // The store's installs never check.
            Assert.DoesNotContain("update", Start("com.android.vending").Window.ActiveSurface.Outline());
            Server.Stop();
        }
    }
}
