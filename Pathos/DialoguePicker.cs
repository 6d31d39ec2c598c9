/*
 * Wraps a DialogueSelect in a shaded CustomQuery so a caller can choose a dialogue from the
 * current quest's world. Show stores the caller's callback, reloads the list and opens the query.
 * Choosing a dialogue runs the callback and hides the query. The callback is dropped on every
 * hide, so closing without a choice never runs it, and each Show must supply a new one.
 */
using Inv.Support;
using System;

namespace Pathos
{
    internal sealed class DialoguePicker : Inv.Panel<CustomQuery>
    {
        public bool IsVisible => Base.IsVisible;

        public event Action ShowEvent;
        public event Action HideEvent;

        public DialoguePicker(StudioSurface Studio, Inv.Surface Surface)
        {
            this.Studio = Studio;

            Base = new CustomQuery(Surface)
            {
                IsShaded = true,
            };

            DialogueSelect = new DialogueSelect(Surface);

            Base.Content = DialogueSelect;

            DialogueSelect.SelectEvent += (Dialogue) =>
            {
                // The callback runs before Hide, because the hide handler clears it.
                SelectAction?.Invoke(Dialogue);

                Base.Hide();
            };

            Base.ShowEvent += () => ShowEvent?.Invoke();
            Base.HideEvent += () =>
            {
                HideEvent?.Invoke();

                SelectAction = null;
            };
        }

        public void Show(Action<Dialogue> SelectAction)
        {
            this.SelectAction = SelectAction;

            DialogueSelect.Refresh(Studio.Quest.World);

            Base.Show();
        }

        public void Hide()
        {
            Base.Hide();
        }

        private readonly StudioSurface Studio;
        private readonly DialogueSelect DialogueSelect;
        private Action<Dialogue> SelectAction;
    }
}
