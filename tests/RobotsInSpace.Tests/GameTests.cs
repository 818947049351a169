using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RobotsInSpace.Tests
{
    public class GameTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_game;

        public GameTests(GameFixture game)
        {
            m_game = game;
        }

        private string Server { get { lock (m_game.Server) return m_game.Server.ToString(); } }

        [Fact]
        public void TheTeamsJoinPlaceTheirRobotsAndStart()
        {
            Assert.Equal(6, GameFixture.Count(m_game.Server, "Join: "));
            Assert.Equal(1, GameFixture.Count(m_game.Server, "Start: 2 teams"));
            // Each team's three robots stand in one start set.
            foreach (var team in new[] { "0", "1" })
                Assert.Single(Regex.Matches(Server, "Placement: " + team + @"\d at .*start set (\d)").Select(m => m.Groups[1].Value).Distinct());
            Assert.All(m_game.Clients, c => Assert.Equal(1, GameFixture.Count(c, "Init completed!")));
            // A teammate that leaves closes its links: the two left see it lost, and keep running.
            Assert.All(new[] { m_game.Clients[3], m_game.Clients[5] }, c =>
            {
                Assert.Equal(1, GameFixture.Count(c, "Connection to Bodyguard1 is lost."));
                Assert.Equal(0, GameFixture.Count(c, "Exception"));
            });
        }

        [Fact]
        public void TeamAsLeaderTakesCrystals()
        {
            Assert.Contains("Crystal taken: team 0 (TEST_A)", Server);
        }

        [Fact]
        public void GuardsStandBesideACrystalFacingItAndShootEnemies()
        {
            var map = File.ReadAllLines(Path.Combine(m_game.Root, "stubs", "RidRServer", "map.txt"));
            var beams = Regex.Matches(Server, @"Beam: \d+ from \((\d+), (\d+)\)");
            Assert.NotEmpty(beams);
            // A guard shoots only once it has turned to face its crystal from the next tile.
            Assert.All(beams, b => Assert.Equal('C', map[int.Parse(b.Groups[2].Value)][int.Parse(b.Groups[1].Value)]));
            Assert.Matches(@"Hit: \d[12] stuns", Server);
        }

        [Fact]
        public void TheGameEndsAndEveryClientPrintsTheScoreboard()
        {
            Assert.Contains("Final score:", Server);
            Assert.All(m_game.Clients, c =>
            {
                Assert.Equal(1, GameFixture.Count(c, "Game Ended!"));
                Assert.Equal(2, GameFixture.Count(c, "Received from server: Crystals:"));
            });
        }

        [Fact]
        public void AClientWithDrawOnLoadsItsContentAndStaysUp()
        {
            // A texture or font that fails to load ends the process in LoadContent.
            Assert.False(m_game.DrawClient.HasExited);
            Assert.Equal(0, GameFixture.Count(m_game.Clients[0], "Exception"));
            Assert.Equal(1, GameFixture.Count(m_game.Clients[0], "Game Ended!"));
        }
    }
}
