/*
 * A focusable flat button holding a dock with a check mark label in front and the caption filling
 * the rest. The checked state is not stored apart: the mark label's text is the state, "[X]" when
 * on and "[ ]" when off. Tapping does not toggle it, so a SingleTapEvent handler has to set
 * IsChecked itself.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// A caption with a check mark in front that shows whether the option it names is on.
    /// </summary>
    internal sealed class CheckButton : Inv.Panel<Inv.Button>
    {
        public CheckButton(Shell Shell, Inv.Surface Surface)
        {
            this.Base = Surface.NewFlatButton();
            Base.IsFocusable = true;
            Base.Margin.Set(0, 0, 0, 5);

            var Dock = Surface.NewHorizontalDock();
            Base.Content = Dock;

            this.CheckLabel = Surface.NewLabel();
            Dock.AddHeader(CheckLabel);
            CheckLabel.Padding.Set(10);
            CheckLabel.Font.Large().In(Inv.Colour.White);

            this.Label = Surface.NewLabel();
            Dock.AddClient(Label);
            Label.Padding.Set(0, 10, 10, 10);
            Label.Font.Large().In(Inv.Colour.White);

            // Gives the mark label its unchecked text from the start; without it the label would
            // show no mark at all.
            this.IsChecked = false;
        }

        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }
        public bool IsChecked
        {
            // Any text other than CheckedText reads as unchecked.
            get => CheckLabel.Text == CheckedText;
            set => CheckLabel.Text = value ? CheckedText : "[ ]";
        }
        public Inv.Visibility Visibility => Base.Visibility;
        public event Action SingleTapEvent
        {
            add => Base.SingleTapEvent += value;
            remove => Base.SingleTapEvent -= value;
        }

        private const string CheckedText = "[X]";
        private readonly Inv.Label CheckLabel;
        private readonly Inv.Label Label;
    }
}
