using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ScoutSender.Tests
{
    /// <summary>
    /// The error codes one process() cycle raises, as MainWindow and App show them.
    /// </summary>
    public class ProcessErrorTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public void Dispose()
        {
            standIn.Dispose();
        }

        private static List<int> errors(Parsing parsing)
        {
            List<int> codes = new List<int>();
            parsing.onError += (sender, code) => codes.Add(code);
            return codes;
        }

        [Fact]
        public void withoutDataVolleyTheTimerCycleStops()
        {
            Parsing parsing = standIn.join();
            parsing.staticFilePath = standIn.scoutFile();
            List<int> codes = errors(parsing);
            parsing.process(false);
            Assert.Equal(new[] { Parsing.ERROR_NO_DATAVOLLEY }, codes);
            Assert.False(File.Exists(standIn.received("DVConnector-Match-1002-Result.json")));
        }

        [Fact]
        public void theTimerCycleSendsOnlyAChangedFile()
        {
            // a process named as DataVolley's
            string fake = Path.Combine(standIn.folder, "DataVolley4");
            File.Copy("/bin/sleep", fake);
            Process.Start("chmod", "+x " + fake).WaitForExit();
            Process dataVolley = Process.Start(fake, "30");
            try
            {
                Parsing parsing = standIn.join();
                parsing.staticFilePath = standIn.scoutFile();
                List<int> codes = errors(parsing);
                int successes = 0;
                parsing.onSuccess += sender => successes++;

                parsing.process(false);
                parsing.process(false);
                File.SetLastWriteTime(parsing.staticFilePath, DateTime.Now.AddMinutes(1));
                parsing.process(false);

                Assert.Equal(2, successes);
                Assert.Equal(new[] { Parsing.ERROR_FILE_NOT_UPDATED }, codes);
            }
            finally
            {
                dataVolley.Kill();
                dataVolley.WaitForExit();
            }
        }

        [Fact]
        public void anEmptyFolderHasNoFile()
        {
            Parsing parsing = standIn.join();
            parsing.setSource(Parsing.SOURCE_FOLDER);
            parsing.staticFolderPath = Path.GetDirectoryName(standIn.scoutFile());
            File.Delete(Path.Combine(parsing.staticFolderPath, "match.dvw"));
            List<int> codes = errors(parsing);
            parsing.process(true);
            Assert.Equal(new[] { Parsing.ERROR_NO_FILE }, codes);
        }

        [Fact]
        public void aFileCutShortIsNoFile()
        {
            Parsing parsing = standIn.join();
            parsing.staticFilePath = standIn.scoutFile();
            File.WriteAllText(parsing.staticFilePath, "[3DATAVOLLEYSCOUT]\r\n[3MATCH]\r\n13/12/2026;18.00.00;\r\n[3TEAMS]\r\n13;Polisportiva");
            List<int> codes = errors(parsing);
            parsing.process(true);
            Assert.Equal(new[] { Parsing.ERROR_NO_FILE }, codes);
        }

        [Fact]
        public void noServerIsNoInternet()
        {
            Parsing parsing = standIn.join(apiUrl: "http://127.0.0.1:" + StandIn.freePort() + "/api/v2/");
            parsing.setMatchId("1002");
            parsing.staticFilePath = standIn.scoutFile();
            List<int> codes = errors(parsing);
            parsing.process(true);
            Assert.Equal(new[] { Parsing.ERROR_NO_INTERNET }, codes);
            Assert.Equal(RensaRo.AppStatus.APPCODE_STATUS_DISCONNECTED, parsing.appstatus);
        }

        [Fact]
        public void aMatchIdIsNeeded()
        {
            Parsing parsing = standIn.join(password: "wrong");
            parsing.staticFilePath = standIn.scoutFile();
            List<int> codes = errors(parsing);
            parsing.process(true);
            // a match the server lacks is the same error
            parsing.setMatchId("4242");
            parsing.XSERVICETOKEN = standIn.join().XSERVICETOKEN;
            parsing.process(true);
            Assert.Equal(new[] { Parsing.ERROR_MATCHID, Parsing.ERROR_MATCHID }, codes);
        }

        [Fact]
        public void aRefusedSendIsASendError()
        {
            Parsing parsing = standIn.join(password: "wrong");
            parsing.setMatchId("1002");
            parsing.staticFilePath = standIn.scoutFile();
            List<int> codes = errors(parsing);
            parsing.process(true);
            Assert.Equal(new[] { Parsing.ERROR_SEND_DATA }, codes);
        }
    }
}
