/*
 * Plays the game through the stub host: each test launches a shell on a fresh temporary folder and
 * starts a game. It then drives the arena with taps by caption, key presses and presses on board
 * squares, and checks the character's square, the adventure's turn count and captions in the
 * active surface's outline. Play runs Launch, starts an adventure from the first generation and
 * taps CLOSE, so every test except the chooser test begins in the arena with the introduction
 * shut. Setup such as moving the character or placing a wolf or a boulder goes straight through
 * the engine, so only the action under test goes through input.
 */
using Xunit;

namespace Pathos.Tests
{
    /// <summary>
    /// A new game from the launch surface's quest chooser, then turns in the arena: the player's
    /// taps, presses and keys become the decision that the next frame runs through the Director.
    /// </summary>
    [Collection("Shell")]
    public class PlayTests
    {
        private Shell Shell;
        private Inv.Application Application => Shell.Application;
        private Inv.Surface Surface => Application.Window.ActiveSurface;
        /// <summary>
        /// Evaluated on each access, so it always reads the stage panel's current prime player.
        /// </summary>
        private Character Character => Shell.ArenaSurface.StagePanel.Player.Prime.Character;
        /// <summary>
        /// Each test takes this before an input and only requires it to grow afterwards, not by a
        /// set amount.
        /// </summary>
        private int Turns => Shell.Engine.Adventure.Clock.GetTurns();

        private void Launch()
        {
            // The folder is per process and is emptied first, so settings and games saved by an
            // earlier run cannot leak into this launch.
            var Folder = Path.Combine(Path.GetTempPath(), "pathos-play-" + Environment.ProcessId);
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            this.Shell = TestHost.Launch(Folder);
        }
        private void Tap(string Caption) => TestHost.Tap(Shell, Caption);
        private void Key(Inv.Key Key) => TestHost.Keys(Shell, Key);
        private void Press(Square Square) => TestHost.Press(Shell, Shell.ArenaSurface.BoardPanel, Square);
        // A seeded new game of the opus module with its introduction closed.
        private void Play()
        {
            Launch();
            Shell.NewAdventure(Shell.GetGenerations().First(), "play");
            Tap("CLOSE");
        }

        [Fact]
        public void ChooserStartsTheOpusModuleAndThePlayerArrives()
        {
            Launch();
            // Without a chosen quest, PLAY opens the chooser.
            Tap("PLAY");
            // Exactly one generation is expected, and the chooser's button for it is found by its
            // name and description joined by a space.
            var Opus = Assert.Single(Shell.GetGenerations());
            Tap(Opus.Name + " " + Opus.Description);
            Assert.Equal("opus", Shell.Game.Settings.QuestHandle);
            // A second Game read from the same data folder shows that the choice was saved, not
            // just held in memory.
            Assert.Equal("opus", new Game(Shell.Game.DataFolder).Settings.QuestHandle);

            Tap("PLAY");
            Assert.True(Application.Window.IsActiveSurface(Shell.ArenaSurface));
            Assert.Equal(Shell.Engine.Adventure.World.Start, Character.Square);
            Assert.Contains(Character.Glyph.Name, Surface.Outline());
            Assert.Contains("Turn 0", Surface.Outline());
        }

        [Fact]
        public void MoveWaitAndAttackEachTakeATurn()
        {
            Play();
            // This takes the first of the four directions the engine allows a move into, so the
            // test does not depend on the start layout.
            var Direction = new[] { Pathos.Direction.North, Pathos.Direction.East, Pathos.Direction.South, Pathos.Direction.West }.First(D => Shell.Engine.CanMove(Character.Square.Adjacent(D), Character));
            var Target = Character.Square.Adjacent(Direction);

            // A press on the square next to the player is a step there.
            var Turn = Turns;
            Press(Target);
            Assert.Equal(Target, Character.Square);
            Assert.True(Turns > Turn);
            Assert.Contains("Moving", Surface.Outline());

            Turn = Turns;
            Key(Inv.Key.Space);
            Assert.Equal(Target, Character.Square);
            Assert.True(Turns > Turn);
            Assert.Contains("Operating", Surface.Outline());

            var Back = Direction.Reverse();
            Shell.Engine.Generator.PlaceCharacter(Character.Square.Adjacent(Back), Shell.Manifest.Entities.List.First(E => E.Name == "wolf"));
            Turn = Turns;
            // The wolf stands behind the player, on the side the player came from. Setting the
            // decision does not act by itself; the Process that follows runs it as the next frame.
            Character.Decision.Attack(Back);
            Application.Window.Process();
            Assert.True(Turns > Turn);
            Assert.Contains("Attacking", Surface.Outline());
        }

        [Fact]
        public void MoveIntoAWallSpendsTheTurnInPlace()
        {
            Play();
            // This needs a square the player may enter with a wall directly north, so Up bumps
            // into the wall.
            var Square = Character.Square.Map.GetSquares().First(S => Shell.Engine.CanEnter(S, Character, null) && S.Adjacent(Pathos.Direction.North)?.Wall != null);
            Shell.Engine.MoveCharacter(Character, Square);

            var Turn = Turns;
            Key(Inv.Key.Up);
            Assert.Equal(Square, Character.Square);
            // The bump still costs a turn even though the square is unchanged.
            Assert.True(Turns > Turn);
        }

        [Fact]
        public void PressOnThePlayerOnALadderTakesIt()
        {
            Play();
            // The ladder up from the start cave is beside the sarcophagus the player rises from.
            var Ladder = Character.Square.GetNeighbourSquares().Single(S => S.Passage != null);
            Assert.Contains(Ladder.Passage.Portal.Glyph.Name, Surface.Outline());
            Shell.Engine.MoveCharacter(Character, Ladder);

            // Pressing the player's own square when it holds a passage takes the passage. The
            // outline then shows the overland render, and a press on the new square brings the
            // player back to the ladder.
            Press(Ladder);
            Assert.Contains("render: Overland", Surface.Outline());
            Press(Character.Square);
            Assert.Equal(Ladder, Character.Square);
        }

        [Fact]
        public void StepOpensAClosedDoorPushesABoulderAndLeavesALockedDoorShut()
        {
            Play();
            var Squares = Shell.Engine.Adventure.World.Maps.SelectMany(M => M.GetSquares()).ToList();
            // This finds the first closed, non-secret door of the wanted lock state whose north
            // neighbour the player can enter, so a Down step from there reaches the door.
            Square DoorBelowOpenGround(bool Locked) => Squares.First(S => S.Door != null && S.Door.IsClosed && S.Door.IsLocked == Locked && !S.Door.Secret && Shell.Engine.CanEnter(S.Adjacent(Pathos.Direction.North), Character));

            // A key step into the closed door opens it; the next goes through.
            var Door = DoorBelowOpenGround(false);
            Shell.Engine.MoveCharacter(Character, Door.Adjacent(Pathos.Direction.North));
            Key(Inv.Key.Down);
            Assert.False(Door.Door.IsClosed);
            Key(Inv.Key.Down);
            Assert.Equal(Door, Character.Square);

            // A step into a boulder rolls it on, the player into its place.
            var Ground = Squares.First(S => Enumerable.Range(0, 3).All(D => Shell.Engine.CanEnter(S.Adjacent(Pathos.Direction.East, D), Character) && S.Adjacent(Pathos.Direction.East, D).IsInteractable(Pathos.Direction.East) && !S.Adjacent(Pathos.Direction.East, D).HasAssets()));
            Shell.Engine.MoveCharacter(Character, Ground);
            Shell.Engine.Generator.PlaceBoulder(Ground.Adjacent(Pathos.Direction.East), Shell.Manifest.Blocks.List.First());
            Key(Inv.Key.Right);
            Assert.Equal(Ground.Adjacent(Pathos.Direction.East), Character.Square);
            Assert.NotNull(Ground.Adjacent(Pathos.Direction.East, 2).Boulder);

            // A press on the locked door leaves it shut, with the engine's caption.
            var Locked = DoorBelowOpenGround(true);
            Shell.Engine.MoveCharacter(Character, Locked.Adjacent(Pathos.Direction.North));
            Application.Window.Process();
            Press(Locked);
            Assert.True(Locked.Door.IsLocked);
            Assert.Equal(Locked.Adjacent(Pathos.Direction.North), Character.Square);
            // LOCKED is the caption the engine gives. Neither the door's lock nor the player's
            // square changes.
            Assert.Contains("LOCKED", Surface.Outline());
        }
    }
}
