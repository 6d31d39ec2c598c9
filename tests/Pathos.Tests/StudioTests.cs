/*
 * Drives the studio through its surfaces and checks what its edits leave in the quest, in the
 * saved quest file and in a game played from it. The last tests host a single dialogue select or
 * dialogue panel on a bare surface. The helpers find controls by the numbered outline lines "[n]
 * Caption", where n is a 1-based index into the surface's targets. This lets buttons captioned
 * only by an icon name, or by nothing, be tapped, and Nth chooses among equal captions. Tap
 * processes the window after the tap, and Hold does not.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Pathos.Tests
{
    [Collection("Shell")]
    public class StudioTests
    {
        // The control of the outline line "[n] Caption" (the Nth such line), tapped when it is a button.
        static Inv.Control Find(Inv.Surface Surface, string Caption, int Nth = 0) => Surface.Outline().Split('\n')
            .Select(L => Regex.Match(L, @"^\s*\[(\d+)\] (.*)$")).Where(M => M.Success && M.Groups[2].Value == Caption)
            .Select(M => Surface.Targets[int.Parse(M.Groups[1].Value) - 1]).ElementAt(Nth);
        static void Tap(Inv.Surface Surface, string Caption, int Nth = 0)
        {
            ((Inv.Button)Find(Surface, Caption, Nth)).SingleTap();
            Surface.Window.Process();
        }
        static void Hold(Inv.Surface Surface, string Caption) => ((Inv.Button)Find(Surface, Caption)).ContextTap();
        /// <summary>
        /// Outlining first brings the targets up to date. Index counts the edits in target order: 0
        /// is the first edit box shown, 1 the second.
        /// </summary>
        static void Type(Inv.Surface Surface, int Index, string Text)
        {
            Surface.Outline();
            Surface.Targets.OfType<Inv.Edit>().ElementAt(Index).Text = Text;
        }
        /// <summary>
        /// A surface of a new application, not of a shell, to host one studio panel alone.
        /// </summary>
        static Inv.Surface NewSurface() => new Inv.Application().Window.NewSurface();

        static Inv.Surface OpenStudio(string Folder, out Shell Shell)
        {
            Shell = TestHost.Launch(Folder);
            Tap(Shell.Window.ActiveSurface, "STUDIO");
            return Shell.Window.ActiveSurface;
        }

        [Fact]
        public void StudioSelectsAVolatileAndHandsPickedPropertiesBack()
        {
            var S = OpenStudio(Path.Combine(Path.GetTempPath(), "studio-pick-" + Environment.ProcessId), out var Shell);
            var Volatile = Shell.Manifest.Volatiles.List[0];
            Tap(S, Volatile.Name + " " + Translation.GetName(Volatile));
            Assert.Contains("VOLATILES: " + Translation.GetName(Volatile), S.Outline());

            // Picked properties come back checked on the next show.
            var Property = Shell.Manifest.Properties.List[0];
            var Tile = Property.Name + " " + Translation.GetName(Property);
            Tap(S, Literal.PROPERTIES);
            Tap(S, Tile);
            // The button with the empty caption leaves the property list, so the next PROPERTIES
            // tap shows the list anew.
            Tap(S, "");
            Tap(S, Literal.PROPERTIES);
            Assert.Contains(Tile + " Check96x96", S.Outline());
        }

        [Fact]
        public void StudioEditsADialogueAndSavesItWithTheQuest()
        {
            var Folder = Path.Combine(Path.GetTempPath(), "studio-" + Environment.ProcessId);
            var S = OpenStudio(Folder, out _);
            Tap(S, Literal.DIALOGUE);
            // The first edit holds the tag, and the check creates the dialogue.
            Type(S, 0, "intro");
            Tap(S, "Check96x96");
            // Node 1 shows once met_king has happened and marks it happened; the root's first branch links to it.
            Tap(S, "PlusWhite48x48");
            // Edit 0 takes the juncture's name and edit 1 the node's text. The later tap on
            // met_king adds that juncture to the node's sequence.
            Type(S, 0, "met_king");
            Type(S, 1, "Well met.");
            Tap(S, "Check96x96");
            Tap(S, "met_king");
            Tap(S, "DialogueRoot");
            Tap(S, "DialoguePoint128x128");
            Type(S, 1, "Hello!");
            Tap(S, "Check96x96");
            // These two taps link the branch just written to node 1.
            Tap(S, "-");
            Tap(S, "1");
            // A second branch moves above the first and is deleted (two taps).
            Tap(S, "DialoguePoint128x128", 1);
            Type(S, 1, "Goodbye.");
            Tap(S, "Check96x96");
            Tap(S, "ArrowDropUp");
            Assert.True(S.Outline().IndexOf("Goodbye.") < S.Outline().IndexOf("Hello!"));
            Tap(S, "CrossWhite96x96");
            Tap(S, "CrossWhite96x96");
            Assert.DoesNotContain("Goodbye.", S.Outline());

            // Escape leaves the dialogue editor for the menu, and QUICK SAVE writes the quest file
            // into the launch folder.
            S.Keystroke(new Inv.Keystroke(Inv.Key.Escape));
            Tap(S, "QUICK SAVE");
            var Text = File.ReadAllText(Path.Combine(Folder, "quest.quest.txt"));
            Assert.Contains("dialogue intro", Text);
            Assert.Contains("branch @1", Text);
            Assert.Contains("\"Hello!\"", Text);
            Assert.Matches("\"Well met.\"\\s*when met_king", Text);
            Assert.Contains("sequence | met_king", Text);
            Assert.DoesNotContain("Goodbye.", Text);
            // The folder name is built from the process ID alone, so it is deleted to keep a later
            // test in this process from launching on it.
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void StudioEditsOfASquareAreSavedAndItsCharacterTalksInPlay()
        {
            // A GUID in the folder name gives this test its own quest file to save and play.
            var Shell = TestHost.Launch(Path.Combine(Path.GetTempPath(), "studio-play-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N")));
            var Opus = Shell.GetGenerations().First();
            TestHost.Tap(Shell, "CHOOSE A QUEST", Opus.Name + " " + Opus.Description, "STUDIO");
            var S = Shell.Window.ActiveSurface;
            // The studio opens on the start, the oracle in view across the ladder.
            var Start = Shell.StudioSurface.Quest.World.Start;
            // Finds the single character named Oracle on the map of a given start square. It is
            // used on the studio's world and again on the played world.
            Square Oracle(Square Start) => Start.Map.GetCharacters().Single(C => C.Entity.Name == "Oracle").Square;
            // The floor square beside the start must hold no character, passage or spill, so the
            // blaze can be placed there.
            var Floor = Start.GetNeighbourSquares().First(Q => Q.Character == null && Q.Passage == null && Q.Spill == null);

            // The oracle is given a dialogue of a line and a branch, and two talents; the floor a blaze.
            TestHost.Press(Shell, Shell.StudioSurface.BoardPanel, Oracle(Start));
            Tap(S, Literal.DIALOGUE);
            Type(S, 0, "greeting");
            Tap(S, "Check96x96");
            Tap(S, "", 1);
            Type(S, 1, "Well met.");
            Tap(S, "Check96x96");
            Tap(S, "DialoguePoint128x128");
            Type(S, 1, "Farewell.");
            Tap(S, "Check96x96");
            Tap(S, "");
            Tap(S, Literal.PROPERTIES);
            Tap(S, "flight flight");
            Tap(S, "jumping jumping");
            Tap(S, "");
            // Pressing a bare square and then a spill's tile places the spill, which the outline
            // then lists.
            TestHost.Press(Shell, Shell.StudioSurface.BoardPanel, Floor);
            Tap(S, "blaze blaze");
            Assert.Matches("[:,] . blaze", S.Outline());
            S.Keystroke(new Inv.Keystroke(Inv.Key.Escape));
            // Saving and quitting writes the quest. The played game below is made from it, so it
            // can only show edits that were saved.
            TestHost.Tap(Shell, "SAVE & QUIT", "CONFIRM");

            TestHost.Tap(Shell, Opus.Name, "quest A quest made in the studio.", "PLAY", "CLOSE");
            var Character = Shell.ArenaSurface.StagePanel.Player.Prime.Character;
            var World = Shell.Engine.Adventure.World;
            Assert.Equal(Start.GetAddress(), World.Start.GetAddress());
            // The blaze placed in the studio is found in play at the same coordinates, as a spill
            // that lasts forever.
            Assert.True(World.Start.Map[Floor.X, Floor.Y].Spill.IsForever());
            var Talker = Oracle(World.Start).Character;
            Assert.Equal("greeting", Talker.Dialogue.Tag);
            Assert.Equal(["flight", "jumping"], Shell.Manifest.Properties.List.Where(Talker.AcquiredTalentSet.Contains).Select(P => P.Name).Order());

            // The hero moves to the start's neighbour that holds a passage, and pressing the
            // oracle's square opens its dialogue.
            Shell.Engine.MoveCharacter(Character, World.Start.GetNeighbourSquares().Single(Q => Q.Passage != null));
            TestHost.Press(Shell, Shell.ArenaSurface.BoardPanel, Talker.Square);
            Assert.Contains("Well met.", Shell.Window.ActiveSurface.Outline());
            Assert.Contains("Farewell.", Shell.Window.ActiveSurface.Outline());
        }

        [Fact]
        public void DialogueTagIsRequiredAndMatchedIgnoringCase()
        {
            var World = new World();
            var S = NewSurface();
            var Select = new DialogueSelect(S);
            S.Content = Select;
            var Selected = new List<Dialogue>();
            Select.SelectEvent += Selected.Add;

            Select.Refresh(World);
            // A blank tag is refused: no dialogue is made and no selection is raised.
            Type(S, 0, " ");
            Tap(S, "Check96x96");
            Assert.Empty(World.Dialogues);
            Assert.Empty(Selected);

            Type(S, 0, "intro");
            Tap(S, "Check96x96");
            var Intro = Assert.Single(World.Dialogues);
            // A new dialogue's root starts with a single empty fragment.
            Assert.Equal("", Assert.Single(Intro.Root.Document.Fragments).MarkdownText);

            Select.Refresh(World);
            Tap(S, "PlusWhite48x48");
            // INTRO matches the existing "intro" ignoring case, so no dialogue is added. Both the
            // creation and the match raise SelectEvent with the same dialogue, hence Intro twice.
            Type(S, 0, "INTRO");
            Tap(S, "Check96x96");
            Assert.Single(World.Dialogues);
            Assert.Equal([Intro, Intro], Selected);
        }

        [Fact]
        public void BranchesMoveWithinTheNodeAndRemovalKeepsTheirLinks()
        {
            var Dialogue = new World().AddDialogue("d");
            var A = Dialogue.Root.Branch("a");
            // Only B is given a node of its own, so the dialogue holds two nodes: the root and
            // B's.
            var B = Dialogue.Root.Branch("b", N => { });
            var C = Dialogue.Root.Branch("c");

            // A at the top cannot move up and C at the bottom cannot move down, so the order stays
            // A, B, C.
            A.MoveUp();
            C.MoveDown();
            Assert.Equal([A, B, C], Dialogue.Root.Branches);
            C.MoveUp();
            Assert.Equal([A, C, B], Dialogue.Root.Branches);
            // Removing the branch leaves the node it led to in the dialogue, so the count stays at
            // two.
            B.Remove();
            Assert.Equal([A, C], Dialogue.Root.Branches);
            Assert.Equal(2, Dialogue.Nodes.Count);
        }

        [Fact]
        public void JuncturesToggleOnTheNodeAndOnlyUnusedOnesDelete()
        {
            var World = new World();
            var Met = World.AddJuncture("met");
            var Paid = World.AddJuncture("paid");
            World.AddJuncture("unused");
            World.AddDialogue("other").Root.Sequence.Add(Paid);
            var Dialogue = World.AddDialogue("d");
            Dialogue.Root.Document.Fragment("Hello.").Before(Met);
            Dialogue.Root.Document.Fragment("Again.").After(Met);
            var S = NewSurface();
            var Panel = new DialoguePanel(S);
            S.Content = Panel;
            Panel.Refresh(Dialogue);

            // A tap toggles the juncture in the shown node's sequence: the first tap adds it and
            // the second removes it.
            Tap(S, "unused");
            Assert.Equal([World.GetJuncture("unused")], Dialogue.Root.Sequence.Junctures);
            Tap(S, "unused");
            Assert.Empty(Dialogue.Root.Sequence.Junctures);

            // A hold deletes only an unused juncture. Met is used by the fragment conditions and
            // Paid by the other dialogue's sequence, so both stay and are marked happened instead.
            Hold(S, "unused");
            Hold(S, "met");
            Hold(S, "paid");
            Assert.Equal([Met, Paid], World.Junctures);
            Assert.DoesNotContain("unused", S.Outline());
            Assert.True(Met.Happened && Paid.Happened);
            // With Met happened, the fragment shown before it drops out and the one shown after it
            // stays.
            Assert.Equal("Again.", Dialogue.Root.Document.EvaluateMarkdownText());

            // Resolving matches a name ignoring case. An unknown name creates a new juncture,
            // which the panel then lists.
            Assert.Same(Met, Panel.ResolveJuncture("MET"));
            Assert.Contains(Panel.ResolveJuncture("new"), World.Junctures);
            Assert.Contains("] new", S.Outline());
        }
    }
}
