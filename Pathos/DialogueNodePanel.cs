/*
 * Builds the editing screen for a single dialogue node, plus the small button, text and asset
 * helpers it uses. DialogueNodePanel shows the node's document above a stack of
 * DialogueBranchPanel rows and has a button that appends a new branch. Each branch row calls back
 * into its node panel to select, reorder, delete, link or navigate, and the node panel passes
 * juncture, pick and navigation requests on to the owning DialoguePanel. Refresh must run before
 * any branch or node action, because those actions read the Node or Branch it stores.
 * DialogueTextBlock turns a light markup of '|', '*' and '{}' into styled runs, and DynamicAsset
 * puts files and packaged assets behind one exists/open/load interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
// ReSharper disable ArrangeMethodOrOperatorBody

namespace Pathos
{
    /// <summary>
    /// Edits one DialogueNode: a document panel, then a vertical stack with one DialogueBranchPanel
    /// per branch, then a green button that adds a new branch.
    /// </summary>
    internal sealed class DialogueNodePanel : Inv.Panel<Inv.Stack>
    {
        internal DialogueNodePanel(DialoguePanel DialoguePanel, Inv.Surface Surface)
        {
            this.DialoguePanel = DialoguePanel;
            this.Surface = Surface;
            this.BranchPanelList = [];

            Base = Surface.NewVerticalStack();
            Base.Padding.Set(10, 0, 10, 0);

            this.DocumentPanel = new DialogueDocumentPanel(this, Surface);
            Base.AddPanel(this.DocumentPanel);

            this.BranchStack = Surface.NewVerticalStack();
            Base.AddPanel(this.BranchStack);

            var ActionDock = new DialogueIconButton(Surface);
            Base.AddPanel(ActionDock);
            ActionDock.Size.Set(52);
            ActionDock.Alignment.CenterLeft();
            ActionDock.Background.In(Inv.Colour.ForestGreen);
            ActionDock.Image = Resources.Images.DialoguePoint128x128;
            // Adding a branch updates the model first, with an empty first fragment so there is
            // text to edit. It then appends a matching panel to both the list and the stack,
            // selects it so every other branch collapses its edit controls, and opens its first
            // fragment for editing.
            ActionDock.SingleTapEvent += () =>
            {
                var DialogueBranch = this.Node.Branch();

                DialogueBranch.Document.Fragment("");

                var DialogueBranchPanel = new DialogueBranchPanel(this, Surface);
                this.BranchPanelList.Add(DialogueBranchPanel);
                this.BranchStack.AddPanel(DialogueBranchPanel);
                DialogueBranchPanel.Refresh(DialogueBranch);
                SelectBranch(DialogueBranchPanel);
                DialogueBranchPanel.SelectMode(true);
                DialogueBranchPanel.EditModeFirstFragment();
            };
        }

        internal bool IsPicking => DialoguePanel.IsPicking;

        /// <summary>
        /// Rebuilds the view for a node: it tells the dialogue panel which junctures this node's
        /// sequence holds, refreshes the document, and throws away every branch panel before making
        /// one per branch in model order.
        /// </summary>
        internal void Refresh(DialogueNode Node)
        {
            this.Node = Node;

            this.DialoguePanel.SelectJunctures(Node.Sequence.Junctures);

            this.DocumentPanel.Refresh(Node.Document);
            // Both the stack and the list are cleared so that neither keeps panels from the node
            // shown before.
            this.BranchStack.RemovePanels();
            this.BranchPanelList.Clear();
            
            foreach (var DialogueBranch in Node.Branches)
            {
                var DialogueBranchPanel = new DialogueBranchPanel(this, Surface);
                this.BranchPanelList.Add(DialogueBranchPanel);
                this.BranchStack.AddPanel(DialogueBranchPanel);
                DialogueBranchPanel.Refresh(DialogueBranch);
            }
        }
        internal void EditModeFirstFragment()
        {
            this.DocumentPanel.EditMode();
        }
        /// <summary>
        /// Only the view changes here. The branch panel's delete handler removes the model branch
        /// itself before calling this.
        /// </summary>
        internal void RemoveBranch(DialogueBranchPanel BranchPanel)
        {
            this.BranchPanelList.Remove(BranchPanel);
            this.BranchStack.RemovePanel(BranchPanel);
        }
        /// <summary>
        /// The guard makes this do nothing for the top row. For example, a row at index 2 is
        /// removed and put back at index 1. BranchPanelList is not reordered, because it is only
        /// used to deselect rows.
        /// </summary>
        internal void MoveUpBranch(DialogueBranchPanel BranchPanel)
        {
            var ThisIndex = this.BranchStack.Panels.IndexOf(BranchPanel);
            if (ThisIndex > 0)
            {
                this.BranchStack.RemovePanel(BranchPanel);
                this.BranchStack.InsertPanel(ThisIndex - 1, BranchPanel);
            }
        }
        internal void MoveDownBranch(DialogueBranchPanel BranchPanel)
        {
            var ThisIndex = this.BranchStack.Panels.IndexOf(BranchPanel);
            // The guard makes this do nothing for the bottom row. For example, with 4 rows, index
            // 3 is left in place.
            if (ThisIndex < this.BranchStack.Panels.Count - 1)
            {
                this.BranchStack.RemovePanel(BranchPanel);
                this.BranchStack.InsertPanel(ThisIndex + 1, BranchPanel);
            }
        }
        /// <summary>
        /// The chosen panel's own state is left alone, so the caller decides whether it ends up
        /// selected or deselected.
        /// </summary>
        internal void SelectBranch(DialogueBranchPanel BranchPanel)
        {
            // deselect select branches that aren't us.
            foreach (var DialogueBranchPanel in this.BranchPanelList)
            {
                if (DialogueBranchPanel != BranchPanel)
                    DialogueBranchPanel.SelectMode(false);
            }
        }
        internal void NavigateBranch(DialogueBranchPanel BranchPanel)
        {
            this.DialoguePanel.Navigate(BranchPanel.PickLink);
        }
        /// <summary>
        /// A null panel ends pick mode. Otherwise the dialogue panel is given the branch's current
        /// link and a callback that stores whichever node is picked into that branch.
        /// </summary>
        internal void PickBranch(DialogueBranchPanel BranchPanel)
        {
            if (BranchPanel == null)
            {
                this.DialoguePanel.PickMode(null, null);
            }
            else
            {
                this.DialoguePanel.PickMode(BranchPanel.PickLink, N => BranchPanel.PickSelect(N));
            }
        }
        /// <summary>
        /// Adds the juncture if the node's sequence lacks it and removes it if present, then pushes
        /// the new set to the dialogue panel so its highlighted junctures stay in step.
        /// </summary>
        internal void ToggleJuncture(Juncture Juncture)
        {
            if (this.Node.Sequence.Junctures.Contains(Juncture))
            {
                this.Node.Sequence.Remove(Juncture);
            }
            else
            {
                this.Node.Sequence.Add(Juncture);
            }
            this.DialoguePanel.SelectJunctures(this.Node.Sequence.Junctures);
        }
        internal Juncture ResolveJuncture(string JunctureTag)
        {
            return this.DialoguePanel.ResolveJuncture(JunctureTag);
        }

        private readonly Inv.Surface Surface;
        private readonly DialoguePanel DialoguePanel;
        private readonly DialogueDocumentPanel DocumentPanel;
        private readonly Inv.Stack BranchStack;
        private readonly Inv.DistinctList<DialogueBranchPanel> BranchPanelList;
        private DialogueNode Node;
    }

    /// <summary>
    /// One branch row: a select button on the left, the branch document in the middle, and on the
    /// right a link button and an edit strip (up, down, delete) that is hidden until the row is
    /// selected.
    /// </summary>
    internal sealed class DialogueBranchPanel : Inv.Panel<Inv.Stack>
    {
        internal DialogueBranchPanel(DialogueNodePanel NodePanel, Inv.Surface Surface)
        {
            this.NodePanel = NodePanel;
            this.Surface = Surface;

            Base = Surface.NewVerticalStack();
            Base.Background.In(Theme.BackgroundColour);

            var Dock = Surface.NewHorizontalDock();
            Base.AddPanel(Dock);

            this.SelectButton = new DialogueIconButton(Surface);
            Dock.AddHeader(this.SelectButton);
            this.SelectButton.Size.Set(52);
            this.SelectButton.Background.In(Theme.BackgroundColour);
            this.SelectButton.Image = Resources.Images.DialoguePoint128x128;
            // Toggles this row's edit strip based on whether it is visible now, then collapses the
            // strip on every other row.
            this.SelectButton.SingleTapEvent += () =>
            {
                SelectMode(!this.EditStack.Visibility.Get());

                NodePanel.SelectBranch(this);
            };
            
            this.LinkButton = new DialogueNodeButton(Surface);
            this.LinkButton.Margin.Set(5, 0, 5, 0);
            Dock.AddFooter(this.LinkButton);
            this.LinkButton.Background.In(Inv.Colour.DimGray);
            this.LinkButton.SingleTapEvent += () =>
            {
                // A tap starts or cancels picking when there is no link yet, or while any pick is
                // already in progress. Otherwise it jumps to the linked node. A context tap always
                // goes to picking.
                if (this.Branch.Link == null || NodePanel.IsPicking)
                {                    
                    PickBranch();
                }
                else
                {
                    NodePanel.NavigateBranch(this);
                }
            };
            this.LinkButton.ContextTapEvent += () =>
            {
                PickBranch();
            };

            this.EditStack = Surface.NewHorizontalStack();
            Dock.AddFooter(this.EditStack);
            this.EditStack.Visibility.Collapse();
            this.EditStack.Background.In(Inv.Colour.DodgerBlue);

            var BranchUpButton = new DialogueIconButton(Surface);
            EditStack.AddPanel(BranchUpButton);
            BranchUpButton.Size.Set(52);
            BranchUpButton.Background.In(Inv.Colour.DodgerBlue);
            BranchUpButton.Image = Resources.Images.ArrowDropUp;
            // The model branch is moved before the panel. At the top or bottom row the panel stays
            // put; whether the model moves then depends on DialogueBranch.MoveUp.
            BranchUpButton.SingleTapEvent += () => { this.Branch.MoveUp(); NodePanel.MoveUpBranch(this); };

            var BranchDownButton = new DialogueIconButton(Surface);
            EditStack.AddPanel(BranchDownButton);
            BranchDownButton.Size.Set(52);
            BranchDownButton.Background.In(Inv.Colour.DodgerBlue);
            BranchDownButton.Image = Resources.Images.ArrowDropDown;
            BranchDownButton.SingleTapEvent += () => { this.Branch.MoveDown(); NodePanel.MoveDownBranch(this); };

            this.DeleteButton = new DialogueIconButton(Surface);
            EditStack.AddPanel(this.DeleteButton);
            this.DeleteButton.Size.Set(52);
            this.DeleteButton.Image = Resources.Images.CrossWhite96x96;
            // Delete takes two taps: the first turns the button the negative colour, and the
            // second removes the branch from the model and from the node panel. Selecting the row
            // again resets the colour to DodgerBlue, which takes it back to needing two taps.
            this.DeleteButton.SingleTapEvent += () =>
            {
                if (this.DeleteButton.Background.Colour != Theme.NegativeActionColour)
                {
                    this.DeleteButton.Background.In(Theme.NegativeActionColour);
                }
                else
                {
                    this.Branch.Remove();
                    NodePanel.RemoveBranch(this);
                }
            };

            // The branch document is given the node panel rather than this row, so it reaches the
            // node's juncture and pick helpers.
            this.DocumentPanel = new DialogueDocumentPanel(NodePanel, Surface);
            Dock.AddClient(this.DocumentPanel);
        }

        /// <summary>
        /// Must be called before any button is used, because every handler reads the stored Branch.
        /// </summary>
        public void Refresh(DialogueBranch Branch)
        {
            this.Branch = Branch;
            this.DocumentPanel.Refresh(Branch.Document);
            this.LinkButton.Refresh(Branch.Link);
        }
        internal DialogueNode PickLink => this.Branch.Link;

        /// <summary>
        /// The link button's DodgerBlue background marks that this row started picking, so a second
        /// call cancels pick mode instead of starting it again. PickSelect sets the colour back to
        /// DimGray once a node is chosen.
        /// </summary>
        internal void PickBranch()
        {
            if (this.LinkButton.Background.Colour == Inv.Colour.DodgerBlue)
            {
                this.NodePanel.PickBranch(null);
            }
            else
            {
                this.LinkButton.Background.In(Inv.Colour.DodgerBlue);
                this.NodePanel.PickBranch(this);
            }
        }
        /// <summary>
        /// Called back by the dialogue panel with the picked node. It stores the node as the branch
        /// link and shows the new index and tooltip.
        /// </summary>
        internal void PickSelect(DialogueNode Link)
        {
            this.Branch.Link = Link;
            LinkButton.Background.In(Inv.Colour.DimGray);
            LinkButton.Refresh(this.Branch.Link);
        }
        /// <summary>
        /// Deselecting does not reset the delete button's colour, because the strip holding it is
        /// collapsed anyway.
        /// </summary>
        internal void SelectMode(bool Selected)
        {
            if (Selected)
            {
                this.EditStack.Visibility.Show();
                this.SelectButton.Background.In(Inv.Colour.DodgerBlue);
                this.DeleteButton.Background.In(Inv.Colour.DodgerBlue);
            }
            else
            {
                this.EditStack.Visibility.Collapse();
                this.SelectButton.Background.In(Theme.BackgroundColour);
            }
        }
        internal void EditModeFirstFragment()
        {
            this.DocumentPanel.EditMode();
        }

        private readonly Inv.Surface Surface;
        private readonly DialogueNodePanel NodePanel;
        private readonly DialogueDocumentPanel DocumentPanel;
        private readonly DialogueNodeButton LinkButton;
        private readonly Inv.Stack EditStack;
        private readonly DialogueIconButton SelectButton;
        private readonly DialogueIconButton DeleteButton;
        private DialogueBranch Branch;
    }

    /// <summary>
    /// Flat, focusable button showing a dialogue's tag in a single line, left aligned.
    /// </summary>
    internal sealed class DialogueButton : Inv.Panel<Inv.Button>
    {
        internal DialogueButton(Inv.Surface Surface)
        {
            Base = Surface.NewFlatButton();
            Base.IsFocusable = true;

            this.Label = Surface.NewLabel();
            Base.Content = this.Label;
            this.Label.Font.Massive().In(Inv.Colour.White);
            this.Label.Margin.Set(10);
            this.Label.Justify.Left();
            this.Label.LineWrapping = false;
        }

        public Inv.Background Background => Base.Background;
        public Inv.Margin Margin => Base.Margin;
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }
        public event Action ContextTapEvent
        {
            add => Base.ContextTapEvent += value;
            remove => Base.ContextTapEvent -= value;
        }
        public bool IsEnabled
        {
            get => Base.IsEnabled;
            set => Base.IsEnabled = value;
        }

        /// <summary>
        /// A null dialogue, or a null tag, shows an empty label.
        /// </summary>
        public void Refresh(Dialogue Dialogue)
        {
            this.Label.Text = Dialogue?.Tag ?? "";
        }

        private readonly Inv.Label Label;
    }

    /// <summary>
    /// Round 48-unit button that shows a linked node's index and, as a tooltip, that node's
    /// rendered document.
    /// </summary>
    internal sealed class DialogueNodeButton : Inv.Panel<Inv.Button>
    {
        internal DialogueNodeButton(Inv.Surface Surface)
        {
            Base = Surface.NewFlatButton();

            // A corner radius of 24 on a 48 size makes the button a circle.
            this.Base.Corner.Set(24);
            this.Base.Size.Set(48);

            this.Label = Surface.NewLabel();
            Base.Content = this.Label;
            this.Label.Font.Massive().In(Inv.Colour.White);
            this.Label.Justify.Center();
            this.Label.LineWrapping = false;

            var ToolTipFrame = Surface.NewFrame();
            Base.Tooltip.Content = ToolTipFrame;
            ToolTipFrame.Size.SetWidth(400);
            ToolTipFrame.Padding.Set(10);

            this.TooltipTextBlock = new DialogueTextBlock(Surface);
            ToolTipFrame.Content = this.TooltipTextBlock;
            this.TooltipTextBlock.Font.In(Inv.Colour.White);
        }

        public Inv.Background Background => Base.Background;
        public Inv.Margin Margin => Base.Margin;
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }
        public event Action ContextTapEvent
        {
            add => Base.ContextTapEvent += value;
            remove => Base.ContextTapEvent -= value;
        }
        public bool IsEnabled
        {
            get => Base.IsEnabled;
            set => Base.IsEnabled = value;
        }

        public void Refresh(DialogueNode DialogueNode)
        {
            // A null node shows "-" with the text "no link selected". Otherwise it shows the node
            // index and its evaluated markdown, with null turned into "" because AddMarkdownText
            // calls Contains on its argument.
            this.Label.Text = DialogueNode == null ? "-" : DialogueNode.Index.ToString();
            this.TooltipTextBlock.Clear();
            this.TooltipTextBlock.AddMarkdownText(DialogueNode == null ? "no link selected" : DialogueNode.Document.EvaluateMarkdownText() ?? "");
        }

        private readonly Inv.Label Label;
        private readonly DialogueTextBlock TooltipTextBlock;
    }

    /// <summary>
    /// Wrapping text block that builds styled runs from plain or lightly marked-up text.
    /// </summary>
    internal sealed class DialogueTextBlock : Inv.Panel<Inv.Block>
    {
        internal DialogueTextBlock(Inv.Surface Surface)
        {
            Base = Surface.NewBlock();

            this.Base.Font.Massive();

            Base.LineWrapping = true;
        }

        public Inv.Font Font => Base.Font;
        public Inv.Margin Margin => Base.Margin;
        public bool IsEmpty => Base.Spans.Count == 0;

        public void Clear()
        {
            Base.RemoveSpans();
        }
        /// <summary>
        /// Tag text is coloured yellow so it stands apart from body text.
        /// </summary>
        public void AddTagText(string Text)
        {
            Base.AddRun(Text).Font.In(Inv.Colour.Yellow);
        }
        public void AddMarkdownText(string Text)
        {
            // Text with none of the three markup characters becomes one plain run. Otherwise each
            // character is scanned, and text builds up in StringBuilder until a style change
            // flushes it as a run.
            if (Text.Contains('*') || Text.Contains('|') || Text.Contains('{'))
            {
                var StringBuilder = new System.Text.StringBuilder();

                var ItalicsCount = 0;
                var Italics = false;
                var Bold = false;
                var Variable = false;

                // Flushes the pending text as a single run using the current bold, italic and
                // variable state. It does nothing when no text is pending, so a style change at
                // the start adds no empty run.
                void CompleteRun()
                {
                    if (StringBuilder.Length > 0)
                    {
                        var BlockSpan = Base.AddRun(StringBuilder.ToString());
                        BlockSpan.Font.IsBold = Bold;
                        BlockSpan.Font.IsItalics = Italics;
                        if (Variable)
                            BlockSpan.Font.In(Inv.Colour.HotPink); // tag-like colour to indicate variable.
                        StringBuilder.Clear();
                    }
                }

                foreach (var Token in Text)
                {
                    switch (Token)
                    {
                        // A '|' ends the current run and starts a new line. It is not included in
                        // the text.
                        case '|':
                            CompleteRun();
                            this.Base.AddBreak();
                            break;
                        // '{' opens a variable, and everything up to the matching '}' becomes one
                        // hot-pink run with both braces kept. A '{' inside a variable, or a '}'
                        // outside one, falls through to the default case as plain text.
                        case '{' when !Variable:
                            CompleteRun();
                            Variable = true;
                            StringBuilder.Append(Token);
                            break;
                        case '}' when Variable:
                            StringBuilder.Append(Token);
                            CompleteRun();
                            Variable = false;
                            break;
                        // A pair of stars toggles bold at once. A single star is only counted, and
                        // the next plain character toggles italics. For "a*b*", "a" is plain and
                        // "b" is italic; a trailing lone star does nothing.
                        case '*':
                            if (ItalicsCount == 1)
                            {
                                CompleteRun();
                                Bold = !Bold;
                                ItalicsCount = 0;
                            }
                            else
                            {
                                ItalicsCount++;
                            }
                            break;
                        default:
                        {
                            // A pending single star toggles italics here, before this character is
                            // added, so the character starts the new style.
                            if (ItalicsCount > 0)
                            {
                                CompleteRun();
                                Italics = !Italics;
                                ItalicsCount = 0;
                            }
                            StringBuilder.Append(Token);
                            break;
                        }
                    }
                }

                // Flushes whatever text is left after the last character.
                CompleteRun();
            }
            else
            {
                Base.AddRun(Text);
            }
        }
        public void AddLineBreak()
        {
            this.Base.AddBreak();
        }
    }

    /// <summary>
    /// Flat button that shows a centred image with a margin of 10, and exposes the size, corner and
    /// alignment of the button itself.
    /// </summary>
    internal sealed class DialogueIconButton : Inv.Panel<Inv.Button>
    {
        internal DialogueIconButton(Inv.Surface Surface)
        {
            Base = Surface.NewFlatButton();

            this.Graphic = Surface.NewGraphic();
            Base.Content = this.Graphic;
            this.Graphic.Margin.Set(10);
            this.Graphic.Alignment.Center();
        }

        public Inv.Background Background => Base.Background;
        /// <summary>
        /// 'new' hides the base panel's Alignment so callers align the button, not the image inside
        /// it.
        /// </summary>
        public new Inv.Alignment Alignment => Base.Alignment;
        public Inv.Size Size => Base.Size;
        public Inv.Corner Corner => Base.Corner;
        public Inv.Image Image
        {
            get => Graphic.Image;
            set => Graphic.Image = value;
        }
        public bool IsEnabled
        {
            get => Base.IsEnabled;
            set => Base.IsEnabled = value;
        }

        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }

        public event Action ContextTapEvent
        {
            add => Base.ContextTapEvent += value;
            remove => Base.ContextTapEvent -= value;
        }

        private readonly Inv.Graphic Graphic;
    }

    /// <summary>
    /// Fixed-size button for a juncture, labelled with its tag, with a 5-unit bottom border that
    /// turns yellow once the juncture has happened.
    /// </summary>
    internal sealed class JunctureButton : Inv.Panel<Inv.Button>
    {
        internal JunctureButton(Inv.Surface Surface)
        {
            Base = Surface.NewFlatButton();
            Base.Size.Set(132, 44); // width based on localstore store-screenshot minimum.
            Base.Corner.Set(10);
            Base.Margin.Set(0, 0, 10, 10);
            Base.Border.Set(0, 0, 0, 5);

            this.Label = Surface.NewLabel();
            Base.Content = this.Label;
            this.Label.Font.Massive().In(Inv.Colour.White);
            this.Label.Justify.Center();
            this.Label.LineWrapping = false;
        }

        public Inv.Visibility Visibility => Base.Visibility;
        public Inv.Background Background => Base.Background;
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }
        public event Action ContextTapEvent
        {
            add => Base.ContextTapEvent += value;
            remove => Base.ContextTapEvent -= value;
        }

        public void Refresh(Juncture Juncture)
        {
            this.Label.Text = Juncture.Tag;
            this.Base.Border.In(Juncture.Happened ? Inv.Colour.Yellow : Inv.Colour.Transparent);
        }

        private readonly Inv.Label Label;
    }

    /// <summary>
    /// Immutable pair of an image and a tint that compares by value on both fields.
    /// </summary>
    internal readonly struct GlyphConversion
    {
        public readonly Inv.Colour Tint;
        public readonly Inv.Image Image;

        internal GlyphConversion(Inv.Image Image, Inv.Colour Tint)
        {
            this.Image = Image;
            this.Tint = Tint;
        }

        public override bool Equals(object obj)
        {
            return obj is GlyphConversion conversion && conversion.Tint == this.Tint && conversion.Image == this.Image;
        }
        public override int GetHashCode()
        {
            // '^' binds tighter than '??', so a null Tint makes the whole hash 0 whatever the
            // image is. Values with equal Tint and Image still hash alike.
            return this.Image.GetHashCode() ^ this.Tint?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Gives a file and a packaged asset the same interface by storing each one's Exists and Open
    /// methods as delegates, along with its path text.
    /// </summary>
    internal sealed class DynamicAsset
    {
        internal DynamicAsset(Inv.File File)
        {
            this.Path = File.ToString();
            this.ExistsFunc = File.Exists;
            this.OpenFunc = File.Open;
        }
        internal DynamicAsset(Inv.Asset Asset)
        {
            this.Path = Asset.ToString();
            this.ExistsFunc = Asset.Exists;
            this.OpenFunc = Asset.Open;
        }

        public bool Exists() => ExistsFunc();
        public System.IO.Stream Open() => OpenFunc();

        /// <summary>
        /// A seekable stream is read straight into an array sized from its Length. Otherwise it is
        /// copied into a memory stream, whose contents become the result. The source stream is
        /// disposed in both cases.
        /// </summary>
        public byte[] LoadByteArray()
        {
            using var Stream = Open();
            if (Stream.CanSeek)
            {
                var Result = new byte[Stream.Length];
                Stream.ReadByteArray(Result, null);

                return Result;
            }
            else
            {
                using var NewStream = new System.IO.MemoryStream();
                Stream.CopyTo(NewStream);
                return NewStream.ToArray();
            }
        }

        public override string ToString()
        {
            return Path;
        }

        private readonly string Path;
        private readonly Func<bool> ExistsFunc;
        private readonly Func<System.IO.Stream> OpenFunc;
    }
}
