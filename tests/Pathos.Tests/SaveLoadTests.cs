/*
 * Two groups of tests on saved games. SaveLoadTests launches a real Shell through TestHost over a
 * temporary folder and plays by tapping captions and pressing keys, comparing a one-line Snapshot
 * of the game before and after each save path. SyntaxReaderTests build an Engine directly, write
 * an adventure or quest with SyntaxWriter, read it back and require the rewritten text to match
 * exactly, plus checks on object links that equal text would not prove.
 */
using Xunit;

namespace Pathos.Tests
{
    /// <summary>
    /// Quick save and load, save and quit then continue, and studio quests in the quest chooser, driven as a
    /// player would; then the text SyntaxWriter writes read back by SyntaxReader.
    /// </summary>
    [Collection("Shell")]
    public class SaveLoadTests
    {
        /// <summary>
        /// The process id plus a fresh Guid gives each test instance its own folder, so saves do
        /// not carry over between tests, while a second Start within one test reuses the folder as
        /// a relaunch would.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "pathos-load-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N"));
        private Shell Shell;
        private Inv.Application Application => Shell.Application;
        private Inv.Surface Surface => Application.Window.ActiveSurface;
        private Character Character => Shell.ArenaSurface.StagePanel.Player.Prime.Character;

        private void Start()
        {
            this.Shell = TestHost.Launch(Folder);
        }
        private void Tap(params string[] Captions) => TestHost.Tap(Shell, Captions);
        private void Keys(params Inv.Key[] Keys) => TestHost.Keys(Shell, Keys);
        /// <summary>
        /// Escape first, then the caption: the route these tests take to QUICK SAVE, QUICK LOAD and
        /// SAVE &amp; QUIT.
        /// </summary>
        private void Settings(string Caption)
        {
            Keys(Inv.Key.Escape);
            Tap(Caption);
        }
        private void PlayOpus()
        {
            Start();
            Shell.NewAdventure(Shell.GetGenerations().First(), "load");
            Tap("CLOSE");
            Keys(Inv.Key.Space, Inv.Key.Right, Inv.Key.Down, Inv.Key.Space);
        }
        /// <summary>
        /// Square address, clock, owned assets, map names and whether the square points back at the
        /// character, joined by '|'; the clock must stay the second field, since the quick-load
        /// test parses it with int.Parse.
        /// </summary>
        private string Snapshot()
        {
            var Adventure = Shell.Engine.Adventure;
            return string.Join("|", Character.Square.GetAddress(), Adventure.Clock, string.Join(",", Character.Inventory.GetOwnedAssets()), string.Join(",", Adventure.World.Maps.Select(M => M.Name)), Character.Square.Character == Character);
        }

        [Fact]
        public void QuickLoadBringsBackTheGameAsSaved()
        {
            PlayOpus();
            Settings("QUICK SAVE");
            var Saved = Snapshot();

            // Play on so the state differs; without this NotEqual, the Equal after loading would
            // pass even if the load did nothing.
            Keys(Inv.Key.Left, Inv.Key.Space, Inv.Key.Space, Inv.Key.Up);
            Assert.NotEqual(Saved, Snapshot());

            Settings("QUICK LOAD");
            Tap("CLOSE");
            Assert.Equal(Saved, Snapshot());
            // play goes on from there.
            Keys(Inv.Key.Space);
            // The turn count must pass the saved one, showing the loaded game still advances.
            Assert.True(Shell.Engine.Adventure.Clock.GetTurns() > int.Parse(Saved.Split('|')[1]));
        }

        [Fact]
        public void SaveAndQuitThenStartingAgainContinues()
        {
            Start();
            // A fresh folder holds no save, so no enabled, visible CONTINUE button exists yet.
            Assert.Null(Surface.FindButton("CONTINUE"));

            PlayOpus();
            var Saved = Snapshot();
            Settings("SAVE & QUIT");
            Tap("CONFIRM");
            Assert.True(Application.Window.IsActiveSurface(Shell.LaunchSurface));

            // A new Shell over the same Folder acts as a relaunch; CONTINUE must now find the
            // save.
            Start();
            Tap("CONTINUE");
            Tap("CLOSE");
            Assert.True(Application.Window.IsActiveSurface(Shell.ArenaSurface));
            Assert.Equal(Saved, Snapshot());
        }

        [Fact]
        public void StudioQuestWithoutAStartCannotBeChosen()
        {
            Directory.CreateDirectory(Folder);
            // Written before Start so the quest chooser lists it; the quest holds only a name, so
            // it has no start.
            File.WriteAllText(Path.Combine(Folder, "empty.quest.txt"), "quest \"empty\"");
            Start();

            // The second caption is the quest's button, whose caption joins the quest's name and
            // description; choosing it must leave no quest set.
            Tap("CHOOSE A QUEST", "empty A quest made in the studio.");
            Assert.Null(Shell.Game.Settings.QuestHandle);
        }
    }

    public class SyntaxReaderTests
    {
        [Fact]
        public void AdventureWrittenAndReadBackIsTheSame()
        {
            var Codex = new Codex();
            var Engine = new Engine(Codex.Manifest);
            new OpusModule(Codex).Execute(Engine.Generator);
            var Player = Engine.CreatePlayer("tester", Codex.Manifest.Heroes.List[0], false);
            Engine.StartPlayer(Player, Engine.Adventure.World.Start);
            var Text = Write(Codex.Manifest, W => W.WriteAdventure(Engine.Adventure));

            var LoadEngine = new Engine(Codex.Manifest);
            new SyntaxReader(new Inv.Syntax.Reader(Text), Codex.Manifest).ReadAdventure(LoadEngine.Adventure);

            // Rewriting the loaded adventure must give identical text; the checks after it cover
            // the square-to-character and map-to-character links.
            Assert.Equal(Text, Write(Codex.Manifest, W => W.WriteAdventure(LoadEngine.Adventure)));
            var Character = LoadEngine.Adventure.PlayerList[0].Prime.Character;
            Assert.Same(Character, Character.Square.Character);
            Assert.Contains(Character, Character.Square.Map.GetCharacters());
        }

        [Fact]
        public void ForwardReferencesAndRunTogetherPartsReadBack()
        {
            var Manifest = new Codex().Manifest;
            var Engine = new Engine(Manifest);
            var World = new World();
            var First = World.AddMap("first", 3, 3);
            var Second = World.AddMap("second", 3, 3);
            Engine.Generator.PlaceFloorFill(First, Manifest.Grounds.List[0], First.Region);
            Engine.Generator.PlaceFloorFill(Second, Manifest.Grounds.List[0], Second.Region);
            // a passage to a map further on, a spill keeping a hold glyph, a revealed trap with a sequence,
            // and a corpse of a character defined after the squares.
            Engine.Generator.PlacePassage(First[0, 0], Manifest.Portals.List[0], Second[2, 2]);
            var Volatile = Manifest.Volatiles.List[0];
            First[1, 0].SetSpill(new Spill(Volatile, Manifest.Glyphs.List.First(G => !Volatile.HoldGlyphs.Contains(G)), Clock.FromTurns(30)));
            var Trap = new Trap(Manifest.Devices.List[0], 2, true);
            Trap.InsertTriggerSequence().Add(Manifest.Tricks.List[0]).SetTarget(Second[1, 1]);
            First[2, 0].SetTrap(Trap);
            var Victim = Engine.Generator.NewCharacter(Second[1, 1], Manifest.Entities.List[1]);
            Engine.Generator.PlaceAsset(First[0, 1], Engine.Generator.CorpseCharacter(Victim));
            Engine.Generator.PlaceCharacter(Second[0, 1], Victim);
            // The passage, the trap's target and the corpse's character all point into the second
            // map, which is written after the first, so the reader meets these references before
            // their targets.
            var Text = Write(Manifest, W => W.WriteQuest(new Quest() { Name = "parts", World = World }));

            var Quest = Engine.Generator.ImportQuest(System.Text.Encoding.UTF8.GetBytes(Text));

            Assert.Equal(Text, Write(Manifest, W => W.WriteQuest(Quest)));
            // Same object, not an equal copy: the passage must lead to the imported second map's
            // own square.
            Assert.Same(Quest.World.GetMap("second")[2, 2], Quest.World.GetMap("first")[0, 0].Passage.Destination);
            Assert.True(Quest.World.GetMap("first")[2, 0].Trap.Revealed);
        }

        [Fact]
        public void TextThatIsNotASaveIsRefusedWithItsLine()
        {
            var Engine = new Engine(new Codex().Manifest);

            // The fourth line, (0,0) =nothing, is the bad one; the blank second line counts toward
            // the number.
            var Error = Assert.Throws<FormatException>(() => Engine.Generator.ImportQuest(System.Text.Encoding.UTF8.GetBytes("quest \"q\"\n\nmap m difficulty 1 2 x 2\n(0,0) =nothing\n")));
            Assert.StartsWith("Line 4:", Error.Message);
            Assert.Throws<FormatException>(() => new SyntaxReader(new Inv.Syntax.Reader("quest \"q\""), Engine.Manifest).ReadAdventure(Engine.Adventure));
        }

        /// <summary>
        /// Both sides of every round trip go through this helper, so the compared texts come from
        /// the same writer setup.
        /// </summary>
        private static string Write(Manifest Manifest, Action<SyntaxWriter> Action)
        {
            var Writer = new StringWriter();
            Action(new SyntaxWriter(new Inv.Syntax.Writer(Writer), Manifest));
            return Writer.ToString();
        }
    }
}
