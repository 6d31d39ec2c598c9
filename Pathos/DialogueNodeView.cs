/*
 * Shows a vertical list of buttons, one per dialogue node, under a round green add button, and
 * reports taps through SelectEvent. The owning DialoguePanel rebuilds the list with RemoveNodes
 * followed by AddNode calls, and marks the current node with SelectNode. A null node may be added
 * as an entry. It is tracked in its own field because a dictionary key cannot be null. The add
 * button asks the panel to create a node, then raises SelectEvent with the node the panel has just
 * navigated to.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
    internal sealed class DialogueNodeView : Inv.Panel<Inv.Dock>
    {
        public event Action<DialogueNode> SelectEvent;

        internal DialogueNodeView(DialoguePanel DialoguePanel, Inv.Surface Surface)
        {
            this.Surface = Surface;
            this.DialoguePanel = DialoguePanel;
            NodeButtonDictionary = new Dictionary<DialogueNode, DialogueNodeButton>();

            Base = Surface.NewVerticalDock();
            Base.Background.In(Inv.Colour.DimGray);

            var AddIconButton = new DialogueIconButton(Surface);
            Base.AddHeader(AddIconButton);
            AddIconButton.Alignment.Center();
            AddIconButton.Size.Set(48);
            AddIconButton.Corner.Set(24);
            AddIconButton.Background.In(Inv.Colour.ForestGreen);
            AddIconButton.Image = Resources.Images.PlusWhite48x48;
            AddIconButton.SingleTapEvent += () =>
            {
                // NewNode has already navigated to the new node, so NavigateNode below is that new
                // node.
                DialoguePanel.NewNode();

                SelectEvent?.Invoke(DialoguePanel.NavigateNode);
            };

            var NodeScroll = Surface.NewVerticalScroll();
            Base.AddClient(NodeScroll);

            NodeStack = Surface.NewVerticalStack();
            NodeScroll.Content = NodeStack;
            NodeStack.Padding.Set(0, 10, 0, 0);
        }

        public Inv.Visibility Visibility => Base.Visibility;

        internal void RemoveNodes()
        {
            NodeStack.RemovePanels();
            NodeButtonDictionary.Clear();
        }

        internal void AddNode(DialogueNode Node)
        {
            var NodeButton = new DialogueNodeButton(Surface);
            NodeButton.Margin.Set(10, 0, 10, 10);
            // Each button captures its own node, so a tap reports exactly that node, null
            // included.
            NodeButton.SingleTapEvent += () => SelectEvent?.Invoke(Node);

            NodeStack.AddPanel(NodeButton);
            NodeButton.Refresh(Node);

            // Only a non-null node can go in the dictionary. Adding the same non-null node twice
            // makes Dictionary.Add throw.
            if (Node == null)
            {
                NullNodeButton = NodeButton;
            }
            else
            {
                NodeButtonDictionary.Add(Node, NodeButton);
            }
        }

        /// <summary>
        /// The button whose node equals SelectedNode turns DodgerBlue and every other button gets
        /// the theme background. Passing null highlights the null entry, if this view has one.
        /// </summary>
        internal void SelectNode(DialogueNode SelectedNode)
        {
            if (NullNodeButton != null)
            {
                NullNodeButton.Background.In(SelectedNode == null ? Inv.Colour.DodgerBlue : Theme.BackgroundColour);
            }

            foreach (var KeyPair in NodeButtonDictionary)
            {
                var Node = KeyPair.Key;
                KeyPair.Value.Background.In(SelectedNode == Node ? Inv.Colour.DodgerBlue : Theme.BackgroundColour);
            }
        }

        private readonly Inv.Surface Surface;
        private readonly DialoguePanel DialoguePanel;
        private readonly Inv.Stack NodeStack;
        private readonly Dictionary<DialogueNode, DialogueNodeButton> NodeButtonDictionary;
        /// <summary>
        /// Set only when AddNode receives null; it stays null in a view that never gets a null
        /// entry.
        /// </summary>
        private DialogueNodeButton NullNodeButton;
    }
}
