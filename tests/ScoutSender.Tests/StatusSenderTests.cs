using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RensaRo;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ScoutSender.Tests
{
    public class StatusSenderTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public void Dispose()
        {
            standIn.Dispose();
        }

        private SolviNorStatusSender sender(string url)
        {
            // as MainWindow makes it
            return new SolviNorStatusSender(url, "DV-0001", 3, "ScoutSender", new Version(1, 2, 3), "ScoutSenderTests");
        }

        [Fact]
        public void theStatusCarriesTheMatchAndBringsTheCommands()
        {
            // The match id and the parsed scout file supply the MID, HP and GP values checked
            // below.
            Parsing parsing = new Parsing { deviceId = "DV-0001" };
            parsing.setMatchId("1002");
            parsing.parsingDVFile(standIn.scoutFile());
            SolviNorStatusSender statusSender = sender(standIn.api);
            statusSender.connector = parsing;
            // A command is queued by dropping a JSON file into the server's commands folder for
            // the device. The device code must match the one the sender uses.
            Directory.CreateDirectory(Path.Combine(standIn.folder, "commands", "DV-0001"));
            SolviNorStatusCommand queued = new SolviNorStatusCommand { ID = "c1", AC = 3, Com = (int)SolviNorStatusCommand.eCommand.getDVSource };
            File.WriteAllText(Path.Combine(standIn.folder, "commands", "DV-0001", "c1.json"), JsonConvert.SerializeObject(queued));
            List<SolviNorStatusCommand> commands = new List<SolviNorStatusCommand>();
            statusSender.onCommand += (s, cmd) => commands.Add(cmd);

            statusSender.sendToCloud();

            // The server writes each status it receives to received/SolviNorStatus-<device>.json.
            JToken app = JObject.Parse(File.ReadAllText(standIn.received("SolviNorStatus-DV-0001.json")))["ASt"][0];
            Assert.Equal(new[] { "1002", "0", "1", "3" }, new[] { (string)app["MID"], (string)app["HP"], (string)app["GP"], (string)app["SN"] });
            Assert.Equal("c1", Assert.Single(commands).ID);

            // A result with S set to eStart.avviato is expected to be stored by the server as
            // STATUS_EXECUTED.
            statusSender.sendResultCommand(new[] { new SolviNorStatusCommand { ID = "c1", AC = 3, Com = queued.Com, S = (int)SolviNorStatusCommand.eStart.avviato } });
            Assert.Equal(SolviNorStatusCommand.STATUS_EXECUTED, (int)JArray.Parse(File.ReadAllText(standIn.received("VH-Commands-DV-0001.json")))[0]["S"]);

            // a command is handed out once
            statusSender.sendToCloud();
            Assert.Single(commands);
        }

        [Fact]
        public void noServerIsNoInternet()
        {
            SolviNorStatusSender statusSender = sender("http://127.0.0.1:" + StandIn.freePort() + "/api/v2/");
            List<int> codes = new List<int>();
            statusSender.onError += (s, code) => codes.Add(code);
            statusSender.sendToCloud();
            // One failed send must raise onError exactly once.
            Assert.Equal(new[] { SolviNorStatusSender.ERROR_NO_INTERNET }, codes);
        }

        [Fact]
        public void theUpdateCheckReadsTheUpdatePage()
        {
            UpdateResult update = new Updater(standIn.url + "update.json").checkUpdate();
            Assert.Equal(new[] { 1, 4, 2 }, new[] { update.MajorVersion, update.MinorVersion, update.BuildVersion });
            Assert.True(update.required);

            // An unreachable update page must yield version 0.0.0 rather than throw.
            UpdateResult none = new Updater("http://127.0.0.1:" + StandIn.freePort() + "/update.json").checkUpdate();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { none.MajorVersion, none.MinorVersion, none.BuildVersion });
        }
    }
}
