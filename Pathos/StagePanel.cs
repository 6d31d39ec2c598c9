using System;
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    /// <summary>
    /// The adventure in play: the board around the player and the in-game queries over it. The player's
    /// taps and keys become the prime character's decision, which the next frame carries out.
    /// </summary>
    internal sealed class StagePanel : Inv.Panel<Inv.Overlay>
    {
        public StagePanel(Shell Shell, Inv.Surface Surface)
        {
            this.Shell = Shell;
            this.Surface = Surface;

            this.Base = Surface.NewOverlay();

            this.BoardPanel = new BoardPanel(Shell, Surface);
            Base.AddPanel(BoardPanel);
            BoardPanel.SelectEvent += Select;
            this.JournalLabel = Surface.NewLabel();
            Base.AddPanel(JournalLabel);
            JournalLabel.Alignment.BottomCenter();

            this.PersonalQuery = new PersonalQuery(Shell, this, Surface);
            Base.AddPanel(PersonalQuery);
            this.TalkQuery = new TalkQuery(Shell, this, Surface);
            Base.AddPanel(TalkQuery);
            this.CraftQuery = new CraftQuery(Shell, this, Surface);
            Base.AddPanel(CraftQuery);
            this.RaceQuery = new RaceQuery(Shell, Surface);
            Base.AddPanel(RaceQuery);
            this.PresentQuery = new PresentQuery(Shell, this, Surface);
            Base.AddPanel(PresentQuery);
            this.DirectQuery = new DirectQuery(Shell, Surface);
            Base.AddPanel(DirectQuery);
            this.HelpQuery = new HelpQuery(Shell, Surface);
            Base.AddPanel(HelpQuery);

            Surface.ArrangeEvent += Arrange;
            Surface.ComposeEvent += Compose;
        }

        public Shell Shell { get; }
        public Player Player { get; private set; }
        public BoardPanel BoardPanel { get; }
        public DirectQuery DirectQuery { get; }
        public HelpQuery HelpQuery { get; }
        public HelpQuery SubjectQuery => HelpQuery;
        public int ViewWidth => Surface.Window.Width;

        public int EdgeWidth() => Shell.EdgeWidth;
        public void Start(Player Player, string Introduction)
        {
            this.Player = Player;
            this.LastEvent = null;
            JournalLabel.Text = null;
            HideBlockingPanels();
            BoardPanel.View(Player.Prime.Square);

            // The adventure's module is presented with a way to contact its author.
            var Generation = Shell.GetModules().FirstOrDefault(G => G.Handle == Player.Adventure.ModuleHandle && G.Email != null);
            PresentQuery.FeedbackType = Generation != null ? Translation.GetName(Generation.Type) : null;
            PresentQuery.FeedbackName = Generation?.Name;
            PresentQuery.FeedbackEmail = Generation?.Email;
            PresentQuery.Text = Introduction;
            PresentQuery.Show();
        }
        /// <summary>
        /// Nothing in this version repeats the last personal action, so it is not kept.
        /// </summary>
        public void SetLastPersonalAction(LastPersonalAction Action)
        {
        }
        public void HideBlockingPanels()
        {
            TalkQuery.Cancel();
            CraftQuery.Cancel();
            RaceQuery.Cancel();
            PresentQuery.Cancel();
            DirectQuery.Hide();
            HelpQuery.Hide();
        }

        public void ActionWait(bool Rest) => Decide(Player.Prime.Character, Rest ? new RestCommand() : new WaitCommand());
        public void ActionKick(Character Character) => AskDirection(Literal.KICK, Dice.One, D => Decide(Character, new KickCommand(D)));
        public void ActionBlink(Character Character) => AskDirection(Literal.BLINK, Dice.One, D => Decide(Character, new BlinkCommand(D)));
        public void ActionSlide(Character Character) => AskDirection(Literal.SLIDE, Dice.One, D => Decide(Character, new SlideCommand(D)));
        public void ActionJump(Character Character) => AskDirection(Literal.JUMP, Dice.One, D => Decide(Character, new JumpCommand(D)));
        public void ActionTelekinesis(Character Character) => AskDirection(Literal.TELEKINESIS, Dice.One, D => Decide(Character, new TelekinesisCommand(D, ExamineAlong(Character.Square, D))));
        public void ActionTunnel() => AskDirection(Literal.TUNNEL, Dice.One, D => Decide(Player.Prime.Character, new TunnelCommand(D)));
        public void ActionMimic(Character Character) => Decide(Character, new MimicCommand());
        public void ActionTeleport(Character Character) => Decide(Character, new TeleportCommand(null));
        public void ActionRevert(Character Character) => Decide(Character, new PolymorphCommand(Character.Entity));
        /// <summary>
        /// Offers the forms of the entities the character has met.
        /// </summary>
        public void ActionPolymorph(Character Character)
        {
            AskPolymorph(Character, Character.Knowledge.GetEncounteredEntities(), Entity => Decide(Character, new PolymorphCommand(Entity)));
        }
        /// <summary>
        /// Master actions take effect at once and need no ability.
        /// </summary>
        public void MasterPolymorph(Character Character)
        {
            AskPolymorph(Character, Shell.Manifest.Entities.List, Entity => Shell.Engine.PolymorphCharacter(Character, Entity));
        }
        /// <summary>
        /// The next square pressed on the board is where the character goes.
        /// </summary>
        public void MasterTeleport(Character Character)
        {
            this.PressAction = Square => Shell.Engine.TeleportCharacter(Character, Square, true);
        }
        /// <summary>
        /// A tap uses the slot's item (its first use open to the character) or casts its spell (asking which way); a context tap explains the item.
        /// </summary>
        public void ActionQuick(QuickOrientation Orientation, bool IsContext)
        {
            var Select = Player.Prime.GetSelect(Orientation);
            var Character = Player.Prime.Character;

            if (Select.Action == QuickAction.Item && Select.Asset != null)
            {
                if (IsContext)
                    HelpQuery.ShowItem(Select.Asset.Item);
                else
                    Decide(Character, new UseAssetCommand(Select.Asset, null, null, Shell.Engine.GetUses(Character, Select.Asset).FirstOrDefault()?.Motion, null, null));
            }
            else if (Select.Action == QuickAction.Spell && Select.Spell != null && !IsContext)
            {
                AskDirection(Translation.GetName(Select.Spell), Dice.One, D => Decide(Character, new CastSpellCommand(Select.Spell, D, null)));
            }
        }
        public Glyph GetQuickGlyph(QuickSelect Select, QuickAction? Action, bool IsIcon)
        {
            return Action == QuickAction.Item ? Select.Asset?.Item.Glyph : Action == QuickAction.Spell ? Select.Spell?.Glyph : null;
        }
        public Inv.Colour GetQuickColour(QuickAction? Action, bool IsIcon)
        {
            return Action == QuickAction.Item ? Inv.Colour.DarkGreen : Action == QuickAction.Spell ? Inv.Colour.DarkBlue : Inv.Colour.DimGray;
        }
        public string GetQuickText(QuickSelect Select, QuickAction? Action, bool IsIcon)
        {
            return Action == QuickAction.Item && Select.Asset != null ? Translation.GetName(Select.Asset.Item) : Action == QuickAction.Spell && Select.Spell != null ? Translation.GetName(Select.Spell) : "";
        }
        /// <summary>
        /// At a workbench: the items of a material its surplus holds (none elsewhere); the chosen one is crafted.
        /// </summary>
        public void ActionCraft(Character Character)
        {
            var Surplus = Character.Square.Fixture?.Surplus;

            CraftQuery.Ask("CRAFT", Shell.Manifest.Items.List.Where(I => Surplus != null && !I.Grade.Unique && Surplus.GetScrap(I.Material) != null).ToDistinctList(), I => Decide(Character, new CraftCommand(I, 1)));
        }
        /// <summary>
        /// Keeps the other character busy for as long as the player, so neither acts apart while they talk.
        /// </summary>
        public void MutualDelay(Character Character, Delay Delay)
        {
            Shell.Engine.SetBusy(Player.Prime.Character, Delay);
            Shell.Engine.SetBusy(Character, Delay);
        }
        /// <summary>
        /// Rims the panel in red while a hostile character stands next to the actor.
        /// </summary>
        public void VicinityAnimate(Actor Actor, Inv.Border Border)
        {
            var Threat = Actor.Square.GetAdjacentSquares(1).Any(S => S.Character != null && Shell.Engine.IsHostile(Actor.Character, S.Character));

            Border.Set(2).In(Threat ? Inv.Colour.Red : Theme.PanelColour);
        }
        public string RenderDialogueDocument(DialogueDocument Document) => Document.EvaluateMarkdownText() ?? "";

        internal void Keystroke(Inv.Keystroke Keystroke)
        {
            if (Player == null)
                return;

            if (KeyDirectionDictionary.TryGetValue(Keystroke.Key, out var Direction))
                Step(Direction);
            else if (Keystroke.Key == Inv.Key.Enter)
                PersonalQuery.Show();
            else if (Keystroke.Key == Inv.Key.C)
                ActionCraft(Player.Prime.Character);
            else if (KeyPersonalDictionary.TryGetValue(Keystroke.Key, out var PersonalAction))
                PersonalAction(PersonalQuery);
        }

        private void Decide(Character Character, Command Command)
        {
            Character.Decision.Set(Command);
        }
        /// <summary>
        /// A step that way opens a closed door, pushes a boulder, or else moves.
        /// </summary>
        private void Step(Direction Direction)
        {
            var Character = Player.Prime.Character;
            var Square = Character.Square.Adjacent(Direction, 1);

            if (Square?.Door != null && Square.Door.IsClosed)
                Decide(Character, new OperateDoorCommand(Direction, DoorOperation.Open, null));
            else if (Square?.Boulder != null)
                Decide(Character, new PushBoulderCommand(Direction));
            else
                Decide(Character, new MoveCommand(Direction));
        }
        private void AskDirection(string Title, Dice Range, Action<Direction> Action)
        {
            DirectQuery.Ask(Title, Range, false, Action);
        }
        /// <summary>
        /// The query shows the races of the forms other than the character's own; the first form of the chosen race is taken.
        /// </summary>
        private void AskPolymorph(Character Character, IEnumerable<Entity> Entities, Action<Entity> Action)
        {
            var FormList = Entities.Where(E => E.Race != null && E != Character.GetEntity()).ToDistinctList();

            RaceQuery.Ask(Literal.POLYMORPH, FormList.Select(E => E.Race).Distinct().ToDistinctList(), Race => Action(FormList.First(E => E.Race == Race)));
        }
        /// <summary>
        /// What telekinesis reaches that way (a creature, boulder or item within ten squares, as the engine reaches), or an empty examine.
        /// </summary>
        private static Examine ExamineAlong(Square Square, Direction Direction)
        {
            foreach (var Along in Enumerable.Range(1, 10).Select(D => Square.Adjacent(Direction, D)).TakeWhile(S => S != null))
            {
                if (Along.Character != null)
                    return new Examine(Along.Character);
                if (Along.Boulder != null)
                    return new Examine(Along.Boulder);
                if (Along.HasAssets())
                    return new Examine(Along.TopAsset());
            }

            return new Examine((Asset)null);
        }
        /// <summary>
        /// A press on the player takes the passage there, or else opens the personal actions; on a
        /// neighbour with something to say, the talk; anywhere else, a step that way.
        /// </summary>
        private void Select(Square Square)
        {
            var PlayerSquare = Player?.Prime.Square;
            if (PlayerSquare == null)
                return;

            if (PressAction != null)
            {
                var Action = PressAction;
                PressAction = null;
                Action(Square);
            }
            else if (Square == PlayerSquare && Square.Passage != null)
                Decide(Player.Prime.Character, new TraversePassageCommand(Square.Passage.Portal.Traversal));
            else if (Square == PlayerSquare)
                PersonalQuery.Show();
            else if (Square.Character?.Dialogue != null && PlayerSquare.IsAdjacent(Square))
                TalkQuery.Talk(Player.Prime.Character, Square.Character);
            else
                Step(PlayerSquare.AsDirection(Square));
        }
        private void Compose()
        {
            if (Player == null)
                return;

            // Turns run while the player has a command waiting (Decision names it) or is still busy
            // carrying one out, so the world waits for the player's input.
            var Character = Player.Prime.Character;
            var Turns = 0;
            for (; Turns < 1000 && (Character.Decision.HasCommand || Shell.Engine.IsBusy(Character)); Turns++)
                Shell.Engine.Process();

            BoardPanel.View(Player.Prime.Square);
            if (Turns > 0 || Shell.Engine.Story.Beats.Count > 0 || JournalLabel.Text == null)
                WriteJournal();

            if (PersonalQuery.IsVisible)
                PersonalQuery.Compose();
            if (TalkQuery.IsVisible)
                TalkQuery.Compose(false);
        }
        /// <summary>
        /// The turn, what the story told of the squares in view (listed, as this screen does not animate),
        /// then the player's journal events written since the last time.
        /// </summary>
        private void WriteJournal()
        {
            var Beats = Shell.Engine.Story.TakeBeats().Where(B => B.Square?.Map == BoardPanel.ViewMap && BoardPanel.ViewRegion.Contains(B.Square.X, B.Square.Y)).Select(B => B.ToString());
            var Events = Player.Prime.Log.GetEvents().TakeWhile(E => E != LastEvent).Reverse().Select(E => E.Message).ToArray();
            this.LastEvent = Player.Prime.Log.GetEvents().FirstOrDefault();

            JournalLabel.Text = string.Join(Environment.NewLine, Beats.Concat(Events).Prepend("Turn " + Shell.Engine.Adventure.Clock));
        }
        private void Arrange()
        {
            PersonalQuery.Arrange();
            TalkQuery.Arrange();
            CraftQuery.Arrange();
            RaceQuery.Arrange();
            PresentQuery.Arrange();
        }

        private readonly Inv.Surface Surface;
        private readonly PersonalQuery PersonalQuery;
        private readonly TalkQuery TalkQuery;
        private readonly CraftQuery CraftQuery;
        private readonly RaceQuery RaceQuery;
        private readonly PresentQuery PresentQuery;
        private Action<Square> PressAction;
        private readonly Inv.Label JournalLabel;
        private Event LastEvent;

        private static readonly Dictionary<Inv.Key, Direction> KeyDirectionDictionary = new Dictionary<Inv.Key, Direction>()
        {
            { Inv.Key.Up, Direction.North },
            { Inv.Key.Down, Direction.South },
            { Inv.Key.Left, Direction.West },
            { Inv.Key.Right, Direction.East },
            { Inv.Key.Home, Direction.Northwest },
            { Inv.Key.PageUp, Direction.Northeast },
            { Inv.Key.End, Direction.Southwest },
            { Inv.Key.PageDown, Direction.Southeast },
        };
        private static readonly Dictionary<Inv.Key, Action<PersonalQuery>> KeyPersonalDictionary = new Dictionary<Inv.Key, Action<PersonalQuery>>()
        {
            { Inv.Key.A, Q => Q.Attack() },
            { Inv.Key.B, Q => Q.Blink() },
            { Inv.Key.H, Q => Q.Hide() },
            { Inv.Key.J, Q => Q.Jump() },
            { Inv.Key.K, Q => Q.Kick() },
            { Inv.Key.M, Q => Q.Mimic() },
            { Inv.Key.P, Q => Q.Pray() },
            { Inv.Key.S, Q => Q.Slide() },
            { Inv.Key.T, Q => Q.Teleport() },
            { Inv.Key.U, Q => Q.Tunnel() },
            { Inv.Key.X, Q => Q.Telekinesis() },
            { Inv.Key.Z, Q => Q.PolymorphOrRevert() },
            { Inv.Key.Space, Q => Q.Wait() },
        };
    }
}
