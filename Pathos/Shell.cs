using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// The running program on one window: profile, engine and the surfaces the screens move between.
    /// </summary>
    internal sealed class Shell
    {
        /// <summary>
        /// The ending of a quest's file name in the data folder, after the quest's name.
        /// </summary>
        public const string QuestExtension = ".quest.txt";

        internal Shell(Game Game, Inv.Application Application)
        {
            this.Game = Game;
            this.Application = Application;
            this.Window = Application.Window;
            this.Profile = Game.Load<Profile>("profile.json");
            Translation.Map.Language = Language.All.List.FirstOrDefault(L => L.Code == Game.Settings.Language) ?? Translation.Map.Language;
            var Codex = new Codex();
            this.Manifest = Codex.Manifest;
            this.Engine = new Engine(Manifest);
            foreach (var Module in new Module[] { new OpusModule(Codex) })
                GenerationList.Add(new Generation(GenerationType.Module, Module.Handle, Module.Name, Module.Description, Module.Colour, Module.RequiresMasterMode, Module.Execute) { Email = Module.Email });
            this.HelpContext = new HelpContext();
            this.AtlasTypeList = new Inv.DistinctList<AtlasType>() { new AtlasType("Default"), new AtlasType("Classic") };

            this.LaunchSurface = new LaunchSurface(this);
            this.ArenaSurface = new ArenaSurface(this);
            this.StudioSurface = new StudioSurface(this);

            // The launch surface shows when the host starts the application, after Install has
            // subscribed to UpdateCheckEvent; the check itself runs as posted work.
            Application.StartEvent += () =>
            {
                LaunchSurface.Show();
                Window.Post(CheckForUpdates);
            };
        }

        public Game Game { get; }
        public Inv.Application Application { get; }
        public Inv.Window Window { get; }
        public Inv.Web Web => Application.Web;
        public Inv.Audio Audio => Application.Audio;
        public Inv.Keyboard Keyboard => Application.Keyboard;
        public Profile Profile { get; }
        public Manifest Manifest { get; }
        public Engine Engine { get; private set; }
        public HelpContext HelpContext { get; }
        public bool AcceptDonations { get; set; }
        /// <summary>
        /// Set when the player asks for the update offered by the update check.
        /// </summary>
        public bool UpdateAnyway { get; set; }
        public event Action<UpdateContext> UpdateCheckEvent;
        public LaunchSurface LaunchSurface { get; }
        public ArenaSurface ArenaSurface { get; }
        public StudioSurface StudioSurface { get; }
        /// <summary>
        /// The surface with the board in use: the studio while it is active, otherwise the arena.
        /// </summary>
        public ActionSurface ActionSurface => Window.IsActiveSurface(StudioSurface) ? StudioSurface : ArenaSurface;
        public bool IsMasterMode => Engine.Adventure.MasterMode && !Engine.SuppressMasterMode;
        public int EdgeWidth => WindowSupport.EdgeWidth(Window.Width);
        public Inv.DistinctList<AtlasType> AtlasTypeList { get; }

        public void SaveProfile(bool Immediate)
        {
            if (Immediate)
                Game.Save("profile.json", Profile);
            else
                Window.Post(() => Game.Save("profile.json", Profile));
        }
        public void SaveSettings()
        {
            Game.Save("settings.json", Game.Settings);
        }
        public Inv.Colour GetBackgroundColour()
        {
            return IsMasterMode ? Theme.MasterModeColour : Theme.BackgroundColour;
        }
        public IEnumerable<Generation> GetGenerations()
        {
            return GenerationList.Concat(GetQuestGenerations());
        }
        public IEnumerable<Generation> GetModules() => GenerationList;
        /// <summary>
        /// The generation with that handle, as GetGenerations has it; of the quests only the handle's own file is read.
        /// </summary>
        public Generation FindGeneration(string Handle)
        {
            var Result = GenerationList.FirstOrDefault(G => G.Handle == Handle);

            if (Result == null && Handle != null && Handle.StartsWith(QuestHandlePrefix, StringComparison.Ordinal))
            {
                var FileName = Handle[QuestHandlePrefix.Length..] + QuestExtension;
                var FilePath = Path.Combine(Game.DataFolder, FileName);

                if (Path.GetFileName(FilePath) == FileName && File.Exists(FilePath))
                    Result = NewQuestGeneration(FilePath);
            }

            return Result;
        }
        public AtlasType DefaultAtlasType() => AtlasTypeList[0];
        public Inv.Image GetAtlasTypeImage(AtlasType AtlasType) => Theme.GetBlankImage("atlas " + AtlasType.Name);
        /// <summary>
        /// The automatic board square size for a window whose shorter side is Dimension: a twelfth of it
        /// in steps of 8, within 16..256.
        /// </summary>
        public int DefaultZoom(int Dimension) => Math.Clamp(Dimension / 12 / 8 * 8, 16, 256);
        public void ShowHelp()
        {
            ActiveShellSurface().ShowMessage(Literal.HELP, HelpContext.Text);
        }
        public void About()
        {
            ActiveShellSurface().ShowMessage("Version " + Game.Version, Manifest.Name + (AcceptDonations ? Environment.NewLine + "Donations are welcome." : ""));
        }
        public void SendFeedback(string Type, string Name, string Email)
        {
            Web.Launch(new Uri("mailto:" + Email + "?subject=" + Uri.EscapeDataString(Type + ": " + Name)));
        }

        /// <summary>
        /// A fresh engine for the adventure, the world built by the generation, and the player started
        /// on its start square in the arena.
        /// </summary>
        internal void NewAdventure(Generation Generation, string SeedText)
        {
            this.Engine = new Engine(Manifest);
            var Adventure = Engine.Adventure;
            Adventure.SetModule(Generation.Handle);
            Adventure.SetAbolition(Game.Settings.AbolitionOfFirearms);
            Adventure.SetSeed(Seed.FromText(SeedText) ?? Seed.FromCode(Environment.TickCount));
            Dice.Source = new Random(Adventure.Seed.Code);

            Generation.Execute(Engine.Generator);

            var Player = Engine.CreatePlayer(Environment.UserName, Manifest.Heroes.List.First(), Profile.StartWithoutCompanion);
            Player.Profile = Profile;
            Engine.StartPlayer(Player, Adventure.World.Start);

            ArenaSurface.Start(Player, Generation.Name + Environment.NewLine + Generation.Description);
        }
        /// <summary>
        /// The adventure saved as text, read into a fresh engine, and its first player back in the arena.
        /// </summary>
        internal void LoadAdventure(string Text)
        {
            // the manifest's item appearances are swapped as the saved adventure had them.
            Engine.Adventure.ReverseShuffle();
            this.Engine = new Engine(Manifest);
            var Adventure = Engine.Adventure;
            new SyntaxReader(new Inv.Syntax.Reader(Text), Manifest).ReadAdventure(Adventure);
            Adventure.CommitShuffle();

            var Player = Adventure.PlayerList.First();
            Player.Profile = Profile;

            ArenaSurface.Start(Player, FindGeneration(Adventure.ModuleHandle)?.Name + Environment.NewLine + "Turn " + Adventure.Clock.GetTurns());
        }
        internal void CheckForUpdates()
        {
            var Address = Environment.GetEnvironmentVariable(UpdateContext.AddressVariable);

            if (UpdateCheckEvent != null && !string.IsNullOrWhiteSpace(Address))
                UpdateCheckEvent(new UpdateContext(LaunchSurface, Address));
        }

        /// <summary>
        /// Each quest the studio saved in the data folder; one with a start is imported from its file when played. Its world
        /// was built by a generation before the studio saved it (the reader restores it as written), so it is not built again.
        /// </summary>
        private IEnumerable<Generation> GetQuestGenerations()
        {
            if (!Directory.Exists(Game.DataFolder))
                yield break;

            foreach (var FilePath in Directory.GetFiles(Game.DataFolder, "*" + QuestExtension).Order())
                yield return NewQuestGeneration(FilePath);
        }
        private Generation NewQuestGeneration(string FilePath)
        {
            var Name = Path.GetFileName(FilePath)[..^QuestExtension.Length];
            var IsPlayable = File.ReadLines(FilePath).Any(L => L.StartsWith(SyntaxGrammar.StartKeyword + " "));

            return new Generation(GenerationType.Quest, QuestHandlePrefix + Name, Name, "A quest made in the studio.", Inv.Colour.Purple, false, IsPlayable ? G => G.Adventure.SetWorld(G.ImportQuest(File.ReadAllBytes(FilePath)).World) : null);
        }
        private ShellSurface ActiveShellSurface() => new ShellSurface[] { ArenaSurface, StudioSurface }.FirstOrDefault(S => Window.IsActiveSurface(S)) ?? LaunchSurface;

        private readonly Inv.DistinctList<Generation> GenerationList = new Inv.DistinctList<Generation>();
        private const string QuestHandlePrefix = "quest:";
    }
}
