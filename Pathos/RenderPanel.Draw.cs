using System;

namespace Pathos
{
    internal sealed partial class RenderPanel
    {
        /// <summary>
        /// Draws now with Action, which replaces the previous one as the render's drawing.
        /// </summary>
        public void Draw(Action<Inv.RenderContract> Action)
        {
            if (this.DrawAction != null)
                this.Render.DrawEvent -= this.DrawAction;

            this.DrawAction = Action;
            this.Render.DrawEvent += Action;
            this.Render.Draw();
        }

        private Action<Inv.RenderContract> DrawAction;
    }
}
