using System;
using System.IO;
using System.Text.Json;

namespace Pathos
{
    /// <summary>
    /// The installed game: its version, the settings shared by every player of this install, and the
    /// data folder where settings, profile and saves are kept.
    /// </summary>
    internal sealed class Game
    {
        // Profile.JournalDelay sentinels, in the order SettingsQuery relies on: Never < Default < any delay in seconds <= Forever.
        public const float NeverJournalValue = -1F;
        public const float DefaultJournalValue = 0F;
        public const float ForeverJournalValue = 10F;
        public static readonly TimeSpan DefaultJournalDelay = TimeSpan.FromSeconds(3);

        /// <summary>
        /// A null folder means the user's data folder.
        /// </summary>
        public Game(string DataFolder)
        {
            this.DataFolder = DataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Pathos");
            this.Version = EngineVersion.Text;
            this.Settings = Load<Settings>("settings.json");
        }

        public string DataFolder { get; }
        public string Version { get; }
        public Settings Settings { get; }

        public Shell NewShell(Inv.Application Application)
        {
            return new Shell(this, Application);
        }

        internal T Load<T>(string Name) where T : new()
        {
            var FilePath = Path.Combine(DataFolder, Name);

            return File.Exists(FilePath) ? JsonSerializer.Deserialize<T>(File.ReadAllText(FilePath)) : new T();
        }
        internal void Save(string Name, object Value)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, Name), JsonSerializer.Serialize(Value, Value.GetType(), new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
