/*
 * Shows a single Dialogue in a CustomQuery overlay. The DialoguePanel is created on the first Edit
 * and reused after that. Visibility and the show and hide events pass straight through to the
 * underlying query.
 */
namespace Pathos
{
    using Inv.Support;

    /// <summary>
    /// Represents a dialogue query.
    /// </summary>
    internal sealed class DialogueQuery : Inv.Panel<CustomQuery>
    {
        private readonly Inv.Surface Surface;

        private DialoguePanel DialoguePanel;

        public DialogueQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Surface = Surface;

            this.Base = new CustomQuery(Surface);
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

        public void Edit(Dialogue Dialogue)
        {
            // The panel is built only on the first Edit, and later calls only refresh its content.
            // Arrange runs here for that first layout. It is not hooked to any surface event in
            // this class, so later width updates depend on outside calls.
            if (DialoguePanel == null)
            {
                this.DialoguePanel = new DialoguePanel(Surface);
                this.Base.Content = DialoguePanel;

                Arrange();
            }

            this.DialoguePanel.Refresh(Dialogue);

            this.Base.Show();
        }
        public void Cancel()
        {
            Base.Hide();
        }

        internal void Arrange()
        {
            // Before the first Edit there is no panel to size. The width is capped at 800, so a
            // 1200-wide window gives 800 and a 600-wide window gives 600.
            if (DialoguePanel != null)
                DialoguePanel.Size.SetMaximumWidth(System.Math.Min(800, Surface.Window.Width));
        }
    }
}
