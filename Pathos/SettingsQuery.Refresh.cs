/*
 * Fills the settings panel from three sources: the player's profile, the game's saved settings and
 * which surface is active. The controls are built lazily on the first Refresh, so Refresh can be
 * called at any time. SetCaption sets a button's text and visibility, SetCheck sets its text and
 * tick, and Percent turns a volume into display text.
 */
using System;
using System.Linq;

namespace Pathos
{
    internal sealed partial class SettingsQuery
    {
        /// <summary>
        /// Builds the controls on first use, then shows each one's caption and state from the profile,
        /// the game settings and the active surface.
        /// </summary>
        public void Refresh()
        {
            // A null Scroll means the controls have not been built yet, so Construct runs only
            // once.
            if (this.Scroll == null)
                this.Construct();

            var Profile = Shell.Profile;
            var Settings = Shell.Game.Settings;
            // Only one surface is active, so these flags decide visibility: save buttons on arena
            // or studio, quick load only in the arena.
            var IsArena = Shell.Window.IsActiveSurface(Shell.ArenaSurface);
            var IsStudio = Shell.Window.IsActiveSurface(Shell.StudioSurface);
            var IsLaunch = Shell.Window.IsActiveSurface(Shell.LaunchSurface);

            SetCaption(SaveQuitButton, "SAVE & QUIT", IsArena || IsStudio);
            SetCaption(QuickSaveButton, "QUICK SAVE", IsArena || IsStudio);
            SetCaption(QuickLoadButton, "QUICK LOAD", IsArena);
            SetCaption(MasterConsoleButton, Literal.MASTER_TAG + " CONSOLE", IsArena && Shell.IsMasterMode);
            SetCaption(HelpButton, Literal.HELP, true);
            SetCaption(AboutButton, "ABOUT", true);

            LanguageLabel.Text = "LANGUAGE";
            // Shows the name of the language that IsLanguageActive matches; if none matches, the
            // raw setting string is shown, such as "en-British".
            LanguageButton.Text = Language.All.List.FirstOrDefault(IsLanguageActive)?.Name ?? Settings.Language;
            foreach (var Entry in MeasurementButtonDictionary)
            {
                Entry.Value.Text = Entry.Key.ToString().ToUpper();
                // The profile's current measurement system is shown in DodgerBlue and every other
                // system in DimGray.
                Entry.Value.Colour = Profile.MeasurementSystem == Entry.Key ? Inv.Colour.DodgerBlue : Inv.Colour.DimGray;
            }

            SoundGraphic.Image = Theme.GetBlankImage(Profile.Muted ? "SoundOff" : "SoundOn");
            MusicVolumeResetButton.Text = "MUSIC " + Percent(Profile.MusicVolume);
            EffectsVolumeResetButton.Text = "EFFECTS " + Percent(Profile.EffectsVolume);
            SetCheck(DisableAmbientSoundsButton, "DISABLE AMBIENT SOUNDS", Profile.DisableAmbientSounds);
            SetCheck(DisableHapticFeedbackButton, "DISABLE HAPTIC FEEDBACK", Profile.DisableHapticFeedback);
            SetCheck(StartWithoutCompanionButton, "START WITHOUT COMPANION", Profile.StartWithoutCompanion);
            SetCheck(PreventRevenantLevelsButton, "PREVENT REVENANT LEVELS", Settings.PreventRevenantLevels);
            SetCheck(AbolitionOfFirearmsButton, "ABOLITION OF FIREARMS", Settings.AbolitionOfFirearms);
            // Ticked only when the launch surface holds seed text; a null seed leaves the caption
            // as "DUNGEON SEED ".
            SetCheck(DungeonSeedButton, "DUNGEON SEED " + Shell.LaunchSurface.SeedText, Shell.LaunchSurface.SeedText != null);
            DungeonSeedButton.Visibility.Set(IsLaunch);

            GraphicsLabel.Text = "GRAPHICS";
            // A null TileAtlas means the default, the first atlas in the shell's list.
            TilesetButton.Text = (Settings.TileAtlas ?? Shell.DefaultAtlasType().Name).ToUpper();
            SetCheck(AcceleratedAnimationsButton, "ACCELERATED ANIMATIONS", Settings.AcceleratedAnimations);
            SetCheck(AcceleratedRestingButton, "ACCELERATED RESTING", Settings.AcceleratedResting);
            SetCheck(DeceleratedRealtimeButton, "DECELERATED REALTIME", Settings.DeceleratedRealtime);
            SetCheck(PassiveButton, "PASSIVE", Profile.Passive);
            SetCheck(IndividualCraftingButton, "INDIVIDUAL CRAFTING", Profile.IndividualCrafting);
            SetCheck(FreePanningButton, "FREE PANNING", Profile.FreePanning);
            SetCheck(LockedScalingButton, "LOCKED SCALING", Profile.LockedScaling);
            // A zoom of 0 means automatic sizing; otherwise the square size is shown, such as
            // "ZOOM 32".
            ZoomResetButton.Text = Profile.Zoom == 0 ? "ZOOM AUTO" : "ZOOM " + Profile.Zoom;
            // Default and never are matched exactly before forever is tested with >=, so those two
            // always show their own word; any other delay shows seconds, e.g. 5 gives "MESSAGES
            // 5s".
            JournalResetButton.Text = "MESSAGES " + (Profile.JournalDelay == Game.DefaultJournalValue ? "DEFAULT" : Profile.JournalDelay == Game.NeverJournalValue ? "NEVER" : Profile.JournalDelay >= Game.ForeverJournalValue ? "FOREVER" : Profile.JournalDelay + "s");
            SetCheck(AutoSaveButton, "AUTOSAVE", Settings.AutoSave);

            SetCaption(DiagnosticsButton, "DIAGNOSTICS", IsLaunch);
            // Reads ON while master mode is in force, otherwise SUPPRESSED if the engine
            // suppresses it, otherwise OFF; the button is shown only in the arena.
            SetCaption(MasterModeButton, Literal.MASTER_MODE + (Shell.IsMasterMode ? " ON" : Shell.Engine.SuppressMasterMode ? " SUPPRESSED" : " OFF"), IsArena);
            MasterModeButton.Colour = Shell.IsMasterMode ? Inv.Colour.DarkRed : Inv.Colour.DimGray;
        }

        private static void SetCaption(CaptionButton Button, string Text, bool IsVisible)
        {
            Button.Text = Text;
            Button.Visibility.Set(IsVisible);
        }
        private static void SetCheck(CheckButton Button, string Text, bool IsChecked)
        {
            Button.Text = Text;
            Button.IsChecked = IsChecked;
        }
        /// <summary>
        /// The volume is scaled to a whole percent, so 0.75 gives "75%"; Math.Round rounds halves
        /// to even, so 0.125 gives "12%".
        /// </summary>
        private static string Percent(float Volume) => (int)Math.Round(Volume * 100) + "%";
    }
}
