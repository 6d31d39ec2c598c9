/*
 * Shows a dialogue document as a vertical stack of tappable fragment rows and lets one fragment be
 * edited in place. Refresh rebuilds every row and stores the document, so it must run before
 * EditMode or any tap. Edit swaps a row for a dock of editors, and confirming writes back to the
 * fragment and calls Refresh again, which discards the dock.
 */
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// The text of a dialogue node or branch, one row per fragment. A tap on a fragment (or EditMode for
    /// the first) edits it: its conditions as juncture tags ("met_king !paid") and its markdown text.
    /// Taps are ignored while a link is being picked.
    /// </summary>
    internal sealed class DialogueDocumentPanel : Inv.Panel<Inv.Stack>
    {
        internal DialogueDocumentPanel(DialogueNodePanel NodePanel, Inv.Surface Surface)
        {
            this.NodePanel = NodePanel;
            this.Surface = Surface;
            this.Base = Surface.NewVerticalStack();
        }

        public void Refresh(DialogueDocument Document)
        {
            this.Document = Document;
            // Clearing first drops every old row, including any open edit dock, so the stack holds
            // one row per fragment in document order.
            Base.RemovePanels();

            foreach (var Fragment in Document.Fragments)
            {
                var Button = Surface.NewFlatButton();
                Base.AddPanel(Button);
                Button.IsFocusable = true;
                Button.SingleTapEvent += () =>
                {
                    // Fragment and Button are fresh for each loop pass, so each handler edits its
                    // own row.
                    if (!NodePanel.IsPicking)
                        Edit(Fragment, Button);
                };

                var TextBlock = new DialogueTextBlock(Surface);
                Button.Content = TextBlock;
                TextBlock.Margin.Set(10);
                TextBlock.Font.In(Inv.Colour.White);
                if (Fragment.Conditionals.Count > 0)
                    TextBlock.AddTagText(Fragment.FormatConditionalText());
                TextBlock.AddMarkdownText(Fragment.MarkdownText);
            }
        }
        public void EditMode()
        {
            // On an empty document nothing happens; otherwise Panels[0] is taken as the first
            // fragment's row, matching the order Refresh builds.
            var Fragment = Document.Fragments.FirstOrDefault();

            if (Fragment != null)
                Edit(Fragment, Base.Panels[0]);
        }

        /// <summary>
        /// Swaps the fragment's row for two edits and a confirm button, which stores both and refreshes.
        /// </summary>
        private void Edit(DialogueFragment Fragment, Inv.Panel Row)
        {
            var Dock = Surface.NewHorizontalDock();
            // Inserting at the row's index before removing it keeps the dock in the row's place.
            Base.InsertPanel(Base.Panels.IndexOf(Row), Dock);
            Base.RemovePanel(Row);

            var ConditionEdit = Surface.NewTextEdit();
            Dock.AddHeader(ConditionEdit);
            ConditionEdit.Size.SetWidth(120);
            // A happened met_king and an unhappened paid give "met_king !paid".
            ConditionEdit.Text = string.Join(" ", Fragment.Conditionals.Select(C => (C.Happened ? "" : "!") + C.Juncture.Tag));

            var TextEdit = Surface.NewTextEdit();
            Dock.AddClient(TextEdit);
            TextEdit.Font.In(Inv.Colour.White);
            TextEdit.Text = Fragment.MarkdownText;

            var ConfirmButton = new DialogueIconButton(Surface);
            Dock.AddFooter(ConfirmButton);
            ConfirmButton.Size.Set(52);
            ConfirmButton.Background.In(Inv.Colour.ForestGreen);
            ConfirmButton.Image = Resources.Images.Check96x96;
            ConfirmButton.SingleTapEvent += () =>
            {
                Fragment.MarkdownText = TextEdit.Text;
                // Old conditionals are dropped so the box fully replaces them; an empty box leaves
                // none, and repeated spaces are skipped.
                Fragment.RemoveConditionals();
                foreach (var Tag in ConditionEdit.Text.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                    Fragment.AddConditional(NodePanel.ResolveJuncture(Tag.TrimStart('!')), !Tag.StartsWith("!"));

                Refresh(Document);
            };

            TextEdit.Focus.Set();
        }

        private readonly DialogueNodePanel NodePanel;
        private readonly Inv.Surface Surface;
        private DialogueDocument Document;
    }
}
