using Pathos;
using Xunit;

namespace Pathos.Tests
{
    public class WorldTests
    {
        [Fact]
        public void OpusModuleBuildsTheWorld()
        {
            var Codex = new Codex();
            var Engine = new Engine(Codex.Manifest);
            new OpusModule(Codex).Execute(Engine.Generator);

            var World = Engine.Adventure.World;
            var Overland = World.GetMap("_Overland_");
            var Underground = World.GetMap("_Underground_");
            // The player rises from the sarcophagus of the Rebirth cave below the origin.
            Assert.Same(Underground, World.Start.Map);
            Assert.NotNull(World.Start.Floor);
            Assert.True(World.HasSite("_Kaloi_") && World.HasSite("_Station_"));
            // Farms, ruins, nests and lairs each build a site of their own.
            Assert.True(World.Sites.Count >= 6);
            // One area for each of the 5 x 5 sections; the origin and the towns dig below.
            Assert.Equal(25, Overland.Areas.Count);
            Assert.Contains(Underground.Areas, A => A.Name == "_Rebirth_");
            Assert.Contains(Underground.Areas, A => A.Name == "_Sewers_");

            // A repaired wall joins its neighbours: with walls to its left and below, and on three
            // diagonals, it turns from the left down.
            var Centre = Overland.GetSquares().First(S => S.X > 0 && S.Y > 0 && S.X < Overland.Region.Right && S.Y < Overland.Region.Bottom && Overland.GetSquares(new Region(S.X - 1, S.Y - 1, S.X + 1, S.Y + 1)).All(N => N.Wall == null && N.Door == null && N.Boulder == null));
            foreach (var (X, Y) in new[] { (0, 0), (-1, 0), (0, 1), (-1, -1), (-1, 1), (1, -1) })
                Engine.Generator.PlaceSolidWall(Overland[Centre.X + X, Centre.Y + Y], Codex.Barriers.stone_wall);
            Engine.Generator.RepairMap(Overland, new Region(Centre.X, Centre.Y, Centre.X, Centre.Y));
            Assert.Equal(WallSegment.TopRightCorner, Centre.Wall.Segment);
        }

        [Fact]
        public void TheSameSeedBuildsTheSameWorld()
        {
            // A new adventure as the shell begins it, from the seed typed for it.
            string Build(string SeedText)
            {
                var Shell = TestHost.Launch(Path.Combine(Path.GetTempPath(), "pathos-seed-" + Environment.ProcessId));
                Shell.NewAdventure(Shell.GetGenerations().First(), SeedText);
                return string.Join(",", Shell.Engine.Adventure.World.Maps.Select(M => M.Name)) + Shell.Engine.Adventure.World.Start.ToString();
            }
            Assert.Equal(Build("#2a"), Build("#2a"));
            Assert.NotEqual(Build("#2a"), Build("#2b"));
            // A seed typed as text gives the same code in every run of the program.
            Assert.Equal(17 * 31 * 31 + 'a' * 31 + 'b', Seed.FromText("ab").Code);
            Assert.Equal(255, Seed.FromText("#ff").Code);
        }
    }
}
