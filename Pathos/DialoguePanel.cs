/*
 * Edits one Dialogue. The panel holds two node lists (one for browsing, one for picking, only one
 * visible at a time), a header with root, back and forward buttons and the node's identity, the
 * active node panel, and a wrap of juncture buttons. Refresh rebuilds both lists and the juncture
 * buttons from the dialogue and its world, then resets navigation to the root. It must run before
 * any navigation, because the Navigate methods read the Dialogue field. Navigation keeps a
 * browser-style history in NavigateList, with NavigateIndex as the cursor. PickMode swaps the
 * browse list for the pick list and holds a callback that PickSelect completes.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class DialoguePanel : Inv.Panel<Inv.Dock>
    {
        public Inv.Size Size => Base.Size;

        internal DialoguePanel(Inv.Surface Surface)
        {
            this.Surface = Surface;

            JunctureButtonDictionary = new Dictionary<Juncture, JunctureButton>();
            NavigateList = new List<DialogueNode>();

            Base = Surface.NewHorizontalDock();
            Base.Background.In(Theme.PanelColour);
            Base.Border.Set(1).In(Theme.BackgroundColour);

            BrowseNodeView = new DialogueNodeView(this, Surface);
            Base.AddHeader(BrowseNodeView);
            BrowseNodeView.Visibility.Show();
            BrowseNodeView.SelectEvent += (Node) => Navigate(Node);

            PickNodeView = new DialogueNodeView(this, Surface);
            Base.AddFooter(PickNodeView);
            PickNodeView.Visibility.Collapse();
            PickNodeView.SelectEvent += (Node) => PickSelect(Node);

            var NodeDock = Surface.NewVerticalDock();
            Base.AddClient(NodeDock);

            var HeadDock = Surface.NewHorizontalDock();
            NodeDock.AddHeader(HeadDock);
            HeadDock.Background.In(Theme.PanelColour);

            RootButton = new DialogueIconButton(Surface);
            HeadDock.AddHeader(RootButton);
            RootButton.Size.Set(48);
            RootButton.Background.In(Theme.PanelColour);
            RootButton.Image = Resources.Images.DialogueRoot;
            RootButton.SingleTapEvent += () => NavigateRoot();

            BackButton = new DialogueIconButton(Surface);
            HeadDock.AddHeader(BackButton);
            BackButton.Size.Set(48);
            BackButton.Background.In(Theme.PanelColour);
            BackButton.Image = Resources.Images.ArrowBack;
            BackButton.SingleTapEvent += () => NavigateBack();

            ForwardButton = new DialogueIconButton(Surface);
            HeadDock.AddHeader(ForwardButton);
            ForwardButton.Size.Set(48);
            ForwardButton.Background.In(Theme.PanelColour);
            ForwardButton.Image = Resources.Images.ArrowForward;
            ForwardButton.SingleTapEvent += () => NavigateForward();

            IdentityLabel = Surface.NewLabel();
            HeadDock.AddFooter(IdentityLabel);
            IdentityLabel.Font.Massive().In(Inv.Colour.Yellow);
            IdentityLabel.Margin.Set(0, 0, 10, 0);
            IdentityLabel.LineWrapping = false;

            var NodeScroll = Surface.NewVerticalScroll();
            NodeDock.AddClient(NodeScroll);

            ActiveNodePanel = new DialogueNodePanel(this, Surface);
            NodeScroll.Content = ActiveNodePanel;

            JunctureWrap = Surface.NewHorizontalWrap();
            NodeDock.AddFooter(JunctureWrap);
            JunctureWrap.Background.In(Theme.BackgroundColour);
            JunctureWrap.Padding.Set(10, 10, 0, 0);
        }
        public void Refresh(Dialogue Dialogue)
        {
            this.Dialogue = Dialogue;

            BrowseNodeView.RemoveNodes();
            PickNodeView.RemoveNodes();
            // The pick list starts with a null entry so the user can pick no node at all.
            PickNodeView.AddNode(null);

            foreach (var Node in Dialogue.Nodes)
            {
                BrowseNodeView.AddNode(Node);
                PickNodeView.AddNode(Node);
            }

            JunctureButtonDictionary.Clear();
            JunctureWrap.RemovePanels();

            foreach (var Juncture in Dialogue.World.Junctures)
            {
                AddJuncture(Juncture);
            }
            // An empty list paints every juncture button grey.
            SelectJunctures(Array.Empty<Juncture>());

            // Clearing the history before NavigateRoot makes the root the only entry, so back and
            // forward both start disabled.
            NavigateList.Clear();
            NavigateIndex = 0;
            NavigateRoot();
        }

        /// <summary>
        /// Indexes NavigateList directly, so it throws while the list is empty. Navigate checks the
        /// count before reading it.
        /// </summary>
        internal DialogueNode NavigateNode => NavigateList[NavigateIndex];

        internal void NewNode()
        {
            var NewNode = Dialogue.Node();
            // A new node starts with one empty fragment before it is shown and put in edit mode.
            NewNode.Document.Fragment("");
            BrowseNodeView.AddNode(NewNode);
            PickNodeView.AddNode(NewNode);
            Navigate(NewNode);
            ActiveNodePanel.EditModeFirstFragment();
        }

        internal bool IsPicking => PickAction != null;

        /// <summary>
        /// If a pick is already pending, its callback is first completed with the node that pick
        /// started from, so the earlier caller still gets an answer. PickMode(null, null) ends
        /// picking: IsPicking becomes false and the browse list is shown again.
        /// </summary>
        internal void PickMode(DialogueNode Node, Action<DialogueNode> Action)
        {
            if (PickAction != null)
            {
                PickAction(PickNode);

                PickAction = null;
            }

            PickAction = Action;
            PickNode = Node;

            // Highlights the node being picked for, or the null entry when Node is null.
            PickNodeView.SelectNode(Node);

            BrowseNodeView.Visibility.Set(!IsPicking);
            PickNodeView.Visibility.Set(IsPicking);
        }

        internal void PickSelect(DialogueNode Node)
        {
            // The callback is cleared before PickMode runs, so PickMode does not call it a second
            // time with PickNode.
            PickAction?.Invoke(Node);
            PickAction = null;

            PickMode(null, null);
        }

        internal void NavigateRoot()
        {
            Navigate(Dialogue.Root);
        }

        /// <summary>
        /// Moves the cursor without trimming the list, so forward can return to the later entries.
        /// </summary>
        internal void NavigateBack()
        {
            if (NavigateIndex > 0)
            {
                NavigateIndex--;
                NavigateRefresh(NavigateNode);
            }
        }

        internal void NavigateForward()
        {
            if (NavigateIndex < NavigateList.Count - 1)
            {
                NavigateIndex++;
                NavigateRefresh(NavigateNode);
            }
        }

        /// <summary>
        /// Example: history [A, B, C] with the cursor on B (index 1), then Navigate(D). The forward
        /// entries after B are dropped, giving [A, B]. The index becomes 2 and D is appended,
        /// giving [A, B, D]. Navigating to the node already under the cursor does nothing, so
        /// repeated taps add no duplicates.
        /// </summary>
        internal void Navigate(DialogueNode Node)
        {
            if (NavigateIndex < NavigateList.Count && NavigateNode == Node)
                return;

            if (NavigateIndex < NavigateList.Count - 1)
                NavigateList.Truncate(NavigateIndex + 1);

            // Oldest entries are trimmed so the list holds at most 100 before the add and 101
            // after. The index is set after trimming, so it still points at the new last entry.
            while (NavigateList.Count > 100)
                NavigateList.RemoveAt(0);

            NavigateIndex = NavigateList.Count;
            NavigateList.Add(Node);
            NavigateRefresh(Node);
        }

        /// <summary>
        /// Only updates the display. Callers set NavigateIndex first, because the back and forward
        /// states read it.
        /// </summary>
        internal void NavigateRefresh(DialogueNode Node)
        {
            RootButton.IsEnabled = Node != Dialogue.Root;
            BackButton.IsEnabled = NavigateIndex > 0;
            ForwardButton.IsEnabled = NavigateIndex < NavigateList.Count - 1;
            // For example, tag "intro" and node index 3 show as "intro : 3".
            IdentityLabel.Text = Dialogue.Tag + " : " + Node.Index;

            ActiveNodePanel.Refresh(Node);
            BrowseNodeView.SelectNode(Node);
        }

        /// <summary>
        /// A single tap toggles the juncture on the active node. A context tap deletes the juncture
        /// if nothing in the world refers to it; otherwise it flips the juncture's Happened flag.
        /// </summary>
        internal void AddJuncture(Juncture Juncture)
        {
            var JunctureButton = new JunctureButton(Surface);
            JunctureButton.Background.In(Inv.Colour.DimGray);
            JunctureButton.SingleTapEvent += () =>
            {
                ActiveNodePanel.ToggleJuncture(Juncture);
            };
            JunctureButton.ContextTapEvent += () =>
            {
                // Gathers every juncture named by conditionals in the fragments of node and branch
                // documents across all of the world's dialogues, plus the junctures in each node's
                // sequence.
                var UsedSet = Dialogue.World.Dialogues.SelectMany(D => D.Nodes).Select(N => N.Document).Union(Dialogue.World.Dialogues.SelectMany(D => D.Nodes).SelectMany(N => N.Branches).Select(B => B.Document))
                    .SelectMany(D => D.Fragments)
                    .SelectMany(F => F.Conditionals)
                    .Select(C => C.Juncture)
                    .Union(Dialogue.World.Dialogues.SelectMany(D => D.Nodes).SelectMany(N => N.Sequence.Junctures))
                    .ToHashSetX();

                // The world entry, the button and the dictionary entry are removed together, so
                // later SelectJunctures calls never reach a removed button.
                if (!UsedSet.Contains(Juncture))
                {
                    Dialogue.World.RemoveJuncture(Juncture);
                    JunctureWrap.RemovePanel(JunctureButton);
                    JunctureButtonDictionary.Remove(Juncture);
                }
                else
                {
                    Juncture.Happened = !Juncture.Happened;

                    JunctureButton.Refresh(Juncture);
                }
            };
            JunctureButton.Refresh(Juncture);

            JunctureWrap.AddPanel(JunctureButton);
            JunctureButtonDictionary.Add(Juncture, JunctureButton);
        }

        /// <summary>
        /// Each button turns blue if its juncture is in the list and grey otherwise. Contains scans
        /// the list once per button.
        /// </summary>
        internal void SelectJunctures(IReadOnlyList<Juncture> JunctureList)
        {
            foreach (var KeyPair in JunctureButtonDictionary)
            {
                var Juncture = KeyPair.Key;
                KeyPair.Value.Background.In(JunctureList.Contains(Juncture) ? Inv.Colour.DodgerBlue : Inv.Colour.DimGray);
            }
        }

        /// <summary>
        /// Looks the tag up in the world and creates the juncture, with its button, when the lookup
        /// returns null. Either way the caller gets a juncture that has a button.
        /// </summary>
        internal Juncture ResolveJuncture(string JunctureTag)
        {
            var Juncture = Dialogue.World.GetJuncture(JunctureTag);
            if (Juncture == null)
            {
                Juncture = Dialogue.World.AddJuncture(JunctureTag);
                AddJuncture(Juncture);
            }

            return Juncture;
        }

        private readonly Inv.Surface Surface;
        private readonly DialogueNodePanel ActiveNodePanel;
        private readonly DialogueNodeView BrowseNodeView;
        private readonly DialogueNodeView PickNodeView;
        private readonly DialogueIconButton RootButton;
        private readonly DialogueIconButton BackButton;
        private readonly DialogueIconButton ForwardButton;
        private readonly Inv.Label IdentityLabel;
        private readonly List<DialogueNode> NavigateList;
        private readonly Inv.Wrap JunctureWrap;
        private readonly Dictionary<Juncture, JunctureButton> JunctureButtonDictionary;
        private Action<DialogueNode> PickAction;
        private DialogueNode PickNode;
        private int NavigateIndex;
        private Dialogue Dialogue;
    }
}
