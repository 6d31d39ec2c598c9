/*
 * Drives the settings screen of a freshly launched shell by tapping captions found in its outline,
 * then reads the profile and game settings each tap changed. A value's caption sits between its
 * step buttons, so the Tap helper can reach the step before or after it by an offset into the
 * surface's targets. Each test works in a new temporary folder. Where a value must outlive a
 * restart, the test launches a second shell on the same folder, and that shell can only show the
 * value by reading it back.
 */
using Xunit;

namespace Pathos.Tests
{
    [Collection("Shell")]
    public class SettingsTests
    {
        /// <summary>
        /// A GUID makes the folder new on every call, so no test starts from a profile another test
        /// saved.
        /// </summary>
        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());
        private static Inv.Surface Surface(Shell Shell) => Shell.Window.ActiveSurface;
        // Taps the button with that caption, or the one Offset places after it in the outline.
        private static void Tap(Shell Shell, string Caption, int Offset = 0)
        {
            var Button = Surface(Shell).FindButton(Caption);
            Assert.NotNull(Button);
            var Targets = Surface(Shell).Targets.ToList();
            ((Inv.Button)Targets[Targets.IndexOf(Button) + Offset]).SingleTap();
            // Processing the window applies the tap and redraws, so the next caption lookup sees
            // the updated text.
            Shell.Window.Process();
        }
        private static Shell OpenSettings(string Folder)
        {
            var Shell = TestHost.Launch(Folder);
            Tap(Shell, "SETTINGS");
            return Shell;
        }

        [Fact]
        public void TogglesChangeTheirValueAndSurviveARestart()
        {
            // The folder is kept because the second launch below must find what this one saved.
            var Folder = NewFolder();
            var Shell = OpenSettings(Folder);
            // The bracket shows the current state: PASSIVE starts unchecked and AUTOSAVE checked,
            // so each tap flips one of them.
            Tap(Shell, "[ ] PASSIVE");
            Tap(Shell, "[X] AUTOSAVE");
            Assert.True(Shell.Profile.Passive);
            Assert.False(Shell.Game.Settings.AutoSave);
            Assert.Contains("[X] PASSIVE", Surface(Shell).Outline());

            Shell = OpenSettings(Folder);
            Assert.True(Shell.Profile.Passive);
            Assert.False(Shell.Game.Settings.AutoSave);
            Assert.Contains("[ ] AUTOSAVE", Surface(Shell).Outline());
        }

        [Fact]
        public void ZoomStepsByEightWithinItsBoundsAndResetsToAutomatic()
        {
            var Shell = OpenSettings(NewFolder());
            // The automatic zoom comes from the smaller side of the window. While Zoom is 0 the
            // caption reads AUTO, and one decrement lands 8 below that automatic value.
            var Auto = Shell.DefaultZoom(Math.Min(Shell.Window.Width, Shell.Window.Height));
            Tap(Shell, "ZOOM AUTO", -1);
            Assert.Equal(Auto - 8, Shell.Profile.Zoom);

            // Setting Zoom directly does not redraw, so the caption still reads the old value. The
            // tap then steps from 20: 20 - 8 = 12 clamps to the lower bound 16.
            Shell.Profile.Zoom = 20;
            Tap(Shell, "ZOOM " + (Auto - 8), -1);
            Assert.Equal(16, Shell.Profile.Zoom);
            // From 252 one increment gives 260, which clamps to 256; a further increment at 256
            // leaves it there.
            Shell.Profile.Zoom = 252;
            Tap(Shell, "ZOOM 16", +1);
            Assert.Equal(256, Shell.Profile.Zoom);
            Tap(Shell, "ZOOM 256", +1);
            Assert.Equal(256, Shell.Profile.Zoom);

            // A tap on the caption itself resets the zoom to 0, which shows as AUTO.
            Tap(Shell, "ZOOM 256");
            Assert.Equal(0, Shell.Profile.Zoom);
            Assert.Contains("ZOOM AUTO", Surface(Shell).Outline());
        }

        [Fact]
        public void JournalDelayStepsBetweenNeverAndForeverAndResets()
        {
            var Shell = OpenSettings(NewFolder());
            // The first decrement from the default delay gives its whole seconds less one, shown
            // as "2s". The next decrement goes down to 0.5, and the one after that to NEVER.
            Tap(Shell, "MESSAGES DEFAULT", -1);
            Assert.Equal(Game.DefaultJournalDelay.Seconds - 1, Shell.Profile.JournalDelay);
            Tap(Shell, "MESSAGES 2s", -1);
            Assert.Equal(0.5F, Shell.Profile.JournalDelay);
            Tap(Shell, "MESSAGES 0.5s", -1);
            Assert.Equal(Game.NeverJournalValue, Shell.Profile.JournalDelay);

            // Stepping up from NEVER returns to 0.5, and the next step adds 1 to reach 1.5;
            // stepping down from 1.5 gives 0.5 again.
            Tap(Shell, "MESSAGES NEVER", +1);
            Assert.Equal(0.5F, Shell.Profile.JournalDelay);
            Tap(Shell, "MESSAGES 0.5s", +1);
            Assert.Equal(1.5F, Shell.Profile.JournalDelay);
            Tap(Shell, "MESSAGES 1.5s", -1);
            Assert.Equal(0.5F, Shell.Profile.JournalDelay);
            // With 9.5 set directly the caption still reads 0.5s, and the increment from 9.5 goes
            // to FOREVER.
            Shell.Profile.JournalDelay = 9.5F;
            Tap(Shell, "MESSAGES 0.5s", +1);
            Assert.Equal(Game.ForeverJournalValue, Shell.Profile.JournalDelay);

            // A tap on the FOREVER caption resets the delay to the default value, and one
            // increment from there reaches 1.
            Tap(Shell, "MESSAGES FOREVER");
            Assert.Equal(Game.DefaultJournalValue, Shell.Profile.JournalDelay);
            Tap(Shell, "MESSAGES DEFAULT", +1);
            Assert.Equal(1F, Shell.Profile.JournalDelay);
        }

        [Fact]
        public void VolumeStepsClampAndTheCaptionTogglesMute()
        {
            var Shell = OpenSettings(NewFolder());
            // Music starts at 100%, so the increment leaves it at 1. The ten decrements then go
            // down by 10% each, and each tap names the caption the previous step left.
            Tap(Shell, "MUSIC 100%", +1);
            Assert.Equal(1F, Shell.Profile.MusicVolume);
            for (var Step = 0; Step < 10; Step++)
                Tap(Shell, "MUSIC " + (100 - Step * 10) + "%", -1);
            Assert.Equal(0F, Shell.Profile.MusicVolume);

            // A tap on a volume caption toggles mute. At 0% it restores full volume.
            Tap(Shell, "MUSIC 0%");
            Assert.Equal(1F, Shell.Profile.MusicVolume);
            Shell.Profile.MusicVolume = 0.5F;
            // At a non-zero level the tap mutes: effects at 100% and music set directly to 0.5
            // both drop to 0.
            Tap(Shell, "EFFECTS 100%");
            Tap(Shell, "MUSIC 50%");
            Assert.Equal(0F, Shell.Profile.EffectsVolume);
            Assert.Equal(0F, Shell.Profile.MusicVolume);
        }

        [Fact]
        public void LanguageMovesToTheNextAndIsReadBackAtStart()
        {
            var Folder = NewFolder();
            var Shell = OpenSettings(Folder);
            // The language caption moves to the next language. It is saved as a code in the game
            // settings and applied to the shared translation map.
            Tap(Shell, "English (British)");
            Assert.Equal("en-American", Shell.Game.Settings.Language);
            Assert.Same(Language.All.AmericanEnglish, Translation.Map.Language);

            // The shared map is put back to British before the restart, so only a language read
            // from the saved settings can make it American again.
            Translation.Map.Language = Language.All.BritishEnglish;
            Shell = OpenSettings(Folder);
            Assert.Same(Language.All.AmericanEnglish, Translation.Map.Language);
            Assert.Contains("English (American)", Surface(Shell).Outline());
            // The map is shared by every test, so it is restored to British, the language the
            // screen showed at start.
            Translation.Map.Language = Language.All.BritishEnglish;
        }

        [Fact]
        public void TilesetQueryKeepsTheChosenTile()
        {
            var Folder = NewFolder();
            var Shell = OpenSettings(Folder);
            // DEFAULT opens the tileset query. The first tap on a tile leaves the setting
            // unchanged, and only the second tap on the same tile stores it.
            Tap(Shell, "DEFAULT");
            Tap(Shell, "CLASSIC atlas Classic");
            Assert.Null(Shell.Game.Settings.TileAtlas);
            Tap(Shell, "CLASSIC atlas Classic");
            Assert.Equal("Classic", Shell.Game.Settings.TileAtlas);

            Shell = OpenSettings(Folder);
            Assert.Equal("Classic", Shell.Game.Settings.TileAtlas);
            // After the restart, picking the Default tile once and closing the query stores it.
            Tap(Shell, "CLASSIC");
            Tap(Shell, "DEFAULT atlas Default");
            Tap(Shell, "CLOSE");
            Assert.Equal("Default", Shell.Game.Settings.TileAtlas);
        }

        [Fact]
        public void ClosingTheTilesetInPlayKeepsTheTileChosenAtLaunch()
        {
            var Shell = OpenSettings(NewFolder());
            Tap(Shell, "DEFAULT");
            Tap(Shell, "CLASSIC atlas Classic");
            Tap(Shell, "CLASSIC atlas Classic");

            // The tile is chosen before the adventure; closing the tileset query in play without a
            // pick leaves that choice in place.
            Shell.NewAdventure(Shell.GetGenerations().First(), "tileset");
            Tap(Shell, "CLOSE");
            TestHost.Keys(Shell, Inv.Key.Escape);
            Tap(Shell, "CLASSIC");
            Tap(Shell, "CLOSE");
            Assert.Equal("Classic", Shell.Game.Settings.TileAtlas);
        }

        [Fact]
        public void MasterModeAsksBeforeItIsEnabledAndThenToggles()
        {
            var Shell = TestHost.Launch(NewFolder());
            Shell.NewAdventure(Shell.GetGenerations().First(), "settings");
            Shell.Window.Process();
            TestHost.Keys(Shell, Inv.Key.Escape);
            // The first tap asks to confirm instead of enabling master mode.
            Tap(Shell, "MASTER MODE OFF");
            Assert.Contains("Enable master mode", Surface(Shell).Outline());
            Assert.False(Shell.IsMasterMode);

            // Help opens and closes over the prompt, and the prompt's own MASTER MODE button then
            // enables the mode.
            Tap(Shell, "HELP");
            Tap(Shell, "CLOSE");
            Tap(Shell, "MASTER MODE");
            Assert.True(Shell.IsMasterMode);

            TestHost.Keys(Shell, Inv.Key.Escape);
            // Turning the mode off shows it as SUPPRESSED, and a tap on that caption enables it
            // again with no prompt.
            Tap(Shell, "MASTER MODE ON");
            Assert.False(Shell.IsMasterMode);
            TestHost.Keys(Shell, Inv.Key.Escape);
            Tap(Shell, "MASTER MODE SUPPRESSED");
            Assert.True(Shell.IsMasterMode);
        }
    }
}
