/*
 * A settings overlay that fades in over the active surface, with a dimming shade behind a
 * scrolling column of commands and options, and fades out when it is dismissed. Show and Hide set
 * IsActive at once and start one of two opacity animations, each first stopping the other. The
 * fade-in refreshes the controls, shows the shade and slides the scroll column into the frame. The
 * fade-out slides the column out and clears the shade once it finishes. Construct builds the
 * column: command buttons hide the overlay and hand off to whichever shell surface is active,
 * while option controls change a value in Shell.Profile or Shell.Game.Settings, save it and call
 * Refresh, and some of them also call Apply.
 */
using System;
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
  internal sealed partial class SettingsQuery : Inv.Panel<Inv.Overlay>
  {
    /// <summary>
    /// Builds the overlay layers and wires the two fade animations. The scroll column is built
    /// separately by Construct, and the fade-in transition reads this.Scroll, which only Construct
    /// assigns.
    /// </summary>
    public SettingsQuery(Shell Shell, Inv.Surface Surface)
    {
      this.Shell = Shell;
      this.Surface = Surface;

      // The shade is added to Base before the frame, so the frame and its column sit over the
      // shade.
      this.Base = Surface.NewOverlay();

      this.Shade = new ShadeButton(Surface);
      this.Base.AddPanel(this.Shade);
      // The shade starts collapsed so it takes no taps while the overlay is hidden. The fade-in
      // makes it visible, and the end of the fade-out collapses it again.
      this.Shade.Visibility.Collapse();
      // A tap or context tap on the shade, outside the column, dismisses the overlay through the
      // same Hide path as the buttons.
      this.Shade.SingleTapEvent += () =>
      {
        this.Hide();
      };
      this.Shade.ContextTapEvent += () =>
      {
        this.Hide();
      };

      this.Frame = Surface.NewFrame();
      this.Base.AddPanel(this.Frame);

      this.FadeInAnimation = Surface.NewAnimation();
      // The whole Base, shade and frame together, fades over the window's default transition
      // duration. The fade-out below uses the same duration.
      this.FadeInAnimation.AddTarget(this.Base).FadeOpacityIn(Surface.Window.DefaultTransitionDuration);
      // Refresh runs when the fade-in begins, before the shade is shown and the column slides in.
      // This way the controls already hold current values when they appear.
      this.FadeInAnimation.CommenceEvent += () =>
      {
        this.Refresh();

        this.Shade.Visibility.Show();
        this.Base.Background.Colour = Theme.ShadeBrush;
        // CarouselPrevious brings the scroll column into the frame. The fade-out passes null with
        // CarouselNext, which empties the frame in the other direction.
        this.Frame.Transition(this.Scroll).CarouselPrevious();
      };
      this.FadeOutAnimation = Surface.NewAnimation();
      this.FadeOutAnimation.AddTarget(this.Base).FadeOpacityOut(Surface.Window.DefaultTransitionDuration);
      this.FadeOutAnimation.CommenceEvent += () =>
      {
        this.Frame.Transition((Inv.Panel)null).CarouselNext();
      };
      // The dim background and the shade are removed only when the fade-out completes, so they
      // stay in place while the opacity falls.
      this.FadeOutAnimation.CompleteEvent += () =>
      {
        this.Base.Background.Colour = null;
        this.Shade.Visibility.Collapse();
      };
    }

    /// <summary>
    /// Changes as soon as Show or Hide starts its animation, not when the animation ends. Toggle
    /// therefore follows the requested state even while a fade is still running.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Stopping the fade-out first lets Show interrupt a Hide in progress. Because that Hide has
    /// already cleared IsActive, the fade-in then starts. A call made while the overlay is already
    /// active or fading in changes nothing.
    /// </summary>
    public void Show()
    {
      this.FadeOutAnimation.Stop();

      if (!this.IsActive && !this.FadeInAnimation.IsActive)
      {
        this.IsActive = true;
        this.FadeInAnimation.Start();
      }
    }
    /// <summary>
    /// Mirrors Show. A running fade-in is stopped, and the fade-out starts only if the overlay is
    /// marked active and is not already fading out.
    /// </summary>
    public void Hide()
    {
      this.FadeInAnimation.Stop();

      if (this.IsActive && !this.FadeOutAnimation.IsActive)
      {
        this.IsActive = false;
        this.FadeOutAnimation.Start();
      }
    }
    public void Toggle()
    {
      if (this.IsActive)
        this.Hide();
      else
        this.Show();
    }

    /// <summary>
    /// Fills the scroll column: command buttons go in the dock header and option controls in its
    /// footer. Every command handler calls Hide before acting. Every option handler writes its
    /// value, saves the store that owns it (SaveProfile(true) for Profile, SaveSettings for
    /// Game.Settings) and then calls Refresh.
    /// </summary>
    private void Construct()
    {
      this.Scroll = this.Surface.NewVerticalScroll();
      this.Scroll.Alignment.StretchLeft();
      this.Scroll.Background.Colour = Theme.SettingsShade;

      var ScrollDock = this.Surface.NewVerticalDock();
      this.Scroll.Content = ScrollDock;
      ScrollDock.Padding.Set(20);

      this.SaveQuitButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddHeader(this.SaveQuitButton);
      this.SaveQuitButton.Colour = Inv.Colour.DarkRed;
      this.SaveQuitButton.IsFocusable = true;
      // Checks which surface is active to pick the target: the arena or the studio gets
      // AskQuit(false). On any other surface the tap only closes the overlay.
      this.SaveQuitButton.SingleTapEvent += () =>
      {
        this.Hide();
        if (this.Shell.Window.IsActiveSurface(this.Shell.ArenaSurface))
          this.Shell.ArenaSurface.AskQuit(false);
        else if (this.Shell.Window.IsActiveSurface(this.Shell.StudioSurface))
          this.Shell.StudioSurface.AskQuit(false);
      };

      this.QuickSaveButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddHeader(this.QuickSaveButton);
      this.QuickSaveButton.Colour = Inv.Colour.ForestGreen;
      this.QuickSaveButton.IsFocusable = true;
      // The arena uses QuickSave and the studio uses Save(false). Other surfaces get no save.
      this.QuickSaveButton.SingleTapEvent += () =>
      {
        this.Hide();
        if (this.Shell.Window.IsActiveSurface(this.Shell.ArenaSurface))
          this.Shell.ArenaSurface.QuickSave();
        else if (this.Shell.Window.IsActiveSurface(this.Shell.StudioSurface))
          this.Shell.StudioSurface.Save(false);
      };

      this.QuickLoadButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddHeader(this.QuickLoadButton);
      this.QuickLoadButton.Colour = Inv.Colour.DarkSlateBlue;
      this.QuickLoadButton.IsFocusable = true;
      // Only the arena surface has a quick load. On every other surface this tap just hides the
      // overlay.
      this.QuickLoadButton.SingleTapEvent += () =>
      {
        this.Hide();
        if (this.Shell.Window.IsActiveSurface(this.Shell.ArenaSurface))
          this.Shell.ArenaSurface.QuickLoad();
      };

      this.MasterConsoleButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddHeader(this.MasterConsoleButton);
      this.MasterConsoleButton.IsFocusable = true;
      // Unlike the other commands, this one checks no active surface and always calls the arena
      // surface.
      this.MasterConsoleButton.SingleTapEvent += () =>
      {
        this.Hide();
        this.Shell.ArenaSurface.ActionConsole();
      };

      this.HelpButton = new CaptionButton(this.Shell, this.Surface);
      ScrollDock.AddHeader(this.HelpButton);
      this.HelpButton.Colour = Theme.HelpBrush;
      this.HelpButton.IsFocusable = true;
      this.HelpButton.SingleTapEvent += () =>
      {
        this.Hide();
        Shell.ShowHelp();
      };

      this.AboutButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddHeader(this.AboutButton);
      this.AboutButton.Colour = Theme.AboutBrush;
      this.AboutButton.IsFocusable = true;
      this.AboutButton.SingleTapEvent += () =>
      {
        this.Hide();
        this.Shell.About();
      };

      this.LanguageLabel = Surface.NewLabel();
      ScrollDock.AddFooter(this.LanguageLabel);
      this.LanguageLabel.Alignment.Center();
      this.LanguageLabel.Font.Custom(20).In(Inv.Colour.White);

      this.LanguageButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddFooter(this.LanguageButton);
      this.LanguageButton.IsFocusable = true;
      // Language changes go to whichever of the arena, launch or studio surfaces is active, tested
      // in that order.
      this.LanguageButton.SingleTapEvent += () =>
      {
        this.Hide();
        if (this.Shell.Window.IsActiveSurface(this.Shell.ArenaSurface))
          this.Shell.ArenaSurface.ChangeLanguage();
        else if (this.Shell.Window.IsActiveSurface(this.Shell.LaunchSurface))
          this.Shell.LaunchSurface.ChangeLanguage();
        else if (this.Shell.Window.IsActiveSurface(this.Shell.StudioSurface))
          this.Shell.StudioSurface.ChangeLanguage();
      };

      var MeasurementDock = this.Surface.NewHorizontalDock();
      ScrollDock.AddFooter(MeasurementDock);

      this.MeasurementButtonDictionary = new Dictionary<MeasurementSystem, CaptionButton>();
      // Creates one button for each MeasurementSystem value. Each loop iteration captures its own
      // MeasurementSystem variable, so every handler assigns its own system rather than the last
      // one in the loop.
      foreach (var MeasurementSystem in EnumHelper.GetEnumerable<MeasurementSystem>())
      {
        var MeasurementButton = new CaptionButton(Shell, Surface);
        MeasurementDock.AddClient(MeasurementButton);
        MeasurementButton.IsFocusable = true;
        MeasurementButton.SingleTapEvent += () =>
        {
          // A measurement change is saved, refreshed and then passed to Apply, so the active
          // surface is rearranged as well.
          this.Shell.Profile.MeasurementSystem = MeasurementSystem;
          this.Shell.SaveProfile(true);
          this.Refresh();
          this.Apply();
        };

        // The buttons are kept by measurement system so other members can reach the button for a
        // given value.
        this.MeasurementButtonDictionary.Add(MeasurementSystem, MeasurementButton);
      }

      this.SoundButton = Surface.NewFlatButton();
      ScrollDock.AddFooter(this.SoundButton);
      this.SoundButton.Alignment.Center();
      this.SoundButton.Margin.Set(0, 10, 0, 10);
      this.SoundButton.IsFocusable = true;
      this.SoundGraphic = Surface.NewGraphic();
      this.SoundButton.Content = this.SoundGraphic;
      // The mute button toggles Profile.Muted and saves it. Its graphic is set elsewhere, through
      // Refresh.
      this.SoundButton.SingleTapEvent += () =>
      {
        Shell.Profile.Muted = !Shell.Profile.Muted;
        Shell.SaveProfile(true);
        Refresh();
      };

      // Music volume row: the down button in the header, the reset button as the client between
      // them, and the up button in the footer.
      this.MusicVolumeDock = Surface.NewHorizontalDock();
      ScrollDock.AddFooter(this.MusicVolumeDock);

      this.MusicVolumeResetButton = new CaptionButton(Shell, Surface);
      this.MusicVolumeDock.AddClient(this.MusicVolumeResetButton);
      this.MusicVolumeResetButton.IsFocusable = true;

      this.MusicVolumeDownButton = new CustomButton(Shell, Surface);
      this.MusicVolumeDock.AddHeader(this.MusicVolumeDownButton);
      this.MusicVolumeDownButton.Margin.Set(0, 0, 1, 0);
      this.MusicVolumeDownButton.Padding.Set(4);
      this.MusicVolumeDownButton.Background.In(Inv.Colour.DimGray);
      this.MusicVolumeDownButton.IsFocusable = true;
      this.MusicVolumeDownButton.SingleTapEvent += () =>
      {
        // Volume moves in steps of 0.1 and is clamped at ZeroVolume. For example, a volume 0.05
        // above ZeroVolume would go 0.05 below it, so it is set back to exactly ZeroVolume.
        // Nothing is saved once it has reached the floor.
        if (Shell.Profile.MusicVolume > Shell.Audio.ZeroVolume)
        {
          Shell.Profile.MusicVolume -= 0.1f;
          if (Shell.Profile.MusicVolume < Shell.Audio.ZeroVolume)
            Shell.Profile.MusicVolume = Shell.Audio.ZeroVolume;

          Shell.SaveProfile(true);
          Refresh();
        }
      };
      this.MusicVolumeDownGraphic = Surface.NewGraphic();
      this.MusicVolumeDownButton.Content = this.MusicVolumeDownGraphic;
      this.MusicVolumeDownGraphic.Image = Resources.Images.ZoomOut;
      this.MusicVolumeResetButton.SingleTapEvent += () =>
      {
        // The reset acts as a switch. A volume exactly at ZeroVolume jumps to FullVolume, and any
        // other value, partial ones included, drops to ZeroVolume. The down button clamps to
        // exactly ZeroVolume, so this equality holds after stepping all the way down.
        if (Shell.Profile.MusicVolume == Shell.Audio.ZeroVolume)
          Shell.Profile.MusicVolume = this.Shell.Audio.FullVolume;
        else
          Shell.Profile.MusicVolume = this.Shell.Audio.ZeroVolume;

        Shell.SaveProfile(true);
        Refresh();
      };

      this.MusicVolumeUpButton = new CustomButton(Shell, Surface);
      this.MusicVolumeDock.AddFooter(this.MusicVolumeUpButton);
      this.MusicVolumeUpButton.Margin.Set(1, 0, 0, 0);
      this.MusicVolumeUpButton.Padding.Set(4);
      this.MusicVolumeUpButton.Background.In(Inv.Colour.DimGray);
      this.MusicVolumeUpButton.IsFocusable = true;
      this.MusicVolumeUpGraphic = Surface.NewGraphic();
      this.MusicVolumeUpButton.Content = this.MusicVolumeUpGraphic;
      this.MusicVolumeUpGraphic.Image = Resources.Images.ZoomIn;
      this.MusicVolumeUpButton.SingleTapEvent += () =>
      {
        // Mirrors the down button: it adds 0.1, clamps to exactly FullVolume, and does nothing
        // once the volume is already full.
        if (Shell.Profile.MusicVolume < Shell.Audio.FullVolume)
        {
          Shell.Profile.MusicVolume += 0.1f;
          if (Shell.Profile.MusicVolume > Shell.Audio.FullVolume)
            Shell.Profile.MusicVolume = Shell.Audio.FullVolume;

          Shell.SaveProfile(true);
          Refresh();
        }
      };

      // The effects volume row repeats the music row's layout and rules, using
      // Profile.EffectsVolume.
      this.EffectsVolumeDock = Surface.NewHorizontalDock();
      ScrollDock.AddFooter(this.EffectsVolumeDock);

      this.EffectsVolumeResetButton = new CaptionButton(Shell, Surface);
      this.EffectsVolumeDock.AddClient(this.EffectsVolumeResetButton);
      this.EffectsVolumeResetButton.IsFocusable = true;

      this.EffectsVolumeDownButton = new CustomButton(Shell, Surface);
      this.EffectsVolumeDock.AddHeader(this.EffectsVolumeDownButton);
      this.EffectsVolumeDownButton.Margin.Set(0, 0, 1, 0);
      this.EffectsVolumeDownButton.Padding.Set(4);
      this.EffectsVolumeDownButton.Background.In(Inv.Colour.DimGray);
      this.EffectsVolumeDownButton.IsFocusable = true;
      this.EffectsVolumeDownButton.SingleTapEvent += () =>
      {
        // Same 0.1 step and ZeroVolume clamp as the music down button.
        if (Shell.Profile.EffectsVolume > Shell.Audio.ZeroVolume)
        {
          Shell.Profile.EffectsVolume -= 0.1f;
          if (Shell.Profile.EffectsVolume < Shell.Audio.ZeroVolume)
            Shell.Profile.EffectsVolume = Shell.Audio.ZeroVolume;

          Shell.SaveProfile(true);
          Refresh();
        }
      };
      this.EffectsVolumeDownGraphic = Surface.NewGraphic();
      this.EffectsVolumeDownButton.Content = this.EffectsVolumeDownGraphic;
      this.EffectsVolumeDownGraphic.Image = Resources.Images.ZoomOut;
      this.EffectsVolumeResetButton.SingleTapEvent += () =>
      {
        // Same switch between ZeroVolume and FullVolume as the music reset.
        if (Shell.Profile.EffectsVolume == Shell.Audio.ZeroVolume)
          Shell.Profile.EffectsVolume = this.Shell.Audio.FullVolume;
        else
          Shell.Profile.EffectsVolume = this.Shell.Audio.ZeroVolume;

        Shell.SaveProfile(true);
        Refresh();
      };

      this.EffectsVolumeUpButton = new CustomButton(Shell, Surface);
      this.EffectsVolumeDock.AddFooter(this.EffectsVolumeUpButton);
      this.EffectsVolumeUpButton.Margin.Set(1, 0, 0, 0);
      this.EffectsVolumeUpButton.Padding.Set(4);
      this.EffectsVolumeUpButton.Background.Colour = Inv.Colour.DimGray;
      this.EffectsVolumeUpButton.IsFocusable = true;
      this.EffectsVolumeUpGraphic = Surface.NewGraphic();
      this.EffectsVolumeUpButton.Content = this.EffectsVolumeUpGraphic;
      this.EffectsVolumeUpGraphic.Image = Resources.Images.ZoomIn;
      this.EffectsVolumeUpButton.SingleTapEvent += () =>
      {
        // Same 0.1 step and FullVolume clamp as the music up button.
        if (Shell.Profile.EffectsVolume < Shell.Audio.FullVolume)
        {
          Shell.Profile.EffectsVolume += 0.1f;
          if (Shell.Profile.EffectsVolume > Shell.Audio.FullVolume)
            Shell.Profile.EffectsVolume = Shell.Audio.FullVolume;

          Shell.SaveProfile(true);
          Refresh();
        }
      };

      // The ambient sound, haptic and companion flags live in Profile, so they are saved with
      // SaveProfile(true).
      this.DisableAmbientSoundsButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.DisableAmbientSoundsButton);
      DisableAmbientSoundsButton.SingleTapEvent += () =>
      {
        Shell.Profile.DisableAmbientSounds = !Shell.Profile.DisableAmbientSounds;
        Shell.SaveProfile(true);
        Refresh();
      };

      this.DisableHapticFeedbackButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.DisableHapticFeedbackButton);
      DisableHapticFeedbackButton.SingleTapEvent += () =>
      {
        Shell.Profile.DisableHapticFeedback = !Shell.Profile.DisableHapticFeedback;
        Shell.SaveProfile(true);
        Refresh();
      };

      this.StartWithoutCompanionButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.StartWithoutCompanionButton);
      StartWithoutCompanionButton.SingleTapEvent += () =>
      {
        Shell.Profile.StartWithoutCompanion = !Shell.Profile.StartWithoutCompanion;
        Shell.SaveProfile(true);
        Refresh();
      };

      // These two flags live in Game.Settings, so they are saved with SaveSettings instead of the
      // profile.
      this.PreventRevenantLevelsButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.PreventRevenantLevelsButton);
      PreventRevenantLevelsButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.PreventRevenantLevels = !Shell.Game.Settings.PreventRevenantLevels;
        Shell.SaveSettings();
        Refresh();
      };

      this.AbolitionOfFirearmsButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.AbolitionOfFirearmsButton);
      AbolitionOfFirearmsButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.AbolitionOfFirearms = !Shell.Game.Settings.AbolitionOfFirearms;
        Shell.SaveSettings();
        Refresh();
      };

      this.DungeonSeedButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.DungeonSeedButton);
      // Although it is a CheckButton, this tap does not toggle a flag. It hides the overlay and
      // opens the seed change on the launch surface.
      this.DungeonSeedButton.SingleTapEvent += () =>
      {
        this.Hide();
        this.Shell.LaunchSurface.ChangeSeed();
      };

      this.GraphicsLabel = Surface.NewLabel();
      ScrollDock.AddFooter(this.GraphicsLabel);
      this.GraphicsLabel.Alignment.Center();
      this.GraphicsLabel.Font.Custom(20).In(Inv.Colour.White);

      this.TilesetButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddFooter(this.TilesetButton);
      this.TilesetButton.IsFocusable = true;
      // Tileset changes go to whichever of the arena, launch or studio surfaces is active, in the
      // same order as the language button.
      this.TilesetButton.SingleTapEvent += () =>
      {
        this.Hide();
        if (this.Shell.Window.IsActiveSurface(this.Shell.ArenaSurface))
          this.Shell.ArenaSurface.ChangeTileset();
        else if (this.Shell.Window.IsActiveSurface(this.Shell.LaunchSurface))
          this.Shell.LaunchSurface.ChangeTileset();
        else if (this.Shell.Window.IsActiveSurface(this.Shell.StudioSurface))
          this.Shell.StudioSurface.ChangeTileset();
      };

      // The animation, resting and realtime flags belong to Game.Settings and are saved with
      // SaveSettings.
      this.AcceleratedAnimationsButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.AcceleratedAnimationsButton);
      this.AcceleratedAnimationsButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.AcceleratedAnimations = !Shell.Game.Settings.AcceleratedAnimations;
        Shell.SaveSettings();
        Refresh();
      };

      this.AcceleratedRestingButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.AcceleratedRestingButton);
      this.AcceleratedRestingButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.AcceleratedResting = !Shell.Game.Settings.AcceleratedResting;
        Shell.SaveSettings();
        Refresh();
      };

      this.DeceleratedRealtimeButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.DeceleratedRealtimeButton);
      this.DeceleratedRealtimeButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.DeceleratedRealtime = !Shell.Game.Settings.DeceleratedRealtime;
        Shell.SaveSettings();
        Refresh();
      };

      // The passive, crafting, panning and scaling flags belong to Profile and are saved with
      // SaveProfile(true).
      this.PassiveButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.PassiveButton);
      this.PassiveButton.SingleTapEvent += () =>
      {
        Shell.Profile.Passive = !Shell.Profile.Passive;
        Shell.SaveProfile(true);
        Refresh();
      };

      this.IndividualCraftingButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.IndividualCraftingButton);
      this.IndividualCraftingButton.SingleTapEvent += () =>
      {
        Shell.Profile.IndividualCrafting = !Shell.Profile.IndividualCrafting;
        Shell.SaveProfile(true);
        Refresh();
      };

      this.FreePanningButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.FreePanningButton);
      this.FreePanningButton.SingleTapEvent += () =>
      {
        Shell.Profile.FreePanning = !Shell.Profile.FreePanning;
        Shell.SaveProfile(true);
        Refresh();
      };

      this.LockedScalingButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.LockedScalingButton);
      this.LockedScalingButton.SingleTapEvent += () =>
      {
        Shell.Profile.LockedScaling = !Shell.Profile.LockedScaling;
        Shell.SaveProfile(true);
        Refresh();
      };

      // Zoom row: the out button, the reset button in the middle and the in button.
      this.ZoomDock = Surface.NewHorizontalDock();
      ScrollDock.AddFooter(this.ZoomDock);

      this.ZoomOutButton = new CustomButton(Shell, Surface);
      this.ZoomDock.AddHeader(this.ZoomOutButton);
      this.ZoomOutButton.Alignment.Center();
      this.ZoomOutButton.Background.In(Inv.Colour.DimGray);
      this.ZoomOutButton.IsFocusable = true;
      this.ZoomOutButton.SingleTapEvent += () =>
      {
        // A Zoom of 0 is treated as the default. The first step turns it into DefaultZoom of the
        // smaller window side, then moves by 8, with a floor of 16. For example, if DefaultZoom
        // gave 40, zooming out would give 32, and a zoom of 20 would become 12 and then be clamped
        // to 16.
        if (Shell.Profile.Zoom == 0)
          Shell.Profile.Zoom = Shell.DefaultZoom(Math.Min(this.Surface.Window.Width, this.Surface.Window.Height));

        Shell.Profile.Zoom -= 8;
        if (Shell.Profile.Zoom < 16)
          Shell.Profile.Zoom = 16;

        Shell.SaveProfile(true);
        Refresh();

        // Zoom changes call Apply so the active surface rearranges with the new value.
        Apply();
      };
      this.ZoomOutGraphic = Surface.NewGraphic();
      this.ZoomOutButton.Content = this.ZoomOutGraphic;
      this.ZoomOutGraphic.Image = Resources.Images.ZoomOut;

      this.ZoomResetButton = new CaptionButton(Shell, Surface);
      this.ZoomDock.AddClient(this.ZoomResetButton);
      this.ZoomResetButton.Colour = Inv.Colour.DimGray;
      this.ZoomResetButton.IsFocusable = true;
      this.ZoomResetButton.SingleTapEvent += () =>
      {
        // Acts only when the zoom is not already 0, so a repeated reset saves nothing and triggers
        // no rearrange.
        if (Shell.Profile.Zoom != 0)
        {
          Shell.Profile.Zoom = 0;
          Shell.SaveProfile(true);
          Refresh();

          Apply();
        }
      };

      this.ZoomInButton = new CustomButton(Shell, Surface);
      this.ZoomDock.AddFooter(this.ZoomInButton);
      this.ZoomInButton.Alignment.Center();
      this.ZoomInButton.Background.Colour = Inv.Colour.DimGray;
      this.ZoomInButton.IsFocusable = true;
      this.ZoomInGraphic = Surface.NewGraphic();
      this.ZoomInButton.Content = this.ZoomInGraphic;
      this.ZoomInGraphic.Image = Resources.Images.ZoomIn;
      this.ZoomInButton.SingleTapEvent += () =>
      {
        // The same conversion from 0 as zooming out, then a step up by 8 with a ceiling of 256.
        // For example, 252 becomes 260 and is clamped to 256.
        if (Shell.Profile.Zoom == 0)
          Shell.Profile.Zoom = Shell.DefaultZoom(Math.Min(this.Surface.Window.Width, this.Surface.Window.Height));

        Shell.Profile.Zoom += 8;
        if (Shell.Profile.Zoom > 256)
          Shell.Profile.Zoom = 256;

        Shell.SaveProfile(true);
        Refresh();

        Apply();
      };

      this.JournalDock = Surface.NewHorizontalDock();
      ScrollDock.AddFooter(this.JournalDock);

      this.JournalOutButton = new CustomButton(Shell, Surface);
      this.JournalDock.AddHeader(this.JournalOutButton);
      this.JournalOutButton.Alignment.Center();
      this.JournalOutButton.Background.Colour = Inv.Colour.DimGray;
      this.JournalOutButton.IsFocusable = true;
      this.JournalOutButton.SingleTapEvent += () =>
      {
        // Message delay in seconds. The default sentinel is first turned into the real default
        // delay, then lowered by one second. Anything below 0.5 becomes the never sentinel, and
        // anything up to 1 snaps to 0.5; for example, 1.5 becomes 0.5, and 0.5 becomes never.
        if (Shell.Profile.JournalDelay == Game.DefaultJournalValue)
          Shell.Profile.JournalDelay = Game.DefaultJournalDelay.Seconds;

        Shell.Profile.JournalDelay--;
        if (Shell.Profile.JournalDelay < 0.5f)
          Shell.Profile.JournalDelay = Game.NeverJournalValue;
        else if (Shell.Profile.JournalDelay <= 1f)
          Shell.Profile.JournalDelay = 0.5f;

        Shell.SaveProfile(true);
        Refresh();

        Apply();
      };
      this.JournalOutGraphic = Surface.NewGraphic();
      this.JournalOutButton.Content = this.JournalOutGraphic;
      this.JournalOutGraphic.Image = Resources.Images.ZoomOut;

      this.JournalResetButton = new CaptionButton(Shell, Surface);
      this.JournalDock.AddClient(this.JournalResetButton);
      this.JournalResetButton.Colour = Inv.Colour.DimGray;
      this.JournalResetButton.IsFocusable = true;
      this.JournalResetButton.SingleTapEvent += () =>
      {
        // Acts only when the delay is not already the default sentinel, so a repeated reset does
        // no save or rearrange.
        if (Shell.Profile.JournalDelay != Game.DefaultJournalValue)
        {
          Shell.Profile.JournalDelay = Game.DefaultJournalValue;
          Shell.SaveProfile(true);
          Refresh();

          Apply();
        }
      };

      this.JournalInButton = new CustomButton(Shell, Surface);
      this.JournalDock.AddFooter(this.JournalInButton);
      this.JournalInButton.Alignment.Center();
      this.JournalInButton.Background.Colour = Inv.Colour.DimGray;
      this.JournalInButton.IsFocusable = true;
      this.JournalInGraphic = Surface.NewGraphic();
      this.JournalInButton.Content = this.JournalInGraphic;
      this.JournalInGraphic.Image = Resources.Images.ZoomIn;
      this.JournalInButton.SingleTapEvent += () =>
      {
        // A delay below DefaultJournalValue jumps to 0.5. The default sentinel becomes 1. Any
        // other value rises by one second, and a result at or beyond ForeverJournalValue is pinned
        // to that value.
        if (Shell.Profile.JournalDelay < Game.DefaultJournalValue)
          Shell.Profile.JournalDelay = 0.5f;
        else if (Shell.Profile.JournalDelay == Game.DefaultJournalValue)
          Shell.Profile.JournalDelay = 1;
        else
          Shell.Profile.JournalDelay++;

        if (Shell.Profile.JournalDelay >= Game.ForeverJournalValue)
          Shell.Profile.JournalDelay = Game.ForeverJournalValue;

        Shell.SaveProfile(true);
        Refresh();

        Apply();
      };

      this.AutoSaveButton = new CheckButton(Shell, Surface);
      ScrollDock.AddFooter(this.AutoSaveButton);
      this.AutoSaveButton.SingleTapEvent += () =>
      {
        Shell.Game.Settings.AutoSave = !Shell.Game.Settings.AutoSave;
        // The only toggle that also sets its own IsChecked directly, before the save and Refresh.
        this.AutoSaveButton.IsChecked = Shell.Game.Settings.AutoSave;
        Shell.SaveSettings();
        Refresh();
      };

      this.DiagnosticsButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddFooter(this.DiagnosticsButton);
      this.DiagnosticsButton.IsFocusable = true;
      // Diagnostics always go to the launch surface, whichever surface is active.
      this.DiagnosticsButton.SingleTapEvent += () =>
      {
        this.Hide();
        this.Shell.LaunchSurface.Diagnostics();
      };

      this.MasterModeButton = new CaptionButton(Shell, Surface);
      ScrollDock.AddFooter(this.MasterModeButton);
      this.MasterModeButton.IsFocusable = true;
      // Has three states, checked in order. If master mode is on, it is suppressed. If it is
      // suppressed, the suppression is lifted. Otherwise the arena surface shows a confirmation
      // prompt. Hide runs first, so the overlay is gone before any prompt appears.
      this.MasterModeButton.SingleTapEvent += () =>
      {
        this.Hide();

        if (this.Shell.IsMasterMode)
        {
          this.Shell.Engine.SuppressMasterMode = true;
          this.Refresh();
          this.Apply();
        }
        else if (this.Shell.Engine.SuppressMasterMode)
        {
          this.Shell.Engine.SuppressMasterMode = false;
          this.Refresh();
          this.Apply();
        }
        else
        {
          this.Shell.ArenaSurface.AskMessage(Q =>
          {
            Q.Text = Literal.Enable_master_mode + Environment.NewLine + Literal.not_eligible_for_hall_fame;

            // The help button opens the master mode guide without closing the prompt.
            Q.AddLeftButton(Literal.HELP, Theme.HelpBrush).SingleTapEvent += () =>
            {
              this.Shell.ArenaSurface.ViewSubject(this.Shell.HelpContext.Guides.MasterMode);
            };

            // Only this confirm button turns master mode on for the adventure. It closes the
            // prompt first, then refreshes and rearranges.
            Q.AddRightButton(Literal.MASTER_MODE, Inv.Colour.DarkRed).SingleTapEvent += () =>
            {
              Q.Hide();
              this.Shell.Engine.Adventure.SetMasterMode(true);
              this.Refresh();
              this.Apply();
            };
          });
        }
      };
    }
    /// <summary>
    /// Rearranges whichever surface is active at the time of the call, not the overlay's own
    /// surface, so a layout-affecting change is shown on screen.
    /// </summary>
    private void Apply()
    {
      this.Shell.Window.ActiveSurface.Rearrange();
    }
    private bool IsLanguageActive(Language L) => L.Code == Shell.Game.Settings.Language;

    /// <summary>
    /// Shared by all handlers to reach the profile, the game settings, the audio limits and the
    /// shell's surfaces.
    /// </summary>
    private readonly Shell Shell;
    private readonly ShadeButton Shade;
    private readonly Inv.Frame Frame;
    /// <summary>
    /// Not readonly because Construct assigns it outside the constructor. The fade-in carousels it
    /// into Frame.
    /// </summary>
    private Inv.Scroll Scroll;
    private readonly Inv.Animation FadeInAnimation;
    private readonly Inv.Animation FadeOutAnimation;
    private CaptionButton SaveQuitButton;
    private CaptionButton QuickSaveButton;
    private CaptionButton QuickLoadButton;
    private CaptionButton HelpButton;
    private CaptionButton AboutButton;
    private CaptionButton DiagnosticsButton;
    private Inv.Label GraphicsLabel;
    private CheckButton PassiveButton;
    private CheckButton IndividualCraftingButton;
    private CheckButton FreePanningButton;
    private CheckButton DungeonSeedButton;
    private CheckButton StartWithoutCompanionButton;
    private CheckButton PreventRevenantLevelsButton;
    private CheckButton AbolitionOfFirearmsButton;
    private CaptionButton TilesetButton;
    private CheckButton AcceleratedAnimationsButton;
    private CheckButton AcceleratedRestingButton;
    private CheckButton DeceleratedRealtimeButton;
    private CheckButton LockedScalingButton;
    private CaptionButton ZoomResetButton;
    private CheckButton DisableAmbientSoundsButton;
    private CheckButton DisableHapticFeedbackButton;
    private CaptionButton JournalResetButton;
    private CheckButton AutoSaveButton;
    private CaptionButton MasterConsoleButton;
    private Inv.Dock ZoomDock;
    private Inv.Dock JournalDock;
    private readonly Inv.Surface Surface;
    private CaptionButton LanguageButton;
    private Inv.Label LanguageLabel;
    private CustomButton ZoomOutButton;
    private Inv.Graphic ZoomOutGraphic;
    private CustomButton ZoomInButton;
    private Inv.Graphic ZoomInGraphic;
    /// <summary>
    /// Filled by Construct with exactly one button per MeasurementSystem value.
    /// </summary>
    private Dictionary<MeasurementSystem, CaptionButton> MeasurementButtonDictionary;
    private CustomButton JournalOutButton;
    private Inv.Graphic JournalOutGraphic;
    private CustomButton JournalInButton;
    private Inv.Graphic JournalInGraphic;
    private Inv.Button SoundButton;
    private Inv.Graphic SoundGraphic;
    private Inv.Dock MusicVolumeDock;
    private CaptionButton MusicVolumeResetButton;
    private CustomButton MusicVolumeUpButton;
    private Inv.Graphic MusicVolumeUpGraphic;
    private CustomButton MusicVolumeDownButton;
    private Inv.Graphic MusicVolumeDownGraphic;
    private Inv.Dock EffectsVolumeDock;
    private CaptionButton EffectsVolumeResetButton;
    private CustomButton EffectsVolumeUpButton;
    private Inv.Graphic EffectsVolumeUpGraphic;
    private CustomButton EffectsVolumeDownButton;
    private Inv.Graphic EffectsVolumeDownGraphic;
    private CaptionButton MasterModeButton;
  }
}
