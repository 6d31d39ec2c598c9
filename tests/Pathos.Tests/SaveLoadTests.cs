using System.IO;
using Xunit;

namespace Pathos.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void AdventureWrittenAndReadBackIsTheSame()
        {
            var Codex = new Codex();
            var Engine = new Engine(Codex.Manifest);
            Engine.Adventure.SetSeed(Seed.FromCode(42));
            new OpusModule(Codex).Execute(Engine.Generator);
            var Player = Engine.CreatePlayer("tester", Codex.Manifest.Heroes.List[0], false);
            Engine.StartPlayer(Player, Engine.Adventure.World.Start);

            var Text = Write(Codex.Manifest, Engine.Adventure);
            File.WriteAllText("/tmp/load-1.txt", Text);
            var LoadEngine = new Engine(Codex.Manifest);
            new SyntaxReader(new Inv.Syntax.Reader(Text), Codex.Manifest).ReadAdventure(LoadEngine.Adventure);
            var Text2 = Write(Codex.Manifest, LoadEngine.Adventure);
            File.WriteAllText("/tmp/load-2.txt", Text2);
            Assert.Equal(Text, Text2);
        }

        private static string Write(Manifest Manifest, Adventure Adventure)
        {
            var Writer = new StringWriter();
            new SyntaxWriter(new Inv.Syntax.Writer(Writer), Manifest).WriteAdventure(Adventure);
            return Writer.ToString();
        }
    }
}
