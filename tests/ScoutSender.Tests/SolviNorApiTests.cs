using RensaRo;
using RensaRo.api_v2;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ScoutSender.Tests
{
    /// <summary>
    /// The API v2 jobs that the match window (MatchesManager) drives.
    /// </summary>
    public class SolviNorApiTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public void Dispose()
        {
            standIn.Dispose();
        }

        private SolviNorApi api(string password = "demo2026")
        {
            SolviNorApi solviNorApi = new SolviNorApi(standIn.api, "scout", password, "KEY", "DV-0001");
            // Logs and sent files go under base_directory, so pointing it into the temp folder
            // keeps them inside what Dispose deletes.
            solviNorApi.base_directory = standIn.folder;
            return solviNorApi;
        }

        private static bool sendDVFile(SolviNorApi solviNorApi, int matchId, string path)
        {
            // sendDVFile reports through a callback. The TaskCompletionSource turns it into a wait
            // capped at 10 seconds, so a callback that never fires fails the test instead of
            // hanging it. A second callback would make SetResult throw.
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            solviNorApi.sendDVFile(matchId, path, result => done.SetResult(result));
            Assert.True(done.Task.Wait(10000));
            return done.Task.Result;
        }

        [Fact]
        public void loginTakesTheRightPasswordOnly()
        {
            SolviNorApi wrong = api("sbagliata");
            Assert.False(wrong.login(wrong.username, wrong.password));
            // A failed login must clear the stored password and leave the API disconnected.
            Assert.Equal("", wrong.password);
            Assert.False(wrong.connected);

            SolviNorApi right = api();
            Assert.True(right.login(right.username, right.password));
            Assert.Equal(1002, right.MatchID);

            // a server that can't be reached is also no login, but the cause is written out
            SolviNorApi unreachable = new SolviNorApi("http://127.0.0.1:" + StandIn.freePort() + "/api/v2/", "scout", "demo2026", "KEY", "DV-0001");
            StringWriter console = new StringWriter();
            TextWriter standardOutput = Console.Out;
            // Console.Out is process-wide. Restoring it in finally keeps a failing assert from
            // leaving later tests writing into this StringWriter.
            Console.SetOut(console);
            try
            {
                Assert.False(unreachable.login(unreachable.username, unreachable.password));
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            Assert.NotEqual("", console.ToString().Trim());
        }

        [Fact]
        public void theMatchListMarksTheCurrentMatch()
        {
            SolviNorApi solviNorApi = api();
            solviNorApi.login(solviNorApi.username, solviNorApi.password);
            Assert.Equal(new[] { 1002 }, solviNorApi.getDVMatches().Where(m => m.isCurrent).Select(m => m.MatchID));
        }

        [Fact]
        public void aSentFileIsLoggedAndCanBeDownloaded()
        {
            SolviNorApi solviNorApi = api();
            solviNorApi.login(solviNorApi.username, solviNorApi.password);
            string file = standIn.scoutFile();

            Assert.True(sendDVFile(solviNorApi, 1001, file));

            DVSendLog last = solviNorApi.loadDVSendedLog().Last();
            Assert.Equal(new object[] { 1001, true, "match.dvw" }, new object[] { last.matchID, last.result, last.file });
            DVConnectorMatch match = solviNorApi.getDVMatch(1001);
            Assert.True(match.sendend);
            Assert.Equal("match.dvw", match.sendend_file);

            string downloaded = Path.Combine(standIn.folder, "downloaded.dvw");
            string done = null;
            // The check right after the call expects the callback to have run before
            // DownloadDVMatch returns.
            solviNorApi.DownloadDVMatch(1001, downloaded, path => done = path);
            Assert.Equal(downloaded, done);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(downloaded));
        }

        [Fact]
        public void aMissingFileIsNotSent()
        {
            SolviNorApi solviNorApi = api();
            solviNorApi.login(solviNorApi.username, solviNorApi.password);
            Assert.False(sendDVFile(solviNorApi, 1001, Path.Combine(standIn.folder, "nessuno.dvw")));
            Assert.Empty(solviNorApi.loadDVSendedLog());
            // A failed send must not even create the "files" folder under base_directory.
            Assert.False(Directory.Exists(Path.Combine(standIn.folder, "files")));
        }
    }
}
