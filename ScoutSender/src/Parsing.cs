using Newtonsoft.Json;
using RensaRo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ScoutSender
{
    /// <summary>
    /// Trova il file di backup dello scout di DataVolley (.dvw), ne legge la gara e la invia al
    /// server della Lega e al box SolviNor/VH.
    /// </summary>
    public class Parsing : Connector, INotifyPropertyChanged
    {
        public const int ERROR_NO_DATAVOLLEY = 1;
        public const int ERROR_NO_PENDRIVE = 2;
        public const int ERROR_NO_FILE = 3;
        public const int ERROR_SEND_DATA = 4;
        public const int ERROR_FILE_NOT_UPDATED = 5;
        public const int ERROR_NO_INTERNET = 7;
        public const int ERROR_MATCHID = 9;

        public const int SOURCE_FILE = 0;
        public const int SOURCE_USB = 1;
        public const int SOURCE_FOLDER = 2;

        /// <summary>
        /// Both values are in milliseconds. A cycle starts 10 s after the previous one ends, and
        /// each post times out after 5 s.
        /// </summary>
        const int TIMER_PROCESS = 10000;
        const int TIMEOUT_SEND = 5000;

        static readonly Dictionary<int, string> MESSAGES = new Dictionary<int, string>
        {
            { ERROR_NO_DATAVOLLEY, "Data Volley non attivo" },
            { ERROR_NO_PENDRIVE, "Pendrive USB non inserito" },
            { ERROR_NO_FILE, "File backup non trovato" },
            { ERROR_SEND_DATA, "Errore invio dati" },
            { ERROR_FILE_NOT_UPDATED, "File backup non aggiornato" },
            { ERROR_NO_INTERNET, "Internet assente" },
            { ERROR_MATCHID, "Gara non trovata sul server" }
        };

        public string URL_BASE_SOLVINORAPI = "";
        public string XSERVICEUSERKEY = "";
        public string XSERVICEDEVICECODE = "";
        public string XSERVICETOKEN = "";
        string URL_MATCH = "";
        string URL_DEBUG = "";

        public string user = "";
        public bool ApiV2Connected = false;
        public SolviNorApi solviNorApi;

        public string staticFilePath = "";
        public string staticFolderPath = "";
        int source = SOURCE_FILE;
        int matchId = 0;

        public string TeamName1 = "";
        public string TeamName2 = "";
        public string TeamPoint1 = "0";
        public string TeamPoint2 = "0";

        public State state = new State();
        internal MatchResult matchResult;
        internal MatchResultPbP matchResultPbP;
        internal Analitycs analitycs;
        internal MatchRoster matchRoster;

        string lastRosterSent = "";
        string sentFile = "";
        DateTime sentTime;
        int last_error = 0;

        System.Threading.Timer timerProcess;

        public delegate void onErrorEvent(object sender, int error_code);
        public event onErrorEvent onError;

        public delegate void onSuccessEvent(object sender);
        public event onSuccessEvent onSuccess;

        public event PropertyChangedEventHandler PropertyChanged;

        string _deviceId = "";
        string _url_solvinor = "";
        string _filePath = "";
        public string deviceId { get { return _deviceId; } set { _deviceId = value; notifyChanged(); } }
        public string url_solvinor { get { return _url_solvinor; } set { _url_solvinor = value; notifyChanged(); } }
        public string FilePath { get { return _filePath; } set { _filePath = value; notifyChanged(); } }

        public string statusMessage { get; set; } = "";
        public string statusServerMessage { get; set; } = "";
        public int appstatus { get; set; } = AppStatus.APPCODE_STATUS_UNDEFINED;
        public RensaRo.Match match { get; set; }
        public string appLastUpdate { get; set; } = "";

        public void updateUrl()
        {
            // updateUrl must run after URL_BASE_SOLVINORAPI is set, and the base has to end with
            // "/" because the paths are appended directly.
            this.URL_MATCH = this.URL_BASE_SOLVINORAPI + "DVConnector/Match/";
            this.URL_DEBUG = this.URL_BASE_SOLVINORAPI + "DVConnector/Debug";
        }

        public void notifyChanged()
        {
            // "" avvisa il binding che tutte le proprietà sono cambiate
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }

        public void start()
        {
            // One-shot timer, since the period is Infinite. OnTimerProcessElapsed re-arms it only
            // after process returns, so two cycles never overlap even when the posts are slow.
            this.timerProcess = new System.Threading.Timer(OnTimerProcessElapsed, null, TIMER_PROCESS, Timeout.Infinite);
        }

        public void stop()
        {
            if (this.timerProcess != null)
            {
                this.timerProcess.Dispose();
            }
        }

        private void OnTimerProcessElapsed(object state)
        {
            this.process(false);
            this.timerProcess.Change(TIMER_PROCESS, Timeout.Infinite);
        }

        public void setSource(int sourcetype)
        {
            this.source = sourcetype;
        }

        public void setManualSource(string path)
        {
            // The file is parsed at once, so the match and team names are filled before the first
            // timer cycle.
            this.staticFilePath = path;
            this.source = SOURCE_FILE;
            this.parsingDVFile(path);
        }

        public void setMatchId(string id)
        {
            // A non-numeric id leaves matchId at 0, so currentMatchId falls back to the api's
            // MatchID.
            int.TryParse(id, out this.matchId);
        }

        private int currentMatchId()
        {
            // A manually set id wins. Without an api, 0 is returned.
            if (this.matchId != 0 || this.solviNorApi == null)
            {
                return this.matchId;
            }
            return this.solviNorApi.MatchID;
        }

        public void scanFolder(string path)
        {
            // Only the top directory is searched, and the newest .dvw by write time wins. A
            // missing folder or no match gives "", which then fails File.Exists.
            FileInfo newest = Directory.Exists(path) ? new DirectoryInfo(path).GetFiles("*.dvw").OrderByDescending(f => f.LastWriteTime).FirstOrDefault() : null;
            this.FilePath = newest == null ? "" : newest.FullName;
        }

        /* un ciclo: cerca il file, lo legge e lo invia */
        public void process(bool force)
        {
            // The checks run in order: DataVolley running, file found, file changed, parsed, match
            // id, send. force skips only the running and changed checks.
            this.state.DS = Process.GetProcesses().Any(isDataVolley) ? 1 : 0;
            if (this.state.DS == 0 && !force)
            {
                this.error(ERROR_NO_DATAVOLLEY);
                return;
            }

            if (this.source == SOURCE_USB)
            {
                DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable && d.IsReady);
                this.state.USB = drive == null ? 0 : 1;
                if (drive == null)
                {
                    this.error(ERROR_NO_PENDRIVE);
                    return;
                }
                // Only the first ready removable drive is used.
                this.scanFolder(drive.RootDirectory.FullName);
            }
            else if (this.source == SOURCE_FOLDER)
            {
                this.scanFolder(this.staticFolderPath);
            }
            else
            {
                this.FilePath = this.staticFilePath;
            }

            this.state.BFF = File.Exists(this.FilePath) ? 1 : 0;
            if (this.state.BFF == 0)
            {
                this.error(ERROR_NO_FILE);
                return;
            }

            DateTime written = File.GetLastWriteTime(this.FilePath);
            this.state.BFD = written.ToString("yyyy-MM-ddTHH:mm:ss");
            // The file counts as changed when its path or write time differs from the last fully
            // successful send. sentFile and sentTime are set only after every post succeeds, so a
            // failed cycle is retried on the next tick.
            this.state.BFU = (this.FilePath != this.sentFile || written != this.sentTime) ? 1 : 0;
            if (this.state.BFU == 0 && !force)
            {
                this.error(ERROR_FILE_NOT_UPDATED);
                return;
            }

            if (!this.parsingDVFile(this.FilePath))
            {
                this.error(ERROR_NO_FILE);
                return;
            }
            // 0 means neither setMatchId nor the api supplied an id.
            if (this.matchResult.MatchID == 0)
            {
                this.error(ERROR_MATCHID);
                return;
            }

            // Posts go in the order Result, PbP, Analitycs, Roster. The first nonzero code skips
            // the rest and becomes the reported error.
            string url = this.URL_MATCH + this.matchResult.MatchID.ToString() + "/";
            int code = this.post(url + "Result", JsonConvert.SerializeObject(this.matchResult));
            if (code == 0)
            {
                code = this.post(url + "PbP", JsonConvert.SerializeObject(this.matchResultPbP));
            }
            if (code == 0)
            {
                code = this.post(url + "Analitycs", JsonConvert.SerializeObject(this.analitycs));
            }
            if (code == 0)
            {
                code = this.postRoster(false);
            }
            this.state.SC = code == 0 ? 1 : 0;
            if (code != 0)
            {
                this.error(code);
                return;
            }

            this.sentFile = this.FilePath;
            this.sentTime = written;
            this.last_error = 0;
            this.appLastUpdate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK");
            this.appstatus = AppStatus.APPCODE_STATUS_OK;
            this.statusMessage = "Invio dati OK";
            this.onSuccess?.Invoke(this);
            // The box is notified only after a successful cycle, and its result does not change
            // appstatus.
            this.sendToVH();
        }

        private static bool isDataVolley(Process process)
        {
            try
            {
                return process.ProcessName.StartsWith("DataVolley", StringComparison.OrdinalIgnoreCase);
            }
            catch (InvalidOperationException)
            {
                // il processo è finito nel frattempo
                return false;
            }
        }

        private void error(int code)
        {
            this.last_error = code;
            // Every code that reaches here, including those returned by post and postRoster, has a
            // MESSAGES entry. A code without one would throw KeyNotFoundException.
            this.statusMessage = MESSAGES[code];
            // No internet maps to disconnected, an unchanged file to warning, and everything else
            // to error.
            this.appstatus = code == ERROR_NO_INTERNET ? AppStatus.APPCODE_STATUS_DISCONNECTED : (code == ERROR_FILE_NOT_UPDATED ? AppStatus.APPCODE_STATUS_WARNING : AppStatus.APPCODE_STATUS_ERROR);
            this.onError?.Invoke(this, code);
        }

        public bool sendRoster(bool force)
        {
            return this.postRoster(force) == 0;
        }

        private int postRoster(bool force)
        {
            if (this.matchRoster == null)
            {
                return ERROR_NO_FILE;
            }
            string roster = JsonConvert.SerializeObject(this.matchRoster);
            // Roster JSON identical to the last accepted one is not sent again unless forced.
            // lastRosterSent changes only after a successful post, so a failed send is retried.
            if (!force && roster == this.lastRosterSent)
            {
                return 0;
            }
            int code = this.post(this.URL_MATCH + this.matchRoster.MatchID.ToString() + "/Roster", roster);
            if (code == 0)
            {
                this.lastRosterSent = roster;
            }
            return code;
        }

        public void sendToVH()
        {
            if (string.IsNullOrEmpty(this.url_solvinor))
            {
                return;
            }
            // VHF is 0 only when the box gave no HTTP response; an HTTP error reply still counts
            // as 1.
            this.state.VHF = this.post(this.url_solvinor, this.state.ToString(), "text/plain") == ERROR_NO_INTERNET ? 0 : 1;
        }

        public void sendDebug(Action<bool> onComplete = null)
        {
            // Without an api, DVSendLog is serialized as null.
            var debug = new { State = this.state, this.FilePath, Error = this.last_error, DVSendLog = this.solviNorApi?.loadDVSendedLog() };
            bool result = this.post(this.URL_DEBUG, JsonConvert.SerializeObject(debug)) == 0;
            onComplete?.Invoke(result);
        }

        /* invia i dati: 0 se il server li ha presi, altrimenti il codice di errore */
        private int post(string url, string body, string contentType = "application/json")
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = TIMEOUT_SEND;
                request.Method = "POST";
                request.Headers.Add("x-service-userkey:" + this.XSERVICEUSERKEY);
                request.Headers.Add("x-service-devicecode:" + this.XSERVICEDEVICECODE);
                request.Headers.Add("x-service-token:" + this.XSERVICETOKEN);
                request.Accept = "application/json";
                request.ContentType = contentType;

                byte[] payload = Encoding.UTF8.GetBytes(body);
                request.ContentLength = payload.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(payload, 0, payload.Length);
                }
                // Only a successful status gets here. GetResponse throws WebException for 4xx and
                // 5xx, which the catch below maps.
                request.GetResponse().Close();
                return 0;
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    // No HTTP response at all, for example on a timeout or a refused connection,
                    // is reported as no internet.
                    return ERROR_NO_INTERNET;
                }
                // 404 means the server does not know the match id.
                return response.StatusCode == HttpStatusCode.NotFound ? ERROR_MATCHID : ERROR_SEND_DATA;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return ERROR_SEND_DATA;
            }
        }

        /* legge il file .dvw: false se non si può leggere (bloccato, troncato) */
        public bool parsingDVFile(string path)
        {
            try
            {
                // Any exception, such as a locked file, a missing [3MATCH] or [3TEAMS] section, or
                // a short team list, returns false. In that case the fields from the previous
                // parse are kept, because readMatch assigns them only at its end.
                Dictionary<string, List<string[]>> sections = readSections(path);
                this.readMatch(sections);
                // FilePath changes only after a complete parse.
                this.FilePath = path;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Errore lettura file DataVolley: " + e.Message);
                return false;
            }
        }

        private static Dictionary<string, List<string[]>> readSections(string path)
        {
            Dictionary<string, List<string[]>> sections = new Dictionary<string, List<string[]>>();
            List<string[]> current = null;
            // DataVolley tiene il file aperto mentre scrive
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.Default))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Section headers start with "[3". Lines before the first header are ignored,
                    // blank lines are dropped, and a repeated header replaces the earlier section.
                    if (line.StartsWith("[3"))
                    {
                        current = new List<string[]>();
                        sections[line.Trim()] = current;
                    }
                    else if (current != null && line.Trim() != "")
                    {
                        current.Add(line.Split(';'));
                    }
                }
            }
            return sections;
        }

        private static List<string[]> rows(Dictionary<string, List<string[]>> sections, string name)
        {
            return sections.ContainsKey(name) ? sections[name] : new List<string[]>();
        }

        private static string field(string[] row, int index)
        {
            // A missing column reads as "", and number then reads that as 0.
            return index < row.Length ? row[index].Trim() : "";
        }

        private static int number(string text)
        {
            // Unparsable text gives 0.
            int.TryParse(text, out int value);
            return value;
        }

        private void readMatch(Dictionary<string, List<string[]>> sections)
        {
            string[] info = sections["[3MATCH]"][0];
            List<string[]> teams = sections["[3TEAMS]"];
            Match m = new Match();
            m.MatchID = this.currentMatchId().ToString();
            m.DateTime = (field(info, 0) + " " + field(info, 1)).Trim();
            m.Season = field(info, 2);
            m.Competition = field(info, 3);
            m.MatchType = field(info, 4);
            m.HomeTeamID = number(field(teams[0], 0));
            m.HomeTeamName = field(teams[0], 1);
            m.wonSetHome = number(field(teams[0], 2));
            m.GuestTeamID = number(field(teams[1], 0));
            m.GuestTeamName = field(teams[1], 1);
            m.wonSetGuest = number(field(teams[1], 2));

            MatchResult result = new MatchResult();
            result.MatchID = number(m.MatchID);
            result.VHD = this.deviceId;
            result.FIVBMatchID = m.FIVBMatchID;
            result.MatchType = m.MatchType;
            List<string[]> setLines = rows(sections, "[3SET]");
            // At most five set rows are read. A row whose first field is not "True", or whose
            // score does not split into two parts, is skipped but still uses up its position. For
            // example, the third row "True;…;25-23" sets Set3Home 25 and Set3Guest 23.
            for (int i = 0; i < setLines.Count && i < 5; i++)
            {
                string[] score = field(setLines[i], 4).Split('-');
                if (field(setLines[i], 0) != "True" || score.Length != 2)
                {
                    continue;
                }
                setRow row = new setRow { set = i + 1, home = number(score[0]), guest = number(score[1]), time = number(field(setLines[i], 5)) };
                // Needs MatchResult fields named Set1Home to Set5Home, Set1Guest to Set5Guest and
                // TimeSet1 to TimeSet5. GetField returns null for any other name, and SetValue
                // would then throw.
                typeof(MatchResult).GetField("Set" + row.set + "Home").SetValue(result, row.home);
                typeof(MatchResult).GetField("Set" + row.set + "Guest").SetValue(result, row.guest);
                typeof(MatchResult).GetField("TimeSet" + row.set).SetValue(result, row.time);
                // A tied score counts for neither team.
                result.WonSetHome += row.home > row.guest ? 1 : 0;
                result.WonSetGuest += row.guest > row.home ? 1 : 0;
            }

            Team home = this.readTeam(sections, "[3PLAYERS-H]", teams[0], m);
            Team guest = this.readTeam(sections, "[3PLAYERS-V]", teams[1], m);
            MatchRoster roster = new MatchRoster { MatchID = result.MatchID, VHD = this.deviceId, MatchType = m.MatchType, MatchDateTime = m.DateTime, FIVBMatchID = m.FIVBMatchID, HomeTeam = home, GuestTeam = guest };

            Analitycs analitycs = new Analitycs { VHD = this.deviceId, DateTime = m.DateTime, home = new AnalitycsTeam { TeamID = m.HomeTeamID, players = new List<AnalitycsPlayer>() }, guest = new AnalitycsTeam { TeamID = m.GuestTeamID, players = new List<AnalitycsPlayer>() } };
            PropertyCopier<Match, Analitycs>.Copy(m, analitycs);
            PropertyCopier<Match, AnalitycsTeam>.Copy(m, analitycs.home);
            PropertyCopier<Match, AnalitycsTeam>.Copy(m, analitycs.guest);

            List<PbP> rallies = this.readScout(rows(sections, "[3SCOUT]"), m, result, analitycs);
            // The JSON round trip copies every field of result that MatchResultPbP shares, giving
            // pbp its own copy.
            MatchResultPbP pbp = JsonConvert.DeserializeObject<MatchResultPbP>(JsonConvert.SerializeObject(result));
            pbp.RL = rallies.ToArray();

            this.matchResult = result;
            this.matchResultPbP = pbp;
            this.analitycs = analitycs;
            this.matchRoster = roster;
            this.match = m;
            this.TeamName1 = m.HomeTeamName;
            this.TeamName2 = m.GuestTeamName;
            this.TeamPoint1 = m.scoreA.ToString();
            this.TeamPoint2 = m.scoreB.ToString();
            // readScout set m.set, scoreA and scoreB from the last point row.
            this.state.SN = m.set;
        }

        private Team readTeam(Dictionary<string, List<string[]>> sections, string section, string[] teamRow, Match m)
        {
            Team team = new Team { MatchID = number(m.MatchID), MatchType = m.MatchType, TeamID = number(field(teamRow, 0)), FIVBMatchID = m.FIVBMatchID, TeamName = field(teamRow, 1), CoachName = field(teamRow, 3), AssistantCoachName = field(teamRow, 4) };
            List<Roster> players = new List<Roster>();
            foreach (string[] p in rows(sections, section))
            {
                // squadra;numero;indice;zone di partenza dei set 1-5;id;cognome;nome;soprannome;ruolo speciale (L o C)
                string role = field(p, 12);
                players.Add(new Roster
                {
                    MatchID = team.MatchID, VHD = this.deviceId, MatchType = m.MatchType, TeamID = team.TeamID, FIVBMatchID = m.FIVBMatchID,
                    ShirtNumber = number(field(p, 1)), S1 = field(p, 3), S2 = field(p, 4), S3 = field(p, 5), S4 = field(p, 6), S5 = field(p, 7),
                    PlayerID = field(p, 8), Surname = field(p, 9), Name = field(p, 10), Captain = role == "C", Libero = role == "L" ? 1 : 0
                });
            }
            team.TeamRoster = players.ToArray();
            return team;
        }

        /* [3SCOUT]: un codice per riga, poi ora (7), set (8) e zone dei palleggiatori (9 e 10) */
        private List<PbP> readScout(List<string[]> scout, Match m, MatchResult result, Analitycs analitycs)
        {
            List<PbP> rallies = new List<PbP>();
            List<string> codes = new List<string>();
            bool server = true;
            foreach (string[] row in scout)
            {
                string code = field(row, 0);
                if (code.Length < 2 || code.StartsWith("**"))
                {
                    continue;
                }
                // A leading '*' marks the home team; any other first character counts as guest.
                bool homeTeam = code[0] == '*';
                // A point row such as "*p25:23" gives home 25, guest 23. The codes collected since
                // the previous point go into the rally, and the server recorded is the one before
                // this point.
                if (code[1] == 'p' && code.Contains(":"))
                {
                    string[] score = code.Substring(2).Split(':');
                    PbP rally = new PbP
                    {
                        RallyID = rallies.Count + 1, MatchID = result.MatchID, VHD = this.deviceId, TimeCode = field(row, 7), SetNumber = number(field(row, 8)),
                        HomePoints = number(score[0]), GuestPoints = number(score[1]), HomeSetterZone = number(field(row, 9)), GuestSetterZone = number(field(row, 10)),
                        Winner_HomeNOTGuest = homeTeam, Server_HomeNOTGuest = server, Codes = codes.ToArray()
                    };
                    rallies.Add(rally);
                    codes.Clear();
                    // chi vince lo scambio va al servizio
                    server = homeTeam;
                    m.set = rally.SetNumber;
                    m.scoreA = rally.HomePoints;
                    m.scoreB = rally.GuestPoints;
                    continue;
                }
                codes.Add(code);
                // squadra, numero di maglia, fondamentale, tipo, valutazione
                if (code.Length < 6 || !char.IsDigit(code[1]) || !char.IsDigit(code[2]))
                {
                    continue;
                }
                char skill = code[3];
                char evaluation = code[5];
                if (skill == 'S')
                {
                    server = homeTeam;
                }
                // Player points count '#' only on serve, attack and block, while team points in
                // the switch also count '#' on reception. A mistake is '=' on any skill, or '/' on
                // an attack or block.
                bool point = evaluation == '#' && (skill == 'S' || skill == 'A' || skill == 'B');
                bool mistake = evaluation == '=' || (evaluation == '/' && (skill == 'A' || skill == 'B'));
                AnalitycsTeam team = homeTeam ? analitycs.home : analitycs.guest;
                int shirt = number(code.Substring(1, 2));
                // Players are keyed by shirt number within the team and created on their first
                // action.
                AnalitycsPlayer player = team.players.FirstOrDefault(p => p.id_player == shirt);
                if (player == null)
                {
                    player = new AnalitycsPlayer { id_player = shirt };
                    team.players.Add(player);
                }
                player.tot++;
                player.pts += point ? 1 : 0;
                player.err += mistake ? 1 : 0;
                int pts = evaluation == '#' ? 1 : 0;
                int err = mistake ? 1 : 0;
                // Other skills count only toward the player totals.
                switch (skill)
                {
                    case 'S':
                        team.serve_pts += pts;
                        team.serve_err += err;
                        break;
                    case 'R':
                        team.reception_pts += pts;
                        team.reception_err += err;
                        break;
                    case 'A':
                        team.attack_pts += pts;
                        team.attack_err += err;
                        break;
                    case 'B':
                        team.block_pts += pts;
                        team.block_err += err;
                        break;
                }
            }
            return rallies;
        }
    }
}
