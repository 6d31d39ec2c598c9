/*
 * Sets up the Android activity by creating the game and its shell for the given application. When
 * the app was not installed through com.android.vending, it turns on donations and adds an update
 * check that compares the version from the sideload setup file with the running game's version.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Inv.Support;
using System;
using Android.OS;

namespace Pathos
{
    [Activity(MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public sealed class MainActivity : Inv.AndroidActivity
    {
        protected override void Install(Inv.Application Application)
        {
            // PermitAll lifts StrictMode thread checks, so disk and network work on the main
            // thread raises no policy violations.
            Android.OS.StrictMode.SetThreadPolicy(new Android.OS.StrictMode.ThreadPolicy.Builder().PermitAll().Build());
            var Game = new Game(null);
            var Shell = Game.NewShell(Application);
            var InstallerPackage = PackageManager.GetInstallerPackageName(PackageName);
            // A null or blank installer name counts as sideloaded, like any other installer; the
            // comparison ignores case.
            if (string.IsNullOrWhiteSpace(InstallerPackage) || !string.Equals(InstallerPackage, "com.android.vending", StringComparison.OrdinalIgnoreCase))
            {
                Shell.AcceptDonations = true;
                Shell.UpdateCheckEvent += (UpdateContext Context) =>
                {
                    var SetupUri = Context.GetAndroidSideloadSetupVerFileUri();
                    var SideloadApk = Context.GetAndroidSideloadPackageApkFileUri();
                    var Version = Context.GetVersion(new Uri(SetupUri));

                    // A null version means the setup file gave none, which is reported as no
                    // update found.
                    if (Version == null)
                        Context.WriteMessage(Inv.Colour.DarkRed, Inv.Colour.White, Literal.update_not_found + Environment.NewLine);
                    else if (Game.Version == Version)
                        Context.WriteMessage(Inv.Colour.DimGray, Inv.Colour.White, Literal.check_for_updates);
                    else if (Shell.UpdateAnyway)
                    {
                        Context.WriteMessage(Inv.Colour.DimGray, Inv.Colour.White, Literal.check_for_updates);
                        // The install is posted to the window instead of running inside the
                        // handler.
                        Shell.Window.Post(() => Shell.Web.Install(new Uri(SideloadApk)));
                    }
                    else
                        Context.WriteMessage(Inv.Colour.DarkGreen, Inv.Colour.White, Literal.update_available + Environment.NewLine + Literal.click_to_download);
                };
            }
        }
    }
}
