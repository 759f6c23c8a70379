using RensaRo;
using ScoutSender;
using SolviNorServer;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScoutSender.Tests
{
    /// <summary>
    /// The stand-in server on 127.0.0.1 and a free port, with a copy of its data in a temporary folder.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string url = "http://127.0.0.1:" + freePort() + "/";
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own server and a
        /// fresh copy of the data in this folder.
        /// </summary>
        public readonly string folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The "server" and "data" folders are expected next to the test assembly.
        /// </summary>
        private static readonly string here = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
        private readonly Server server;

        public StandIn()
        {
            string data = Path.Combine(here, "server");
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                // This keeps the path relative to the data folder by dropping the folder and the
                // separator, e.g. ".../server/a/b.json" becomes "a/b.json".
                string target = Path.Combine(folder, file.Substring(data.Length + 1));
                // File.Copy does not create missing directories.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            server = new Server(url, folder);
            server.start();
        }

        public string api { get { return url + "api/v2/"; } }

        public string received(string name)
        {
            return Path.Combine(folder, "received", name);
        }

        public static int freePort()
        {
            // Port 0 lets the system pick a free port. After Stop nothing listens there, so a URL
            // on it gets its connection refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A copy of the test's scout file in a new folder.</summary>
        public string scoutFile()
        {
            string dir = Path.Combine(folder, "scout-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "match.dvw");
            File.Copy(Path.Combine(here, "data", "match.dvw"), path);
            return path;
        }

        /// <summary>The API and Parsing joined as MainWindow joins them, with the login done.</summary>
        public Parsing join(string user = "scout", string password = "demo2026", string apiUrl = null)
        {
            SolviNorApi solviNorApi = new SolviNorApi(apiUrl ?? api, user, password, "KEY", "DV-0001");
            solviNorApi.base_directory = folder;
            Parsing parsing = new Parsing();
            // The handler is attached before login is called, so the token reaches Parsing when
            // login completes.
            solviNorApi.OnLoginComplete += (sender, e) => parsing.XSERVICETOKEN = solviNorApi.XSERVICETOKEN;
            parsing.URL_BASE_SOLVINORAPI = apiUrl ?? api;
            parsing.updateUrl();
            parsing.solviNorApi = solviNorApi;
            parsing.XSERVICEUSERKEY = "KEY";
            parsing.XSERVICEDEVICECODE = "DV-0001";
            solviNorApi.login(solviNorApi.username, solviNorApi.password);
            parsing.deviceId = "DV-0001";
            return parsing;
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted, since it serves from that
            // folder.
            server.stop();
            Directory.Delete(folder, true);
        }
    }
}
