/*
 * Drives a single status icon bound to one quick-action slot. A single tap or a context tap both
 * go to the stage's quick-action handler for that slot, with the context tap passing true. Refresh
 * rebuilds the glyph, colour and text from the player's current selection for the slot, while Stop
 * overrides them with a stop display. Compose forwards layout sizing to the underlying icon.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace Pathos
{
    internal sealed class QuickIcon : Inv.Panel<StatusIcon>
    {
        internal QuickIcon(StagePanel Stage, Inv.Surface Surface, QuickOrientation Orientation)
        {
            this.Stage = Stage;
            this.Orientation = Orientation;

            this.Base = new StatusIcon(Surface);
            this.Base.SingleTapEvent += () =>
            {
                Stage.ActionQuick(Orientation, false);
            };
            this.Base.ContextTapEvent += () =>
            {
                Stage.ActionQuick(Orientation, true);
            };
            this.Base.Colour = Inv.Colour.DimGray;
        }

        public QuickOrientation Orientation { get; }

        public void Stop()
        {
            this.Base.Image = Theme.GetImage(this.Stage.Shell.Manifest.Glyphs.Quicks.stop.Glyph);
            this.Base.Colour = Inv.Colour.DimGray;
            this.Base.Text = Literal.STOP;

            this.Base.Tooltip.Set(this.Base.Text);
        }
        public void Refresh()
        {
            // Glyph, colour and text all come from the stage helpers, so this icon shows exactly
            // what the stage derives for the same selection.
            var quickSelect = this.Stage.Player.Prime.GetSelect(this.Orientation);
            var quickAction = quickSelect.Action;
            // The tooltip number is the slot's ordinal plus one, with the tenth slot shown as 0:
            // ordinal 0 gives "1", and ordinal 9 gives 10, which becomes "0".
            var quickNumber = (int)this.Orientation + 1;
            if (quickNumber == 10)
                quickNumber = 0;

            this.Base.Image = Theme.GetImage(this.Stage.GetQuickGlyph(quickSelect, quickAction, true));
            this.Base.Colour = this.Stage.GetQuickColour(quickAction, true);
            this.Base.Text = this.Stage.GetQuickText(quickSelect, quickAction, true);

            this.Base.Tooltip.Set(quickNumber + ": " + this.Base.Text);
        }
        internal void Compose(int IconSize, int IconGap)
        {
            this.Base.Compose(IconSize, IconGap);
        }

        private readonly StagePanel Stage;
    }
}
