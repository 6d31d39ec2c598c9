// Stands in for Android's Activity, its [Activity] attribute, Context and PackageManager; the host calls Create where Android would start the activity.
namespace Android.Content
{
    public class Context
    {
        // The name of the assembly that holds the activity stands in for the manifest's package name.
        public string PackageName => GetType().Assembly.GetName().Name.ToLowerInvariant();
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public sealed class PackageManager
    {
        // Null (no installer) until the host says which store installed the package.
        public string GetInstallerPackageName(string PackageName) => InstallerDictionary.GetValueOrDefault(PackageName);
        public void SetInstallerPackageName(string PackageName, string InstallerPackageName) => InstallerDictionary[PackageName] = InstallerPackageName;

        private readonly Dictionary<string, string> InstallerDictionary = new Dictionary<string, string>();
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Content.Context
    {
        public void Create() => OnCreate();

        protected virtual void OnCreate()
        {
        }
    }
}
