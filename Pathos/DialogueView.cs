/*
 * Lists dialogues as buttons in a scrolling stack and tracks one selected dialogue. StartNew adds
 * a text edit for a new dialogue's tag at the end of the stack, and EndNew removes it. IsNew
 * reports whether the edit is in the stack. RemoveDialogues empties the stack, edit included,
 * which also ends any new entry. Focusing the edit clears the selection, so the user is either
 * typing a new tag or has an existing dialogue selected.
 */
using Inv.Support;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class DialogueView : Inv.Panel<Inv.Dock>
    {
        internal DialogueView(Inv.Surface Surface)
        {
            this.Surface = Surface;

            DialogueButtonDictionary = new Dictionary<Dialogue, DialogueButton>();

            Base = Surface.NewVerticalDock();

            var ListScroll = Surface.NewVerticalScroll();
            Base.AddClient(ListScroll);

            DialogueStack = Surface.NewVerticalStack();
            ListScroll.Content = DialogueStack;
            DialogueStack.Padding.Set(0, 10, 0, 0);

            DialogueEdit = Surface.NewTextEdit();
            DialogueEdit.Background.In(Theme.PanelColour);
            DialogueEdit.Border.Set(5);
            DialogueEdit.Font.Massive().In(Inv.Colour.White);
            DialogueEdit.Padding.Set(5);
            DialogueEdit.Margin.Set(0, 0, 0, 10);
            DialogueEdit.Focus.GotEvent += () =>
            {
                DialogueEdit.Border.In(Inv.Colour.DodgerBlue);

                // Clearing the selection here means no list button stays highlighted while a tag
                // is being typed.
                SelectDialogue(null);
            };
            DialogueEdit.Focus.LostEvent += () =>
            {
                DialogueEdit.Border.In(Theme.PanelColour);
            };
        }

        public Inv.Visibility Visibility => Base.Visibility;
        public bool IsNew => DialogueStack.Panels.Contains(DialogueEdit);
        public string NewTag => DialogueEdit.Text;
        /// <summary>
        /// RemoveDialogues leaves this set, so a caller can restore the selection after rebuilding
        /// the list.
        /// </summary>
        public Dialogue SelectedDialogue { get; private set; }

        internal void RemoveDialogues()
        {
            DialogueStack.RemovePanels();
            DialogueButtonDictionary.Clear();
        }

        internal void AddDialogue(Dialogue Dialogue)
        {
            var DialogueButton = new DialogueButton(Surface);
            DialogueButton.Margin.Set(0, 0, 0, 10);
            DialogueButton.SingleTapEvent += () => SelectDialogue(Dialogue);
            DialogueStack.AddPanel(DialogueButton);
            DialogueButton.Refresh(Dialogue);
            DialogueButtonDictionary.Add(Dialogue, DialogueButton);
        }

        internal void StartNew()
        {
            // The guard keeps the edit from being added twice; a repeat call only refocuses it.
            if (!IsNew)
                DialogueStack.AddPanel(DialogueEdit);

            DialogueEdit.Focus.Set();
        }

        internal void EndNew()
        {
            if (IsNew)
                DialogueStack.RemovePanel(DialogueEdit);
        }

        /// <summary>
        /// Passing null, or a dialogue with no button, leaves every button unhighlighted.
        /// </summary>
        internal void SelectDialogue(Dialogue SelectedDialogue)
        {
            this.SelectedDialogue = SelectedDialogue;

            foreach (var KeyPair in DialogueButtonDictionary)
            {
                var Dialogue = KeyPair.Key;
                KeyPair.Value.Background.In(SelectedDialogue == Dialogue ? Inv.Colour.DodgerBlue : Theme.BackgroundColour);
            }
        }

        private readonly Inv.Surface Surface;
        private readonly Inv.Stack DialogueStack;
        private readonly Inv.Edit DialogueEdit;
        private readonly Dictionary<Dialogue, DialogueButton> DialogueButtonDictionary;
    }
}
