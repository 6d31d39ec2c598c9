/*
 * Shows a popup of the player's personal actions: an action panel of header and footer buttons,
 * plus eight quick icons pinned on a board around the player's square. Refresh reads the current
 * prime actor, its character and decision, and the engine property set, then sets each button's
 * visibility and caption, lays out the panel and resizes the quick icons. Show runs Compose and
 * Refresh before the popup appears. The shortcut methods go through Execute, which refreshes and
 * then taps a button, so keyboard shortcuts and taps run the same handlers. Most handlers record
 * the last personal action on the stage, cancel the popup, and then call a stage action or the
 * player's decision.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// Every button is created once in the constructor and kept in a readonly field; later calls
    /// only change their visibility, caption and colour.
    /// </summary>
    internal sealed class PersonalQuery : Inv.Panel<CustomQuery>
    {
        public PersonalQuery(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Stage = Stage;
            this.Surface = Surface;

            // The overlay has two layers: the layout board that holds the quick-icon pins, and the
            // action panel, which is added after it.
            this.Base = new CustomQuery(Surface);

            var Overlay = Surface.NewOverlay();
            this.Base.Content = Overlay;

            this.LayoutBoard = Surface.NewBoard();
            Overlay.AddPanel(this.LayoutBoard);

            this.ActionPanel = new ActionPanel(Shell, Stage, Surface);
            Overlay.AddPanel(this.ActionPanel);
            this.ActionPanel.Alignment.BottomCenter();

            // Wait, Kick, Pray, Dismount and Expel are header buttons; every button from Blink
            // onward is a footer button.
            this.WaitButton = this.ActionPanel.AddHeaderButton();
            this.WaitButton.SingleTapEvent += () =>
            {
                // Waiting clears the last personal action; a context tap passes true to ActionWait
                // instead of false.
                Stage.SetLastPersonalAction(LastPersonalAction.None);

                // Each handler calls Cancel before it acts, so the popup is closed before the
                // stage or decision runs the action.
                Cancel();
                Stage.ActionWait(false);
            };
            this.WaitButton.ContextTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.None);

                Cancel();
                Stage.ActionWait(true);
            };
            this.KickButton = this.ActionPanel.AddHeaderButton();
            this.KickButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Kick);

                Cancel();
                // The lambda reads PlayerCharacter when it is tapped, so it acts on the character
                // cached by the most recent Refresh, not on one captured at construction.
                Stage.ActionKick(this.PlayerCharacter);
            };
            this.PrayButton = this.ActionPanel.AddHeaderButton();
            this.PrayButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Pray);

                Cancel();
                // PlayerDecision is the Decision of the character cached by the last Refresh.
                this.PlayerDecision.Pray();
            };
            this.PrayButton.ContextTapEvent += () =>
            {
                // A context tap only opens the karma guide; it neither cancels the popup nor
                // records a last action.
                Stage.SubjectQuery.Show(Shell.HelpContext.Guides.Karma);
            };
            this.DismountButton = this.ActionPanel.AddHeaderButton();
            this.DismountButton.SingleTapEvent += () =>
            {
                Cancel();
                // Dismount records no last personal action. It passes Dice.One where Attack passes
                // the player's attack range, and hands the chosen direction D to the decision once
                // the prompt completes.
                Stage.DirectQuery.Ask(Literal.Dismount_which_direction, Dice.One, false, D =>
                {
                    this.PlayerDecision.Dismount(D);
                });
            };
            this.ExpelButton = this.ActionPanel.AddHeaderButton();
            this.ExpelButton.SingleTapEvent += () =>
            {
                Cancel();
                // Expel, like Dismount and the two master buttons, leaves the last personal action
                // unchanged.
                this.PlayerDecision.Expel();
            };

            this.BlinkButton = this.ActionPanel.AddFooterButton();
            // Only Blink, Slide, Telekinesis, Jump and Attack get a theme colour here; Revert's
            // colour is set in its handler and in Refresh.
            this.BlinkButton.Colour = Theme.BlinkColour;
            this.BlinkButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Blink);

                Cancel();
                Stage.ActionBlink(this.PlayerCharacter);
            };
            this.SlideButton = this.ActionPanel.AddFooterButton();
            this.SlideButton.Colour = Theme.SlideColour;
            this.SlideButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Slide);

                Cancel();
                Stage.ActionSlide(this.PlayerCharacter);
            };
            this.TelekinesisButton = this.ActionPanel.AddFooterButton();
            this.TelekinesisButton.Colour = Theme.TelekinesisColour;
            this.TelekinesisButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Telekinesis);

                Cancel();
                Stage.ActionTelekinesis(this.PlayerCharacter);
            };
            this.HideButton = this.ActionPanel.AddFooterButton();
            this.HideButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Hide);

                Cancel();
                this.PlayerDecision.Hide();
            };
            this.RevealButton = this.ActionPanel.AddFooterButton();
            this.RevealButton.SingleTapEvent += () =>
            {
                // Revealing records Mimic or Hide according to how the player is concealed, so the
                // last action matches the way concealment was entered.
                Stage.SetLastPersonalAction(this.PlayerCharacter.IsMimic() ? LastPersonalAction.Mimic : LastPersonalAction.Hide);

                Cancel();
                this.PlayerDecision.Reveal();
            };
            this.JumpButton = this.ActionPanel.AddFooterButton();
            this.JumpButton.Colour = Theme.JumpColour;
            this.JumpButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Jump);

                Cancel();
                Stage.ActionJump(this.PlayerCharacter);
            };
            this.MimicButton = this.ActionPanel.AddFooterButton();
            this.MimicButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Mimic);

                Cancel();
                Stage.ActionMimic(this.PlayerCharacter);
            };
            this.PolymorphButton = this.ActionPanel.AddFooterButton();
            this.PolymorphButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Polymorph);

                Cancel();
                Stage.ActionPolymorph(this.PlayerCharacter);
            };
            this.PolymorphButton.ContextTapEvent += () =>
            {
                Stage.SubjectQuery.Show(Shell.HelpContext.Guides.Polymorph);
            };
            this.RevertButton = this.ActionPanel.AddFooterButton();
            this.RevertButton.SingleTapEvent += () =>
            {
                // Revert asks for confirmation: the first tap turns the caption into CONFIRM above
                // REVERT and recolours the button, and only a second tap reverts. Refresh sets the
                // caption back to REVERT, which clears the pending confirmation.
                if (this.RevertButton.Caption == Literal.REVERT)
                {
                    this.RevertButton.Colour = Inv.Colour.DodgerBlue;
                    this.RevertButton.Caption = Literal.CONFIRM + Environment.NewLine + this.RevertButton.Caption;
                }
                else
                {
                    // Revert is recorded as the Polymorph action, so polymorph and revert share
                    // one last-action slot.
                    Stage.SetLastPersonalAction(LastPersonalAction.Polymorph);

                    Cancel();
                    Stage.ActionRevert(this.PlayerCharacter);
                }
            };
            this.RevertButton.ContextTapEvent += () =>
            {
                Stage.SubjectQuery.Show(Shell.HelpContext.Guides.Polymorph);
            };
            this.TeleportButton = this.ActionPanel.AddFooterButton();
            this.TeleportButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Teleport);

                Cancel();
                Stage.ActionTeleport(this.PlayerCharacter);
            };
            this.TeleportButton.ContextTapEvent += () =>
            {
                Stage.SubjectQuery.Show(Shell.HelpContext.Guides.Teleport);
            };
            this.TunnelButton = this.ActionPanel.AddFooterButton();
            this.TunnelButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Tunnel);

                Cancel();
                Stage.ActionTunnel();
            };
            this.MasterTeleportButton = this.ActionPanel.AddFooterButton();
            this.MasterTeleportButton.SingleTapEvent += () =>
            {
                // The master buttons record no last action. Refresh shows them only in master
                // mode.
                Cancel();
                Stage.MasterTeleport(PlayerCharacter);
            };
            this.MasterPolymorphButton = this.ActionPanel.AddFooterButton();
            this.MasterPolymorphButton.SingleTapEvent += () =>
            {
                Cancel();
                Stage.MasterPolymorph(PlayerCharacter);
            };

            this.AttackButton = this.ActionPanel.AddFooterButton();
            this.AttackButton.Colour = Theme.NegativeActionColour;
            this.AttackButton.SingleTapEvent += () =>
            {
                Stage.SetLastPersonalAction(LastPersonalAction.Attack);

                Cancel();
                // The direction prompt's range is fixed at the player's current attack range from
                // the engine.
                Stage.DirectQuery.Ask(Literal.Attack_which_direction, Dice.Fixed(this.Shell.Engine.GetRange(PlayerCharacter)), false, D =>
                {
                    this.PlayerDecision.Attack(D);
                });
            };

            // One icon for each of the eight squares around the player; orientations are numbered
            // from 1, so index 0 maps to orientation 1.
            this.QuickIconArray = new QuickIcon[8];
            foreach (var Index in Inv.Support.NumberHelper.NumberSeries(this.QuickIconArray.Length))
            {
                // Each QuickIcon is built once, here; Refresh later resizes and refreshes it, and
                // Compose pins it to the board.
                this.QuickIconArray[Index] = new QuickIcon(Stage, Surface, (QuickOrientation)(Index + 1));
            }
        }

        /// <summary>
        /// Visibility belongs to the CustomQuery base; this property only forwards it.
        /// </summary>
        public bool IsVisible { get => Base.IsVisible; set => Base.IsVisible = value; }

        /// <summary>
        /// Subscriptions are forwarded straight to the base query, so handlers attach to it and
        /// this class keeps no event state.
        /// </summary>
        public event Action ShowEvent
        {
            add => this.Base.ShowEvent += value;
            remove => this.Base.ShowEvent -= value;
        }
        public event Action HideEvent
        {
            add => this.Base.HideEvent += value;
            remove => this.Base.HideEvent -= value;
        }

        public void Show()
        {
            // The player's current target is interrupted before the overlay opens.
            this.Stage.Player.Prime.Target.Interrupt();

            // Resetting the start position to int.MinValue makes Compose always see a change and
            // rebuild the quick-icon pins on each show.
            this.StartX = int.MinValue;
            this.StartY = int.MinValue;

            // Compose runs before Refresh. Compose places the pins, and Refresh then resizes and
            // refreshes the icons held in them.
            this.Compose();

            this.Stage.HideBlockingPanels();
            this.Refresh();

            this.Base.Show();
        }
        public void Cancel()
        {
            // Cancel only closes the base query. Every button handler calls it before acting, and
            // PolymorphOrRevert does too.
            this.Base.Cancel();
        }
        public void Compose()
        {
            // Returns without doing anything when the query was constructed with no stage.
            if (Stage == null)
                return;

            var boardPanel = this.Stage.BoardPanel;

            // Pins are rebuilt only when the board's draw origin has moved; otherwise the icons
            // already placed stay put.
            if (this.StartX != boardPanel.DrawX || this.StartY != boardPanel.DrawY)
            {
                this.StartX = boardPanel.DrawX;
                this.StartY = boardPanel.DrawY;

                // All old pins are removed before any are added. If the view square or view map is
                // null, the method returns with the board empty while StartX and StartY already
                // hold the new origin, so no rebuild happens until the origin moves again.
                this.LayoutBoard.RemovePins();

                var viewSquare = boardPanel.ViewSquare;
                var viewMap = boardPanel.ViewMap;

                if (viewSquare == null || viewMap == null)
                    return;

                // Counts the pins placed so far, running from 0 to 7, and picks the matching quick
                // icon.
                var imageIndex = 0;
                for (var y = viewSquare.Y - 1; y <= viewSquare.Y + 1; y++)
                {
                    // Converts a map row to a screen position; with DrawY 100, square size 32 and
                    // a row three below the view top, the pin sits at 196.
                    var drawY = boardPanel.DrawY + (y - boardPanel.ViewRegion.Top) * boardPanel.SquareSize;

                    for (var x = viewSquare.X - 1; x <= viewSquare.X + 1; x++)
                    {
                        // Example: DrawX 50, square size 32 and a column two right of the view's
                        // left edge give a pin at x 114.
                        var drawX = boardPanel.DrawX + (x - boardPanel.ViewRegion.Left) * boardPanel.SquareSize;

                        // The 3x3 block around the player's square is walked row by row and the
                        // centre is skipped, so exactly eight pins are placed, matching the eight
                        // quick icons in reading order.
                        if (x != viewSquare.X || y != viewSquare.Y)
                            this.LayoutBoard.AddPin(this.QuickIconArray[imageIndex++], new Inv.Rect(drawX, drawY, boardPanel.SquareSize, boardPanel.SquareSize));
                    }
                }
            }
        }
        public void Attack()
        {
            // Attack goes through Execute. Refresh never sets AttackButton's visibility, so
            // whether it acts depends only on the button's enabled state.
            this.Execute(this.AttackButton);
        }
        /// <summary>
        /// Refreshes first so the enabled states are current; hiding wins over revealing when both
        /// are possible.
        /// </summary>
        public void Hide()
        {
            this.Refresh();

            if (this.HideButton.IsEnabled)
                this.HideButton.SingleTap();
            else if (this.RevealButton.IsEnabled)
                this.RevealButton.SingleTap();
        }
        public void Blink()
        {
            this.Execute(this.BlinkButton);
        }
        public void Telekinesis()
        {
            this.Execute(this.TelekinesisButton);
        }
        public void Slide()
        {
            this.Execute(this.SlideButton);
        }
        public void Jump()
        {
            this.Execute(this.JumpButton);
        }
        public void Kick()
        {
            this.Execute(this.KickButton);
        }
        public void Mimic()
        {
            this.Execute(this.MimicButton);
        }
        /// <summary>
        /// Bypasses the buttons and so skips the revert confirmation step; revert takes priority
        /// when both are visible.
        /// </summary>
        public void PolymorphOrRevert()
        {
            this.Refresh();

            // The Polymorph action is recorded before the checks, so it is set even when neither
            // revert nor polymorph is available.
            this.Stage.SetLastPersonalAction(LastPersonalAction.Polymorph);

            this.Cancel();
            // Visibility comes from the Refresh just above; nothing is done when neither action is
            // available.
            if (this.RevertButton.IsVisible)
                this.Stage.ActionRevert(this.PlayerCharacter);
            else if (this.PolymorphButton.IsVisible)
                this.Stage.ActionPolymorph(this.PlayerCharacter);
        }
        public void Pray()
        {
            this.Execute(this.PrayButton);
        }
        public void Teleport()
        {
            this.Execute(this.TeleportButton);
        }
        public void Tunnel()
        {
            this.Execute(this.TunnelButton);
        }
        public void Wait()
        {
            this.Execute(this.WaitButton);
        }
        public void Arrange()
        {
            // The width is the larger of the view width capped at 1080 and the view width minus
            // both edges.
            this.ActionPanel.Size.SetMinimumWidth(Math.Max(Math.Min(1080, this.Stage.ViewWidth), this.Stage.ViewWidth - this.Stage.EdgeWidth() * 2));
            this.ActionPanel.Arrange();
        }
        public void Refresh()
        {
            // These three fields are filled only here. The button handlers and the Hide, Reveal
            // and Polymorph paths read them, so they see the player as of the last Refresh.
            this.PlayerActor = this.Stage.Player.Prime;
            this.PlayerCharacter = this.PlayerActor.Character;
            this.PlayerDecision = this.PlayerCharacter.Decision;

            // The property set is fetched once and reused for Blink, Telekinesis and Tunnel; the
            // Jump line fetches it again from the engine.
            var propertySet = this.Shell.Engine.GetPropertySet(this.PlayerCharacter);
            // Concealment splits the hiding buttons: Hide and Mimic show only when the player is
            // not concealed, and Reveal only when the player is. So Reveal never shows alongside
            // Hide or Mimic.
            var concealed = this.PlayerCharacter.IsConcealed();

            this.ActionPanel.Image = Theme.GetImage(this.Stage.BoardPanel.PerceiveCharacterGlyph(this.PlayerCharacter));
            this.ActionPanel.Caption = this.PlayerActor.Describe(this.PlayerCharacter);

            // For Wait, Kick, Pray and Attack, Refresh sets only the caption and never the
            // visibility.
            this.WaitButton.Caption = Literal.WAIT;

            this.DismountButton.IsVisible = this.PlayerCharacter.Steed != null;
            this.DismountButton.Caption = Literal.DISMOUNT;

            this.ExpelButton.IsVisible = this.PlayerCharacter.Stomach != null;
            this.ExpelButton.Caption = Literal.EXPEL;

            this.BlinkButton.IsVisible = propertySet.Contains(this.Shell.Manifest.Blinking.Property);
            this.BlinkButton.Caption = Literal.BLINK;

            // Slide is offered only when Blink is not, so Refresh must set Blink's visibility
            // before this line.
            this.SlideButton.IsVisible = this.Shell.Engine.CanSlide(this.PlayerCharacter) && !this.BlinkButton.IsVisible;
            this.SlideButton.Caption = Literal.SLIDE;

            this.TelekinesisButton.IsVisible = propertySet.Contains(this.Shell.Manifest.Telekinesis.Property);
            this.TelekinesisButton.Caption = Literal.TELEKINESIS;

            this.HideButton.IsVisible = this.PlayerCharacter.CanHide() && !concealed;
            this.HideButton.Caption = Literal.HIDE;

            this.JumpButton.IsVisible = this.Shell.Engine.GetPropertySet(this.PlayerCharacter).Contains(this.Shell.Manifest.Jumping.Property);
            this.JumpButton.Caption = Literal.JUMP;

            this.MimicButton.IsVisible = this.PlayerCharacter.CanMimic() && !concealed;
            this.MimicButton.Caption = Literal.MIMIC;

            this.RevealButton.IsVisible = concealed;
            this.RevealButton.Caption = Literal.REVEAL;

            this.KickButton.Caption = Literal.KICK;

            this.PolymorphButton.IsVisible = this.Shell.Engine.CanInvokePolymorph(this.PlayerCharacter);
            this.PolymorphButton.Caption = Literal.POLYMORPH;

            this.RevertButton.IsVisible = this.Shell.Engine.CanRevertPolymorph(this.PlayerCharacter);
            // Visibility, caption and colour are set again on each refresh so that a button reused
            // across refreshes never keeps a stale state.
            this.RevertButton.Colour = Inv.Colour.DimGray;
            this.RevertButton.Caption = Literal.REVERT;

            this.PrayButton.Caption = Literal.PRAY;

            this.TeleportButton.IsVisible = this.Shell.Engine.CanInvokeTeleport(this.PlayerCharacter);
            this.TeleportButton.Caption = Literal.TELEPORT;

            this.TunnelButton.IsVisible = propertySet.Contains(this.Shell.Manifest.Tunnelling.Property);
            this.TunnelButton.Caption = Literal.TUNNEL;

            var isMasterMode = this.Stage.Shell.IsMasterMode;
            // Both master buttons are hidden outside master mode. Their two-line captions,
            // MASTER_TAG above the action word, are set only while master mode is on.
            this.MasterTeleportButton.IsVisible = isMasterMode;
            this.MasterPolymorphButton.IsVisible = isMasterMode;
            if (isMasterMode)
            {
                this.MasterTeleportButton.Caption = Literal.MASTER_TAG + Environment.NewLine + Literal.TELEPORT;
                this.MasterPolymorphButton.Caption = Literal.MASTER_TAG + Environment.NewLine + Literal.POLYMORPH;
            }

            this.AttackButton.Caption = Literal.ATTACK__verb;

            // Arrange runs after every visibility change above, so the layout reflects the buttons
            // shown for this refresh.
            this.ActionPanel.Arrange();

            foreach (var QuickIcon in this.QuickIconArray)
            {
                // Icons are three quarter-squares in size, so they stay inside a board square.
                QuickIcon.Compose(this.Stage.BoardPanel.QuarterSquareSize * 3, 4);
                QuickIcon.Refresh();
            }
        }

        /// <summary>
        /// Refreshes before checking, so a shortcut acts on the player's current abilities rather
        /// than stale button states.
        /// </summary>
        private void Execute(ActionButton Button)
        {
            this.Refresh();

            // Execute checks IsEnabled, while PolymorphOrRevert checks IsVisible; a button that is
            // not enabled is silently skipped.
            if (Button.IsEnabled)
                Button.SingleTap();
        }

        /// <summary>
        /// These fields stay null until the first Refresh; Show and Execute both call Refresh
        /// before any handler can act.
        /// </summary>
        private Actor PlayerActor;
        private Character PlayerCharacter;
        private Decision PlayerDecision;
        /// <summary>
        /// These hold the board's draw origin from the last pin rebuild; Compose compares them to
        /// decide whether to rebuild the pins.
        /// </summary>
        private int StartX;
        private int StartY;
        /// <summary>
        /// Holds eight icons, one for each square around the player, pinned in the row-by-row order
        /// Compose walks.
        /// </summary>
        private readonly QuickIcon[] QuickIconArray;

        private readonly Shell Shell;
        private readonly StagePanel Stage;
        private readonly Inv.Surface Surface;
        private readonly Inv.Board LayoutBoard;
        private readonly ActionPanel ActionPanel;
        private readonly ActionButton WaitButton;
        private readonly ActionButton KickButton;
        private readonly ActionButton PrayButton;
        private readonly ActionButton DismountButton;
        private readonly ActionButton ExpelButton;
        private readonly ActionButton BlinkButton;
        private readonly ActionButton SlideButton;
        private readonly ActionButton TelekinesisButton;
        private readonly ActionButton HideButton;
        private readonly ActionButton MimicButton;
        private readonly ActionButton RevealButton;
        private readonly ActionButton JumpButton;
        private readonly ActionButton PolymorphButton;
        private readonly ActionButton RevertButton;
        private readonly ActionButton TeleportButton;
        private readonly ActionButton TunnelButton;
        private readonly ActionButton MasterPolymorphButton;
        private readonly ActionButton MasterTeleportButton;
        private readonly ActionButton AttackButton;
    }
}
