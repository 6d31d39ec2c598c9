/*
 * Shows the world's dialogues in a fixed-width box with a header, a new button and a confirm
 * button, and raises SelectEvent with the chosen dialogue. Refresh must be given a World before
 * the confirm button is used, because the confirm handler reads that field. The new button opens a
 * tag edit in the embedded DialogueView. Confirming then either creates a dialogue with that tag
 * or, if a dialogue with the same tag already exists ignoring case, selects that one.
 */
using Inv.Support;
using System;

namespace Pathos
{
    internal sealed class DialogueSelect : Inv.Panel<Inv.Dock>
    {
        public event Action<Dialogue> SelectEvent;

        internal DialogueSelect(Inv.Surface Surface)
        {
            Base = Surface.NewVerticalDock();
            Base.Alignment.Center();
            Base.Size.SetWidth(300);
            Base.Background.In(Inv.Colour.DimGray);
            Base.Border.Set(1).In(Theme.BackgroundColour);
            Base.Padding.Set(10);

            var DialogueHeader = Surface.NewLabel();
            Base.AddHeader(DialogueHeader);
            DialogueHeader.Margin.Set(0, 0, 0, 10);
            DialogueHeader.Font.Massive().In(Inv.Colour.White);
            DialogueHeader.Text = Literal.DIALOGUE;

            var DialogueNewIconButton = new DialogueIconButton(Surface);
            Base.AddHeader(DialogueNewIconButton);
            DialogueNewIconButton.Alignment.TopLeft();
            DialogueNewIconButton.Size.Set(48);
            DialogueNewIconButton.Background.In(Inv.Colour.ForestGreen);
            DialogueNewIconButton.Image = Resources.Images.PlusWhite48x48;
            DialogueNewIconButton.SingleTapEvent += () =>
            {
                DialogueView.StartNew();
            };

            var DialogueSaveIconButton = new DialogueIconButton(Surface);
            Base.AddFooter(DialogueSaveIconButton);
            DialogueSaveIconButton.Alignment.BottomRight();
            DialogueSaveIconButton.Size.Set(48);
            DialogueSaveIconButton.Background.In(Inv.Colour.DodgerBlue);
            DialogueSaveIconButton.Image = Resources.Images.Check96x96;
            DialogueSaveIconButton.SingleTapEvent += () =>
            {
                // Example: typing "Guard" while "guard" exists selects the existing dialogue and
                // leaves the edit in place. A fresh tag adds a dialogue whose root has one empty
                // fragment, removes the edit, then lists and selects the new dialogue. A blank or
                // whitespace-only tag creates nothing.
                if (DialogueView.IsNew && !string.IsNullOrWhiteSpace(DialogueView.NewTag))
                {
                    var Search = World.Dialogues.Find(D => string.Equals(D.Tag, DialogueView.NewTag, StringComparison.OrdinalIgnoreCase));

                    if (Search != null)
                    {
                        DialogueView.SelectDialogue(Search);
                    }
                    else
                    {
                        var NewDialogue = World.AddDialogue(DialogueView.NewTag);
                        NewDialogue.Root.Document.Fragment("");
                        DialogueView.EndNew();
                        DialogueView.AddDialogue(NewDialogue);
                        DialogueView.SelectDialogue(NewDialogue);
                    }
                }

                // SelectEvent fires only for a selected dialogue that is still in the world.
                // Confirming with nothing selected does nothing.
                if (DialogueView.SelectedDialogue != null && World.Dialogues.Contains(DialogueView.SelectedDialogue))
                    SelectEvent?.Invoke(DialogueView.SelectedDialogue);
            };

            // The button handlers above use this field, but they run only on a tap, after it has
            // been assigned.
            DialogueView = new DialogueView(Surface);
            Base.AddClient(DialogueView);
        }
        public void Refresh(World World)
        {
            this.World = World;

            DialogueView.RemoveDialogues();

            if (World.Dialogues.Count == 0)
            {
                // An empty world opens the new-dialogue edit straight away.
                DialogueView.StartNew();
            }
            else
            {
                foreach (var Dialogue in World.Dialogues)
                    DialogueView.AddDialogue(Dialogue);

                // The buttons were just rebuilt, so the earlier selection is selected again to
                // repaint its highlight.
                if (World.Dialogues.Contains(DialogueView.SelectedDialogue))
                    DialogueView.SelectDialogue(DialogueView.SelectedDialogue);
            }
        }

        private readonly DialogueView DialogueView;
        private World World;
    }
}
