using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace ScoutSender.Tests
{
    public class ParsingTests : System.IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public void Dispose()
        {
            standIn.Dispose();
        }

        [Fact]
        public void readsTheMatchFromTheScoutFile()
        {
            Parsing parsing = new Parsing { deviceId = "DV-0001" };
            Assert.True(parsing.parsingDVFile(standIn.scoutFile()));

            Match match = (Match)parsing.match;
            Assert.Equal("Polisportiva Laguna", parsing.TeamName1);
            Assert.Equal("Volley Adriatica", match.GuestTeamName);
            Assert.Equal("Regular season", match.MatchType);
            Assert.Equal(new[] { 25, 22, 23, 25, 24 }, new[] { parsing.matchResult.Set1Home, parsing.matchResult.Set1Guest, parsing.matchResult.Set2Home, parsing.matchResult.Set2Guest, parsing.matchResult.TimeSet1 });
            Assert.Equal(new[] { 1, 1, 0 }, new[] { parsing.matchResult.WonSetHome, parsing.matchResult.WonSetGuest, parsing.matchResult.Set3Home });
            Assert.Equal(new[] { 3, 0, 1 }, new[] { match.set, match.scoreA, match.scoreB });
            Assert.Equal("1", parsing.TeamPoint2);

            PbP[] rallies = parsing.matchResultPbP.RL;
            Assert.Equal(6, rallies.Length);
            Assert.Equal(new[] { "*P05>LUp", "aP03>LUp", "*05SM+", "a10RM-", "a07AH#" }, rallies[0].Codes);
            Assert.Equal(new[] { false, true, true, true, true, false }, rallies.Select(r => r.Winner_HomeNOTGuest));
            Assert.Equal(new[] { true, false, true, false, true, true }, rallies.Select(r => r.Server_HomeNOTGuest));
            Assert.Equal(new object[] { 2, 2, "18.28.43" }, new object[] { rallies[4].SetNumber, rallies[4].HomePoints, rallies[4].TimeCode });

            AnalitycsTeam home = parsing.analitycs.home;
            Assert.Equal("Regular season", home.MatchType);
            Assert.Equal(new[] { 1, 1, 1, 0, 1, 0, 1, 0 }, new[] { home.serve_pts, home.serve_err, home.reception_pts, home.reception_err, home.attack_pts, home.attack_err, home.block_pts, home.block_err });
            AnalitycsPlayer player = home.players.Single(p => p.id_player == 9);
            Assert.Equal(new[] { 4, 3, 1 }, new[] { player.tot, player.pts, player.err });
            Assert.Equal(1, parsing.analitycs.guest.attack_err);

            Roster[] roster = parsing.matchRoster.HomeTeam.TeamRoster;
            Assert.Equal(new[] { "Ferri", "Conti", "Moro" }, roster.Select(p => p.Surname));
            Assert.True(roster[0].Captain);
            Assert.Equal(1, roster[2].Libero);
            Assert.Equal("Verdi Paolo", parsing.matchRoster.GuestTeam.CoachName);
        }

        [Fact]
        public void processSendsTheMatchToTheServerAndTheBox()
        {
            Parsing parsing = standIn.join();
            parsing.staticFilePath = standIn.scoutFile();
            parsing.url_solvinor = standIn.url;
            int successes = 0;
            parsing.onSuccess += sender => successes++;

            parsing.process(true);

            Assert.Equal(1, successes);
            Assert.Equal(25, (int)JObject.Parse(File.ReadAllText(standIn.received("DVConnector-Match-1002-Result.json")))["Set1Home"]);
            Assert.Equal(6, JObject.Parse(File.ReadAllText(standIn.received("DVConnector-Match-1002-PbP.json")))["RL"].Count());
            Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(standIn.received("DVConnector-Match-1002-Analitycs.json")))["home"]["block_pts"]);
            string roster = standIn.received("DVConnector-Match-1002-Roster.json");
            Assert.Equal("DV-0001", (string)JObject.Parse(File.ReadAllText(roster))["VHD"]);
            Assert.Contains("BFF=1", File.ReadAllText(standIn.received("VH.txt")));
            Assert.Equal(1, parsing.state.VHF);

            // the roster goes again only when it changed, or when a command forces it
            File.Delete(roster);
            parsing.process(true);
            Assert.Equal(2, successes);
            Assert.False(File.Exists(roster));
            Assert.True(parsing.sendRoster(true));
            Assert.True(File.Exists(roster));
        }

        [Fact]
        public void sendDebugPostsWhatTheProgramRecords()
        {
            Parsing parsing = standIn.join();
            parsing.staticFilePath = standIn.scoutFile();
            parsing.process(true);
            bool? sent = null;

            parsing.sendDebug(result => sent = result);

            Assert.True(sent);
            JObject debug = JObject.Parse(File.ReadAllText(standIn.received("DVConnector-Debug.json")));
            Assert.Equal(parsing.staticFilePath, (string)debug["FilePath"]);
            Assert.Equal(1, (int)debug["State"]["SC"]);
        }
    }
}
