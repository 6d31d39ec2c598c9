using System;

namespace Pathos
{
    /// <summary>
    /// A plain button filling the area behind a panel, so a tap beside the panel can dismiss it.
    /// </summary>
    internal sealed class ShadeButton : Inv.Panel<Inv.Button>
    {
        public ShadeButton(Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();
        }

        public Inv.Visibility Visibility => Base.Visibility;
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
    }
}
