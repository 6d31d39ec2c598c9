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
            var Text = LoadText(Name);

            return Text != null ? JsonSerializer.Deserialize<T>(Text) : new T();
        }
        internal void Save(string Name, object Value)
        {
            SaveText(Name, JsonSerializer.Serialize(Value, Value.GetType(), JsonOptions));
        }
        /// <summary>
        /// The text of the file Name in the data folder; null when there is no such file.
        /// </summary>
        internal string LoadText(string Name)
        {
            var FilePath = Path.Combine(DataFolder, Name);

            return File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
        }
        /// <summary>
        /// Writes Text to the file Name in the data folder, creating the folder when it is missing.
        /// </summary>
        internal void SaveText(string Name, string Text)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, Name), Text);
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
    }
}
