using System;
using System.Net.Http;

namespace Pathos
{
    /// <summary>
    /// Handed to Shell.UpdateCheckEvent by the launch surface: where the sideload version file and
    /// package are published, a reader for the version file, and the launch surface's message line.
    /// The address comes from the PATHOS_UPDATE_ADDRESS environment variable (e.g. http://127.0.0.1:8765/).
    /// </summary>
    internal sealed class UpdateContext
    {
        internal const string AddressVariable = "PATHOS_UPDATE_ADDRESS";

        internal UpdateContext(LaunchSurface LaunchSurface, string Address)
        {
            this.LaunchSurface = LaunchSurface;
            this.Address = Address.EndsWith("/") ? Address : Address + "/";
        }

        public string GetAndroidSideloadSetupVerFileUri() => Address + "android/setup.ver";
        public string GetAndroidSideloadPackageApkFileUri() => Address + "android/package.apk";
        /// <summary>
        /// The trimmed text of the version file, or null when it cannot be read.
        /// </summary>
        public string GetVersion(Uri Uri)
        {
            try
            {
                using var Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var Text = Client.GetStringAsync(Uri).GetAwaiter().GetResult().Trim();

                return Text.Length == 0 ? null : Text;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void WriteMessage(Inv.Colour BackgroundColour, Inv.Colour TextColour, string Text)
        {
            LaunchSurface.WriteUpdateMessage(BackgroundColour, TextColour, Text);
        }

        private readonly LaunchSurface LaunchSurface;
        private readonly string Address;
    }
}
