/*
 * Runs a conversation between the player character and another character as an overlay of branch
 * buttons under the current node's text. Talk records both characters and stops if Check fails.
 * Otherwise it navigates to the dialogue root and shows the overlay. Each branch tap either
 * navigates to the linked node or closes the overlay. Branch buttons are pooled, and blank
 * disabled buttons pad the list so it never shrinks during one conversation.
 */
using System.Linq;

namespace Pathos
{
    using Inv.Support;

    /// <summary>
    /// Represents a dialogue query.
    /// </summary>
    internal sealed class TalkQuery : Inv.Panel<CustomQuery>
    {
        private readonly Shell Shell;
        private readonly StagePanel Stage;
        private readonly Inv.Surface Surface;
        private readonly TilePanel TilePanel;
        private readonly DialogueTextBlock TextBlock;
        /// <summary>
        /// Pool of branch buttons that only grows. Each Refresh hands its buttons out again
        /// starting from index zero.
        /// </summary>
        private readonly Inv.DistinctList<DialogueBranchButton> DialogueBranchButtonList;

        private Character PlayerCharacter;
        private Character OperateCharacter;

        /// <summary>
        /// Largest panel count shown since Talk reset it. Refresh pads shorter nodes up to this
        /// count.
        /// </summary>
        private int MaximumBranches;
        private DialogueNode NavigateNode;

        public TalkQuery(Shell Shell, StagePanel Stage, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Stage = Stage;
            this.Surface = Surface;

            this.Base = new CustomQuery(Surface);

            this.TilePanel = new TilePanel(Shell, Stage, Surface);
            this.Base.Content = TilePanel;
            this.TilePanel.IsFocusable = true;
            this.TilePanel.Margin.Set(0, 88, 0, 0);
            this.TilePanel.Alignment.BottomCenter();

            this.TextBlock = new DialogueTextBlock(Surface);
            this.TextBlock.Margin.Set(20);
            this.TextBlock.Font.In(Inv.Colour.Yellow);

            this.DialogueBranchButtonList = new Inv.DistinctList<DialogueBranchButton>();
        }

        public bool IsVisible
        {
            get => Base.IsVisible;
            set => Base.IsVisible = value;
        }
        public event System.Action ShowEvent
        {
            add => Base.ShowEvent += value;
            remove => Base.ShowEvent -= value;
        }
        public event System.Action HideEvent
        {
            add => Base.HideEvent += value;
            remove => Base.HideEvent -= value;
        }

        public void Talk(Character PlayerCharacter, Character OperateCharacter)
        {
            this.PlayerCharacter = PlayerCharacter;
            this.OperateCharacter = OperateCharacter;

            // Check can refuse the conversation when the partner is next to a hostile fighter or
            // when either side is not interactive. In that case nothing is shown.
            if (!Check(false))
                return;

            this.TilePanel.Caption = OperateCharacter.GetName(PlayerCharacter.Actor);
            this.TilePanel.Description = PlayerCharacter.GetName(PlayerCharacter.Actor);

            // Reset so that a new conversation does not inherit padding from the previous one.
            this.MaximumBranches = 0;

            Navigate(OperateCharacter.Dialogue.Root);

            Base.Show();
        }
        public void Cancel()
        {
            Base.Hide();
        }

        internal void Navigate(DialogueNode DialogueNode)
        {
            // Each navigation step takes the player's action delay, which is passed to MutualDelay
            // together with the other character.
            var Delay = Shell.Engine.GetActionDelay(PlayerCharacter);

            Stage.MutualDelay(OperateCharacter, Delay);

            // The node's sequence runs before Refresh, so its effects are already in place when
            // the branch conditions are checked.
            if (DialogueNode.Sequence.IsSet)
                Shell.Engine.ExecuteSequence(PlayerCharacter, DialogueNode.Sequence);

            this.NavigateNode = DialogueNode;

            Refresh();
        }
        /// <summary>
        /// If Check now fails, the open overlay is hidden.
        /// </summary>
        internal void Compose(bool RequiresRefresh)
        {
            if (!Check(RequiresRefresh))
                Base.Hide();
        }
        internal void Arrange()
        {
            // The tile panel keeps a 10-unit gap and is capped at 800, so a 500-wide view gives
            // 490.
            if (Stage.ViewWidth > 10)
                TilePanel.Size.SetWidth(System.Math.Min(800, Stage.ViewWidth - 10));
        }

        private void Refresh()
        {
            var BranchIndex = 0;

            // Returns the next pooled button and creates one when the pool runs out. BranchIndex
            // advances on each call, so real and padding buttons take consecutive slots.
            DialogueBranchButton AccessBranchButton()
            {
                if (BranchIndex >= DialogueBranchButtonList.Count)
                    DialogueBranchButtonList.Add(new DialogueBranchButton(this));

                return DialogueBranchButtonList[BranchIndex++];
            }

            var PanelList = new Inv.DistinctList<Inv.Panel>();

            if (this.NavigateNode != null)
            {
                this.TextBlock.Clear();
                this.TextBlock.AddMarkdownText(Stage.RenderDialogueDocument(NavigateNode.Document));
                PanelList.Add(TextBlock);

                var FocusPending = true;

                // A branch is listed only if its document passes Check and it renders non-empty
                // text. An empty one still uses up a pool slot. The first enabled button listed
                // gets keyboard focus.
                foreach (var DialogueBranch in this.NavigateNode.Branches)
                {
                    if (DialogueBranch.Document.Check())
                    {
                        var BranchButton = AccessBranchButton();
                        BranchButton.Set(DialogueBranch);

                        if (!BranchButton.IsEmpty)
                        {
                            PanelList.Add(BranchButton);

                            if (FocusPending && BranchButton.IsEnabled)
                            {
                                FocusPending = false;
                                Shell.Keyboard.SetFocus(BranchButton);
                            }
                        }
                    }
                }
            }

            // The count includes the text block. For example, if an earlier node showed 5 panels
            // and this one shows 3, two blank buttons are appended. If this one shows 6, the
            // maximum rises to 6 and no padding is added.
            var Difference = this.MaximumBranches - PanelList.Count;

            if (Difference < 0)
                this.MaximumBranches += -Difference;
            else if (Difference > 0)
            {
                foreach (var _ in Inv.Support.NumberHelper.NumberSeries(Difference))
                {
                    var BranchButton = AccessBranchButton();
                    BranchButton.Set(null);
                    PanelList.Add(BranchButton);
                }
            }

            TilePanel.Compose(PanelList);
        }
        private bool Check(bool RequiresRefresh)
        {
            if (RequiresRefresh)
                Refresh();

            var OperatePropertySet = Shell.Engine.GetPropertySet(OperateCharacter);

            // Talking is refused when an adjacent square holds a character that is hostile to the
            // partner, that the partner can attack, and that should close combat.
            if (OperateCharacter.Square.GetAdjacentSquares(1).Any(S => Shell.Engine.CanAttack(S, OperateCharacter, OperatePropertySet) && Shell.Engine.IsHostile(OperateCharacter, S.Character) && S.Character.ShouldCloseCombat()))
            {
                Shell.Engine.Story.Caption(OperateCharacter.Square, Inv.Colour.White, Literal.NOT_NOW);
                return false;
            }

            // The vicinity animation runs before the interactivity test, so it plays even when
            // Check returns false.
            Stage.VicinityAnimate(PlayerCharacter.Actor, TilePanel.Border);

            return Shell.Engine.IsInteractive(PlayerCharacter) && Shell.Engine.IsInteractive(OperateCharacter);
        }

        private sealed class DialogueBranchButton : Inv.Panel<CustomButton>
        {
            public DialogueBranchButton(TalkQuery Query)
            {
                this.Query = Query;

                this.Base = new CustomButton(Query.Shell, Query.Surface);
                Base.Margin.Set(1);
                Base.IsFocusable = true;

                var Dock = Query.Surface.NewHorizontalDock();
                Base.Content = Dock;

                this.IconGraphic = Query.Surface.NewGraphic();
                Dock.AddHeader(IconGraphic);

                IconGraphic.Margin.Set(18);
                IconGraphic.Size.Set(32);

                this.TextBlock = new DialogueTextBlock(Query.Surface);
                Dock.AddClient(TextBlock);

                TextBlock.Margin.Set(0, 0, 18, 0);

                Base.SingleTapEvent += () =>
                {
                    // A null branch marks a padding button, so a tap on it does nothing. A branch
                    // without a Link ends the conversation.
                    if (DialogueBranch != null)
                    {
                        if (DialogueBranch.Link == null)
                            Query.Cancel();
                        else
                            Query.Navigate(DialogueBranch.Link);
                    }
                };
            }

            public bool IsEnabled => Base.IsEnabled;
            public bool IsEmpty => TextBlock.IsEmpty;

            public void Set(DialogueBranch DialogueBranch)
            {
                this.DialogueBranch = DialogueBranch;

                if (DialogueBranch != null)
                {
                    // A branch counts as a consequence when its linked node carries a sequence.
                    // That choice sets both the text colour and the icon.
                    var IsConsequence = DialogueBranch.Link?.Sequence.IsSet ?? false;

                    TextBlock.Font.In(IsConsequence ? Theme.ConsequenceColour : Theme.DescriptionColour);

                    TextBlock.Clear();
                    TextBlock.AddMarkdownText(Query.Stage.RenderDialogueDocument(DialogueBranch.Document));

                    IconGraphic.Image = IsConsequence ? Resources.Images.DialogueConsequence128x128 : Resources.Images.DialoguePoint128x128;

                    Base.Background.Colour = DialogueBranch.Link == null ? Inv.Colour.BlackSmoke : Theme.DefaultActionColour;

                    Base.IsEnabled = true;
                }
                else
                {
                    TextBlock.Clear();
                    IconGraphic.Image = null;
                    // Placeholders take the shell background colour and are disabled, which also
                    // stops Refresh from giving them focus.
                    Base.Background.Colour = Query.Shell.GetBackgroundColour();
                    Base.IsEnabled = false;
                }
            }

            private readonly TalkQuery Query;
            private readonly DialogueTextBlock TextBlock;
            private readonly Inv.Graphic IconGraphic;
            private DialogueBranch DialogueBranch;
        }
    }
}
