/*
 * Builds a three-by-three grid of buttons, one per compass direction, with a centre HERE button
 * for Direction.None, placed bottom-centre inside a custom query. Ask stores a callback, sets the
 * caption and range text, and shows the query. A button tap passes its direction to Select, which
 * clears the stored callback, hides the query and then invokes the callback once.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// Asks which way: the eight compass buttons round the centre (which answers "here" when allowed).
    /// </summary>
    internal sealed class DirectQuery : Inv.Panel<CustomQuery>
    {
        public DirectQuery(Shell Shell, Inv.Surface Surface)
        {
            this.Base = new CustomQuery(Surface);

            this.Panel = new CustomPanel(Shell, Surface);
            Base.Content = Panel;
            Panel.Alignment.BottomCenter();

            var Table = Surface.NewTable();
            Panel.Content = Table;
            var Columns = new[] { Table.AddStarColumn(1), Table.AddStarColumn(1), Table.AddStarColumn(1) };
            var Rows = new[] { Table.AddStarRow(1), Table.AddStarRow(1), Table.AddStarRow(1) };
            // Rows run north to south and columns west to east, so Layout[Y, X] matches where each
            // button sits on screen.
            var Layout = new[,] { { Direction.Northwest, Direction.North, Direction.Northeast }, { Direction.West, Direction.None, Direction.East }, { Direction.Southwest, Direction.South, Direction.Southeast } };

            for (var Y = 0; Y < 3; Y++)
            {
                for (var X = 0; X < 3; X++)
                {
                    // Declared inside the loop, so each button's tap handler captures its own
                    // direction rather than the last one.
                    var Direction = Layout[Y, X];
                    var Button = new CaptionButton(Shell, Surface);
                    Table.GetCell(Columns[X], Rows[Y]).Content = Button;
                    Button.Text = Direction == Direction.None ? "HERE" : Direction.ToString().ToUpper();
                    Button.Size.Set(96, 48);
                    Button.IsFocusable = true;
                    Button.SingleTapEvent += () => Select(Direction);
                    if (Direction == Direction.None)
                        this.HereButton = Button;
                }
            }
        }

        /// <summary>
        /// The range shows under the title; the action gets the chosen direction once the query hides.
        /// </summary>
        public void Ask(string Title, Dice Range, bool AllowHere, Action<Direction> DirectAction)
        {
            this.DirectAction = DirectAction;
            Panel.Caption = Title;
            // A range equal to Dice.One shows no description text.
            Panel.Description = Range == Dice.One ? null : Range.ToString();
            // Hiding HERE keeps None from being chosen when the caller does not allow it.
            HereButton.Visibility.Set(AllowHere);
            Base.Show();
        }
        public void Hide() => Base.Hide();

        private void Select(Direction Direction)
        {
            // Clearing the callback before invoking it means a second tap finds null and does
            // nothing.
            var Action = DirectAction;
            DirectAction = null;
            Base.Hide();
            Action?.Invoke(Direction);
        }

        private readonly CustomPanel Panel;
        private readonly CaptionButton HereButton;
        private Action<Direction> DirectAction;
    }
}
