using Xunit;

namespace Pathos.Tests
{
    /// <summary>
    /// The in-game screens over the arena, driven as a player would: taps and keys on the surface,
    /// then a frame, which runs the turns; the results are read from the journal and the world.
    /// </summary>
    [Collection("Shell")]
    public class ScreensTests
    {
        private Shell Shell;
        private Inv.Application Application => Shell.Application;
        private Actor Actor;
        private Character Character => Actor.Character;
        private Inv.Surface Surface => Application.Window.ActiveSurface;

        // A new game of the opus world, its introduction closed; Prepare may complete content of the
        // manifest first, where the Codex lacks what an action needs.
        private void Play(Action<Manifest> Prepare = null, bool Close = true)
        {
            this.Shell = TestHost.Launch(Path.Combine(Path.GetTempPath(), "pathos-screens-" + Environment.ProcessId));
            Prepare?.Invoke(Shell.Manifest);
            Shell.NewAdventure(Shell.GetGenerations().First(), "screens");
            this.Actor = Shell.ArenaSurface.StagePanel.Player.Prime;
            if (Close)
                Tap("CLOSE");
        }
        private void Tap(params string[] Captions) => TestHost.Tap(Shell, Captions);
        private void Key(Inv.Key Key) => TestHost.Keys(Shell, Key);
        private void Personal(params string[] Captions)
        {
            Key(Inv.Key.Enter);
            Tap(Captions);
        }
        // An open square next to the character, and the way to it.
        private (Square, Direction) Beside()
        {
            var Square = Character.Square;
            var Direction = new[] { Pathos.Direction.North, Pathos.Direction.East, Pathos.Direction.South, Pathos.Direction.West }.First(D => Shell.Engine.CanMove(Square.Adjacent(D), Character));
            return (Square.Adjacent(Direction), Direction);
        }
        private string Journal => string.Join(Environment.NewLine, Actor.Log.GetEvents().Select(E => E.Message));

        [Fact]
        public void PersonalActionsRunTheirCommands()
        {
            Play();
            // A tap on the hero opens the personal actions, as Enter does.
            var Turn = Shell.Engine.Adventure.Clock.GetTurns();
            Press(Character.Square);
            Tap("WAIT");
            Assert.True(Shell.Engine.Adventure.Clock.GetTurns() > Turn);

            Personal("KICK", "NORTH");
            Assert.Equal(1, Actor.Conduct.Kicks.Value);

            Personal("PRAY");
            Assert.Contains("Kaloi", Journal);

            var (Square, Direction) = Beside();
            Personal("SLIDE", Direction.ToString());
            Assert.Equal(Square, Character.Square);
        }

        [Fact]
        public void TalentsOfferTheirActions()
        {
            Play();
            Assert.DoesNotContain("BLINK", Surface.Outline());
            foreach (var Ability in Character.CurrentForm.Abilities.Concat(Character.MaximumForm.Abilities))
                Ability.Score = 18;
            foreach (var Property in new[] { Shell.Manifest.Blinking.Property, Shell.Manifest.Jumping.Property, Shell.Manifest.Telekinesis.Property, Shell.Manifest.Tunnelling.Property })
                Shell.Engine.GainTalent(null, Character, Property);

            var (_, Direction) = Beside();
            Personal("BLINK", Direction.ToString());
            Assert.Equal(1, Actor.Conduct.Blinks.Value);

            var Blinked = Character.Square;
            Personal("JUMP", Direction.Reverse().ToString());
            Assert.NotEqual(Blinked, Character.Square);

            // Telekinesis fetches the apple beside; tunnelling goes where the apple was.
            var (Square, Way) = Beside();
            var Apple = Shell.Engine.Generator.CreateAsset(Square, Shell.Manifest.Items.List.First(I => I.Name == "apple"));
            Square.PlaceAsset(Apple);
            Personal("TELEKINESIS", Way.ToString());
            Assert.DoesNotContain(Apple, Square.GetAssets());

            Personal("TUNNEL", Way.ToString());
            Assert.Equal(Square, Character.Square);
        }

        [Theory]
        [InlineData("HIDE", false)]
        [InlineData("MIMIC", true)]
        public void ConcealmentRevealsAndConceals(string Action, bool Mimicry)
        {
            // The Codex has no entity that hides or mimics: the hero's is given the concealment,
            // which the new game starts in.
            Play(M => M.Heroes.List.First().Entity.Concealment = new Concealment(Mimicry));
            Assert.True(Character.IsConcealed());
            Personal("REVEAL");
            Assert.False(Character.IsConcealed());
            Personal(Action);
            Assert.True(Character.IsConcealed());
        }

        [Fact]
        public void AttackAsksTheWayAndStrikes()
        {
            Play();
            var (Square, Direction) = Beside();
            Shell.Engine.Generator.PlaceCharacter(Square, Shell.Manifest.Entities.List.First(E => E.Name == "wolf"));
            Personal("ATTACK", Direction.ToString());
            Assert.Contains("Attacking 10 " + Character.Square.GetAddress() + " Kaloi " + Direction, Surface.Outline());
        }

        [Fact]
        public void DismountAndExpelLeaveWhatTheyHold()
        {
            Play();
            var Steed = Shell.Engine.Generator.CreateCharacter(Character.Square, Shell.Manifest.Entities.List.First(E => E.Name == "cow"));
            Steed.SetSquare(Character.Square);
            Character.Mount(Steed);
            var (Square, Direction) = Beside();
            Personal("DISMOUNT", Direction.ToString());
            Assert.Null(Character.Steed);
            Assert.Equal(Square, Character.Square);

            Character.SetStomach(new Stomach(Character));
            var Apple = Shell.Engine.Generator.CreateAsset(Character.Square, Shell.Manifest.Items.List.First(I => I.Name == "apple"));
            Character.Stomach.PlaceAsset(Apple);
            Personal("EXPEL");
            Assert.Contains(Apple, Character.Square.GetAssets());
        }

        [Fact]
        public void TeleportAtWill()
        {
            // The Codex has no teleport at will: regeneration is given the rule.
            Play(M =>
            {
                var Teleporting = M.Properties.List.First(P => P.Name == "life regeneration");
                Teleporting.TeleportChance = Chance.OneIn2;
                Teleporting.SpatialAnchoring = true;
            });
            Shell.Engine.GainTalent(null, Character, Shell.Manifest.Properties.List.First(P => P.Name == "life regeneration"));
            var Square = Character.Square;
            Personal("TELEPORT");
            Assert.NotEqual(Square, Character.Square);
            Assert.Equal(1, Actor.Conduct.Teleports.Value);
        }

        [Fact]
        public void QuickIconUsesItsItem()
        {
            // The Codex's items have no uses: the cheese is given one, with its only motion.
            Play(M =>
            {
                var Motion = M.Motions.List.First();
                Motion.InfluencingAttribute = M.Attributes.List.First();
                M.Items.List.First(I => I.Name == "cheese").UseList.Add(new Use(Motion));
            });
            var Cheese = Character.Inventory.GetPossessedAssets().First(A => A.Item.Name == "cheese");
            var Select = Actor.GetSelect(QuickOrientation.North);
            Select.Action = QuickAction.Item;
            Select.Asset = Cheese;
            Key(Inv.Key.Enter);
            Tap("cheese cheese");
            Assert.Contains("cheese", Journal);
        }

        [Fact]
        public void PolymorphAsksTheFormAndRevertAsksToConfirm()
        {
            // The Codex has no polymorph at will: regeneration is given the rule; the wolf is met later.
            Play(M =>
            {
                var Shifting = M.Properties.List.First(P => P.Name == "life regeneration");
                Shifting.PolymorphChance = Chance.OneIn2;
                Shifting.CorporealShifting = true;
            });
            var Wolf = Shell.Manifest.Entities.List.First(E => E.Name == "wolf");
            Shell.Engine.GainTalent(null, Character, Shell.Manifest.Properties.List.First(P => P.Name == "life regeneration"));
            Personal("POLYMORPH");
            Assert.Contains(Literal.There_are_no_known_polymorphs, Surface.Outline());
            Shell.ArenaSurface.StagePanel.HideBlockingPanels();

            Character.Knowledge.EncounterEntity(Wolf);
            Personal("POLYMORPH");
            PressForm();
            Assert.Equal(Wolf, Character.GetEntity());

            Personal("REVERT");
            Assert.Equal(Wolf, Character.GetEntity());
            Tap("CONFIRM REVERT");
            Assert.False(Character.IsPolymorphed());
        }
        private void Press(Square Square) => TestHost.Press(Shell, Shell.ArenaSurface.BoardPanel, Square);
        // The race query's middle cell: the middle of the 720 square render, above the 48 reserved.
        private void PressForm()
        {
            Surface.Outline();
            var Render = Surface.Targets.OfType<Inv.Render>().Last();
            Render.Press(new Inv.Point(336, 336));
            Render.Release(new Inv.Point(336, 336));
            Application.Window.Process();
        }

        [Fact]
        public void MasterModeTeleportsAndPolymorphs()
        {
            Play();
            Key(Inv.Key.Escape);
            Tap("MASTER MODE OFF", "MASTER MODE");

            var (Square, _) = Beside();
            Personal("MASTER TELEPORT");
            Press(Square);
            Assert.Equal(Square, Character.Square);

            // Every form in the manifest is offered, a race a cell; the middle one is taken.
            Personal("MASTER POLYMORPH");
            Assert.Contains("canine", Surface.Outline());
            Assert.Contains("dragon", Surface.Outline());
            var Hero = Character.GetEntity();
            PressForm();
            Assert.NotEqual(Hero, Character.GetEntity());
            Assert.Contains("polymorphed into " + Character.GetEntity().Name, Journal);
            // The board and the personal panel show the form.
            var Board = Shell.ArenaSurface.BoardPanel;
            Assert.Equal(Character.GetEntity().Glyph, Board.PerceiveCharacterGlyph(Character));
            Key(Inv.Key.Enter);
            Assert.Contains(Character.GetEntity().Glyph.Name, Surface.Outline());
        }

        [Fact]
        public void CraftListsWhatTheWorkbenchCanMakeAndCraftsIt()
        {
            // Away from a workbench nothing is listed.
            Play();
            Key(Inv.Key.C);
            Assert.Null(Surface.FindButton("apple apple"));

            // The buildings of the "screens" world hold workbenches, each with a random surplus; one
            // holds enough for an unskilled hero's apple (half as much again as the apple weighs).
            var Apple = Shell.Manifest.Items.List.First(I => I.Name == "apple");
            var Workbench = Shell.Engine.Adventure.World.Maps.SelectMany(M => M.GetSquares()).First(S => S.Fixture?.Feature.Workbench != null && S.Character == null && S.Fixture.Surplus.GetWeight(Apple.Material).GetUnits() >= Apple.Weight.GetUnits() * 3 / 2);
            var Surplus = Workbench.Fixture.Surplus.GetWeight(Apple.Material);
            Shell.Engine.MoveCharacter(Character, Workbench);
            Key(Inv.Key.C);
            Tap("apple apple");
            Assert.True(Workbench.Fixture.Surplus.GetWeight(Apple.Material) < Surplus);
            Assert.Contains(Workbench.GetAssets().Concat(Character.Inventory.GetPossessedAssets()), A => A.Item == Apple);
            Assert.Contains("apple", Journal);
        }

        // The opus world has no dialogue: one is added to it, as the studio does, for a human beside
        // the hero; its branch to the second node marks the juncture "told".
        private Square Talker(bool Neutral)
        {
            var World = Shell.Engine.Adventure.World;
            var Dialogue = World.AddDialogue("greeting");
            Dialogue.Root.Document.Fragment("Well met.");
            var News = Dialogue.Node();
            News.Document.Fragment("The well is dry.");
            News.Sequence.Add(World.AddJuncture("told"));
            Dialogue.Root.Branch("Any news?", News);
            Dialogue.Root.Branch("Farewell.");
            var (Square, _) = Beside();
            Shell.Engine.Generator.PlaceCharacter(Square, Shell.Manifest.Entities.List.First(E => E.Name == "human"));
            Square.Character.SetNeutral(Neutral);
            Shell.Engine.Generator.AssignDialogue(Square.Character, Dialogue);
            return Square;
        }

        [Fact]
        public void TalkShowsTheNodeAndABranchRunsItsSequence()
        {
            Play();
            Press(Talker(true));
            Assert.Contains("Well met.", Surface.Outline());
            Tap("DialogueConsequence128x128 Any news?");
            Assert.True(Shell.Engine.Adventure.World.GetJuncture("told").Happened);
            Assert.Contains("The well is dry.", Surface.Outline());
        }

        [Fact]
        public void TalkIsRefusedWithAHostileBeside()
        {
            // Beside the hostile talker stands the hero.
            Play();
            var Square = Talker(false);
            Press(Square);
            Assert.DoesNotContain("Well met.", Surface.Outline());
            Assert.Contains(Literal.NOT_NOW, Surface.Outline());
        }

        [Fact]
        public void PresentShowsTheModuleAndContactsItsAuthor()
        {
            Play(Close: false);
            Assert.Contains("Kaloi Opus", Surface.Outline());
            var Launched = new List<Uri>();
            Application.Web.LaunchEvent += Launched.Add;
            Tap("CONTACT");
            Assert.Equal("mailto:jordan.reeve@mail.example?subject=Module%3A%20Kaloi%20Opus", Assert.Single(Launched).OriginalString);
        }
    }
}
