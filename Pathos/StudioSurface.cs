using System.IO;
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// The quest studio: the quest's world on the board, its dialogues, a property set and a palette of volatiles to choose from.
    /// A press on the board selects a square: a picked volatile is spilled there, and its character is given the picked
    /// dialogue and properties.
    /// </summary>
    internal sealed class StudioSurface : ActionSurface
    {
        public StudioSurface(Shell Shell)
            : base(Shell)
        {
            var Dock = Surface.NewVerticalDock();
            Layers.AddPanel(Dock);

            var Toolbar = Surface.NewHorizontalStack();
            Dock.AddHeader(Toolbar);
            Toolbar.AddPanel(NewCaptionButton(Literal.DIALOGUE, Inv.Colour.DarkSlateBlue, () => DialoguePicker.Show(Dialogue =>
            {
                if (SelectSquare?.Character != null)
                    Generator.AssignDialogue(SelectSquare.Character, Dialogue);
                DialogueQuery.Edit(Dialogue);
            })));
            Toolbar.AddPanel(NewCaptionButton(Literal.PROPERTIES, Inv.Colour.DarkSlateBlue, PickProperties));

            this.VolatilePalette = new VolatilePalette(Shell, Surface);
            Dock.AddFooter(VolatilePalette);
            VolatilePalette.Size.SetHeight(120);
            VolatilePalette.SelectEvent += (Volatile) =>
            {
                VolatilePalette.Caption = "VOLATILES: " + Translation.GetName(Volatile);
                if (SelectSquare != null && Generator.CanPlaceSpill(SelectSquare))
                {
                    Generator.PlaceSpill(SelectSquare, Volatile, Clock.Forever);
                    Board.View(Board.ViewSquare);
                }
            };
            VolatilePalette.ContextEvent += (Volatile) => ShowMessage(Translation.GetName(Volatile), Volatile.Name);

            this.Board = new BoardPanel(Shell, Surface);
            Dock.AddClient(Board);
            Board.SelectEvent += (Square) => this.SelectSquare = Square;

            this.DialoguePicker = new DialoguePicker(this, Surface);
            Layers.AddPanel(DialoguePicker);
            this.DialogueQuery = new DialogueQuery(Shell, Surface);
            Layers.AddPanel(DialogueQuery);
            this.PropertyPicker = new PropertyPicker(Shell, this, Surface);
            Layers.AddPanel(PropertyPicker);
            this.HelpPanel = new HelpQuery(Shell, Surface);
            Layers.AddPanel(HelpPanel);

            Surface.ArrangeEvent += () => DialogueQuery.Arrange();
        }

        public Quest Quest { get; private set; }
        public Manifest Manifest => Shell.Manifest;
        public HelpQuery HelpPanel { get; }
        public override BoardPanel BoardPanel => Board;

        /// <summary>
        /// Opens a new quest on the world the chosen quest's generation builds (an empty world when none is chosen).
        /// </summary>
        public void Start()
        {
            var Engine = new Engine(Manifest);
            this.Generator = Engine.Generator;
            var Generation = Shell.FindGeneration(Shell.Game.Settings.QuestHandle);
            if (Generation != null && Generation.IsGenerate())
                Generation.Execute(Engine.Generator);
            this.Quest = new Quest() { Name = "quest", World = Engine.Adventure.World };
            this.PropertyArray = new Property[0];
            this.SelectSquare = null;
            VolatilePalette.Caption = "VOLATILES";
            VolatilePalette.Compose(Manifest.Volatiles.List);
            Board.View(Quest.World.Start ?? Quest.World.Maps.FirstOrDefault()?[0, 0]);
            Show();
        }
        /// <summary>
        /// Writes the quest as text to its file in the data folder; Announce says so afterwards.
        /// </summary>
        public void Save(bool Announce)
        {
            Save();

            if (Announce)
                ShowMessage(Quest.Name, "Saved.");
        }

        protected override void Save()
        {
            var Writer = new StringWriter();
            new SyntaxWriter(new Inv.Syntax.Writer(Writer), Manifest).WriteQuest(Quest);

            Shell.Game.SaveText(Quest.Name + Shell.QuestExtension, Writer.ToString());
        }

        /// <summary>
        /// With a character on the selected square, the picker starts from its talents and the picked set becomes them.
        /// </summary>
        private void PickProperties()
        {
            var Character = SelectSquare?.Character;
            if (Character == null)
            {
                PropertyPicker.Show(PropertyArray, P => PropertyArray = P);
                return;
            }

            Property[] Talents() => Manifest.Properties.List.Where(Character.AcquiredTalentSet.Contains).ToArray();
            PropertyPicker.Show(Talents(), P =>
            {
                foreach (var Property in Talents().Except(P))
                    Generator.ReleaseTalent(Character, Property);
                Generator.AcquireTalent(Character, P);
            });
        }

        private readonly BoardPanel Board;
        private readonly VolatilePalette VolatilePalette;
        private readonly DialoguePicker DialoguePicker;
        private readonly DialogueQuery DialogueQuery;
        private readonly PropertyPicker PropertyPicker;
        private Property[] PropertyArray;
        private Generator Generator;
        private Square SelectSquare;
    }
}
