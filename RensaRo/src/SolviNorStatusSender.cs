/*
 * Reports this application's status to a remote HTTP API on a schedule and passes back the
 * commands the API returns. start() first gathers the network type, public and local IP, MAC and a
 * measured download rate into fields. It then arms four one-shot timers that re-arm themselves
 * after each run: a status send every 15 s, and every 10 min a second send, a speed check and a
 * local IP check. sendToCloud builds a fresh status from those fields plus the Connector and Match
 * a host assigns, serializes it under statusLock and POSTs it; sendToCloud2 reposts that same
 * object, Base64-encoded, to a second endpoint. Results surface through the onError, onSuccess and
 * onCommand events, raised on whichever thread runs the send, usually a timer thread.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace RensaRo
{
    public class SolviNorStatusSender
    {
        /// <summary>
        /// Sent as the x-service-userkey header by sendToCloud and sendResultCommand; sendToCloud2
        /// sends no such header.
        /// </summary>
        const string XSERVICEUSERKEY = "YOUR_SERVICE_USER_KEY";
        const string XSERVICEUSEDB = "USEDB";
        /// <summary>
        /// Not passed to onError anywhere in this class; its value 99 doubles as the Com code that
        /// makes sendToCloud2 call initialize.setQuitTimer(true).
        /// </summary>
        public const int ERROR_GENERIC = 99;
        /// <summary>
        /// The only code this class passes to onError, raised on a WebException while writing or
        /// reading a request in sendToCloud or sendResultCommand.
        /// </summary>
        public const int ERROR_NO_INTERNET = 7;

        /// <summary>
        /// Downloaded five times in a row by CheckInternetSpeed to time the connection; each
        /// download overwrites the same file in base_directory.
        /// </summary>
        string URL_CHECK_INTERNET_CONNECTION = "https://statusservices-connector.example";

        const int STATUS_READY = 1;

        /// <summary>
        /// Delays in milliseconds: 15000 is 15 s and each 600000 is 10 min. They are due times of
        /// one-shot timers, so the real gap between runs is this delay plus the time the previous
        /// run took.
        /// </summary>
        const int TIMER_SEND = 15000;
        const int TIMER_SEND2 = 600000;
        const int TIMER_CHECKINTERNET = 600000;
        const int TIMER_CHECKLOCALIP = 600000;

        DateTime lastSend;
        DateTime lastCheckInternetSpeed = DateTime.Now;
        DateTime lastLocalIp = DateTime.Now;

        /// <summary>
        /// Assigned by the host after construction; while it is null, sendToCloud reports an
        /// undefined status and a fixed placeholder message instead of match data.
        /// </summary>
        public Connector connector;
        public string VHD;
        public string APPDESCRIPTION = "";

        public int APPCODE;
        public Version APPVERSION;
        
        /// <summary>
        /// Replaced by the constructor's URL argument; request paths are appended by plain
        /// concatenation, so the value must end with a slash.
        /// </summary>
        string URL_BASE_SOLVINORAPI = "https://statusservices-connector.example/Api/";

        /// <summary>
        /// Network facts cached by start and the timers and copied into every status. local_ip,
        /// local_mac and connection_speed keep their old values when a refresh finds nothing or
        /// fails, while a failed public IP lookup resets public_ip to empty.
        /// </summary>
        string public_ip = "";
        string base_directory = "";
        string local_ip = "";
        string local_mac = "";

        /// <summary>
        /// Average of the five samples from CheckInternetSpeed, cast to int when reported.
        /// </summary>
        double connection_speed = 0;
        /// <summary>
        /// Starts as undefined; getConnectionType overwrites it on each call, including with
        /// undefined when no interface is up.
        /// </summary>
        int connection_type = SolviNorStatus.CONNECTION_TYPE_UNDEFINED;

        /// <summary>
        /// Each timer is created with period Timeout.Infinite and re-armed at the end of its own
        /// callback, so two runs of the same timer never overlap.
        /// </summary>
        System.Threading.Timer timerSendToSolviNor;
        System.Threading.Timer timerSendToCloud2;
        System.Threading.Timer timerCheckInternet;
        System.Threading.Timer timerCheckLocalIP;
        /// <summary>
        /// Last status built by sendToCloud and reused by sendToCloud2; it is null until
        /// sendToCloud has run once.
        /// </summary>
        SolviNorStatus solviNorStatus;
        /// <summary>
        /// Guards solviNorStatus for both its construction and its serialization.
        /// </summary>
        readonly object statusLock = new object();

        /// <summary>
        /// Raised with ERROR_NO_INTERNET on network failures; sendToCloud2 never raises it.
        /// </summary>
        public delegate void onErrorEvent(object sender, int error_code);
        public event onErrorEvent onError;

        /// <summary>
        /// Raised only after a response body has been read, and in sendToCloud also parsed without
        /// error.
        /// </summary>
        public delegate void onSuccessEvent(object sender);
        public event onSuccessEvent onSuccess;

        /// <summary>
        /// Raised once per returned command whose AC equals APPCODE, in array order, before
        /// onSuccess.
        /// </summary>
        public delegate void onCommandEvent(object sender, SolviNorStatusCommand cmd);
        public event onCommandEvent onCommand;

        /// <summary>
        /// Stores identity and the API base, then ensures the data folder exists, because
        /// CheckInternetSpeed writes its download there; no network work happens until start.
        /// </summary>
        public SolviNorStatusSender(string URL, string vhd, int app_code, string app_description, Version version, string folder)
        {
            this.URL_BASE_SOLVINORAPI = URL;
            this.VHD = vhd;
            this.APPCODE = app_code;
            this.APPDESCRIPTION = app_description;
            this.APPVERSION = version;
            // With folder "X" the path is the roaming application-data folder plus "\X";
            // CreateDirectory also builds any missing parent folders.
            this.base_directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + folder;
            if (!Directory.Exists(this.base_directory))
            {
                Directory.CreateDirectory(this.base_directory);
            }

            // SessionEnded is a static system event, so this instance stays referenced by it and
            // sends one more report when the session ends.
            Microsoft.Win32.SystemEvents.SessionEnded +=
                    new Microsoft.Win32.SessionEndedEventHandler(OnSessionEnded);
        }

        /* CALLED WHEN WINDOWS LOGOFF OR SHUTDOWN */
        private void OnSessionEnded(object sender, Microsoft.Win32.SessionEndedEventArgs e) {
            // Sets a closing message for logoff or shutdown and reports at once. Other end reasons
            // leave the last server message unchanged, and the final send happens even when no
            // connector is set.
            if (this.connector != null)
            {
                switch (e.Reason)
                {
                    case Microsoft.Win32.SessionEndReasons.Logoff: //LogOff
                        this.connector.statusServerMessage = "Logoff Windows";
                        break;
                    case Microsoft.Win32.SessionEndReasons.SystemShutdown: //SystemShutdown
                        this.connector.statusServerMessage = "Windows shutdown";
                        break;
                }
            }
            // Sent synchronously, so the report carrying the logoff or shutdown text goes out
            // while this handler is still running.
            this.sendToCloud();
        }

        /// <summary>
        /// Runs the lookups synchronously, including five timed downloads and a public IP request,
        /// so it blocks the caller. The first report therefore already carries network values.
        /// </summary>
        public void start()
        {
            

            //Tipo di rete utilizzata
            this.getConnectionType();

            //Public IP Address
            this.GetPublicIPAddress();

            //Local IPAddress
            this.getLocalIpAddress();

            //Controllo velocità connessione
            this.CheckInternetSpeed();

            // Timers are armed only after the first measurements, so no callback reads a field
            // before it has been filled.
            this.TimerCheckInternetSpeed();

            this.TimerLocalIP();

            //Timer Invio Stato a SolviNorAPI
            this.TimerSendToSolviNor();
            this.TimerSendToCloud2();
        }

        private void TimerSendToCloud2()
        {
            // Fires once after 10 min; OnTimerSendToCloud2Elapsed re-arms it after each send
            // finishes.
            this.timerSendToCloud2 = new Timer(OnTimerSendToCloud2Elapsed, null, TIMER_SEND2, Timeout.Infinite);
        }

        private void OnTimerSendToCloud2Elapsed(Object state)
        {
            // Pool threads are reused and a thread's Name can be set only once, so it is set only
            // while still unset; a thread keeps whichever name it got first.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "timerSendToCloud2";
            }
            this.sendToCloud2();
            // Re-armed only after the send returns, so a slow send lengthens the interval instead
            // of overlapping the next one.
            timerSendToCloud2.Change(TIMER_SEND2, Timeout.Infinite);
        }

        private void TimerSendToSolviNor()
        {
            this.timerSendToSolviNor = new Timer(OnTimerSendToCloudElapsed, null, TIMER_SEND, Timeout.Infinite); 
        }

        private void OnTimerSendToCloudElapsed(Object state)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "TimerSendVolleyStatus";
            }
            this.sendToCloud();
            // For example, a send that waits out its 5 s timeout makes consecutive sends start
            // about 20 s apart.
            timerSendToSolviNor.Change(TIMER_SEND, Timeout.Infinite);
        }

        private void TimerCheckInternetSpeed()
        {
            this.timerCheckInternet = new Timer(OnTimeCheckInternetElapsed, null, TIMER_CHECKINTERNET, Timeout.Infinite);
        }

        private void OnTimeCheckInternetElapsed(Object state)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "TimerCheckInternetSpeed";
            }
            this.CheckInternetSpeed();
            this.timerCheckInternet.Change(TIMER_CHECKINTERNET, Timeout.Infinite);
        }

        private void TimerLocalIP()
        {
            this.timerCheckLocalIP = new Timer(OnTimerLocalIPElapsed, null, TIMER_CHECKLOCALIP, Timeout.Infinite);
            
        }

        private void OnTimerLocalIPElapsed(Object state)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "TimerCheckLocalIp";
            }
            this.getLocalIpAddress();
            this.timerCheckLocalIP.Change(TIMER_CHECKLOCALIP, Timeout.Infinite);
        }

        public string sendToCloud()
        {


            //Numero Versione dell'applicazione
            string version = APPVERSION.Major.ToString() + "." + APPVERSION.Minor.ToString() + "." + APPVERSION.Build.ToString();

            // sendToCloud2 serializes the same status from another timer: it waits for it to be whole
            string serializedStatus;
            lock (this.statusLock)
            {
                //Stato dell'SolviNor
                this.solviNorStatus = new SolviNorStatus();
                this.solviNorStatus.VHD = this.VHD;
                this.solviNorStatus.Desc = this.APPDESCRIPTION;
                this.solviNorStatus.Rel = version;
                this.solviNorStatus.Inf = "";
                this.solviNorStatus.IP = this.public_ip;
                this.solviNorStatus.LIP = this.local_ip;
                this.solviNorStatus.MA = this.local_mac;
                this.solviNorStatus.CT = this.connection_type;
                this.solviNorStatus.CS = (int)this.connection_speed;
                // Each report carries exactly one AppStatus entry, describing this application.
                this.solviNorStatus.ASt = new List<AppStatus>();

                //Stato della AppStatus
                AppStatus stApp = new AppStatus();
                stApp.VHD = this.solviNorStatus.VHD;
                stApp.ARel = this.solviNorStatus.Rel;
                stApp.AC = this.APPCODE;

                // Connector values are read fresh on every send; a null match leaves MID at "" and
                // the score and set fields at zero.
                if (this.connector != null)
                {
                    this.solviNorStatus.LU = this.connector.appLastUpdate;
                    this.solviNorStatus.St = this.connector.appstatus;

                    stApp.Inf = this.connector.statusServerMessage;

                    if (this.connector.match != null)
                    {
                        // A null or empty MatchID is sent as "0", the same value used when no
                        // connector is set.
                        stApp.MID = (this.connector.match.MatchID == null || this.connector.match.MatchID == "") ? "0" : this.connector.match.MatchID;

                        stApp.FID = this.connector.match.FIVBMatchID;                    
                        stApp.HP = this.connector.match.scoreA;
                        stApp.GP = this.connector.match.scoreB;
                        stApp.SN = this.connector.match.set;
                    }
                }
                else
                {
                    // Without a connector the last-update time is the current local time in
                    // round-trip form; the K specifier appends the local UTC offset.
                    this.solviNorStatus.LU = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK");
                    this.solviNorStatus.St = AppStatus.APPCODE_STATUS_UNDEFINED;
                    stApp.Inf = "Classi del connector non avviate";

                    stApp.MID = "0";
                    stApp.HP = 0;
                    stApp.GP = 0;
                    stApp.SN = 0;
                }

                // The app entry mirrors the report's time and status, and LU and LA_L both receive
                // the same value.
                stApp.LU = this.solviNorStatus.LU;
                stApp.LA_L = this.solviNorStatus.LU;
                stApp.St = this.solviNorStatus.St;

                this.solviNorStatus.ASt.Add(stApp);

                //Json dell'stato
                serializedStatus = JsonConvert.SerializeObject(this.solviNorStatus);
            }

            //URL
            string apiUri = this.URL_BASE_SOLVINORAPI + "SolviNorStatus/" + this.VHD;

            // These ServicePointManager settings are process-wide, so each send re-applies them
            // for every request the program makes; only TLS 1.2 is offered.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptValidCertificates);
            //It's important to allow the negotiation
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Stream dataStream = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUri);

            // The 5 s limit applies both to obtaining the request stream and to waiting for the
            // response.
            request.Timeout = 5000;

            // Writes the target URL and the JSON body to the console on every send.
            Console.WriteLine(apiUri);
            Console.WriteLine(serializedStatus);
            
            request.Method = "POST";

            request.Headers.Add("x-service-userkey:" + XSERVICEUSERKEY);
            request.Headers.Add("x-service-enviroment:ES");
            request.Headers.Add("x-service-version:" + version);

            request.Accept = "application/json";
            request.ContentType = "application/json";

            // ContentLength must be the UTF-8 byte count, not the character count: "è" is one
            // character but two bytes, and a mismatch makes the write fail.
            byte[] payload = Encoding.GetEncoding("UTF-8").GetBytes(serializedStatus);
            request.ContentLength = payload.Length;

            try
            {
                // A WebException here counts as lost connectivity and returns its message; any
                // other exception returns its message without raising an event.
                dataStream = request.GetRequestStream();
                dataStream.Write(payload, 0, payload.Length);
            }
            catch (WebException e)
            {
                if (this.onError != null)
                {
                    this.onError(this, ERROR_NO_INTERNET);
                }
                return e.Message;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                // Closing the request stream completes the upload before GetResponse is called.
                if (dataStream != null)
                {
                    dataStream.Flush();
                    dataStream.Close();
                }
            }

            try
            {
                this.lastSend = DateTime.Now;

                // GetResponse throws WebException for non-success HTTP statuses as well as for
                // network failures, so both reach the onError branch below.
                using (var reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string resultContent = reader.ReadToEnd();

                    //Parse response
                    SolviNorStatusResponse solviNorStatusResponse = JsonConvert.DeserializeObject<SolviNorStatusResponse>(resultContent);
                    if (solviNorStatusResponse != null)
                    {
                        // Commands addressed to other app codes in the same response are ignored.
                        if (solviNorStatusResponse.RCs.Length > 0)
                        {
                            foreach(SolviNorStatusCommand cmd in solviNorStatusResponse.RCs)
                            {
                                if (cmd.AC == this.APPCODE)
                                {
                                    if (this.onCommand != null)
                                    {
                                        this.onCommand(this, cmd);
                                    }                                    
                                }
                            }
                        }
                    }

                    reader.Close();
                    // onSuccess fires only after every matching command handler has returned.
                    if (this.onSuccess != null)
                    {
                        this.onSuccess(this);
                    }

                    return resultContent;
                }                
            }
            catch (WebException)
            {
                if (this.onError != null)
                {
                    this.onError(this, ERROR_NO_INTERNET);
                }
                
            }
            catch (JsonException)
            {
                // A malformed body raises neither onError nor onSuccess; the method then returns
                // null.
                Console.WriteLine("Error deserialization response SolviNorStatus");
            }
            catch (Exception e)
            {
                // Any other exception while reading or parsing is only written to the console
                // before null is returned.
                Console.WriteLine(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Reposts the status last built by sendToCloud to a second, fixed endpoint as Base64 text
        /// and applies the commands it returns. Every failure is swallowed without events, and
        /// nothing is returned.
        /// </summary>
        public void sendToCloud2()
        {
            string UrlCloud2 = "http://www.league-portal.example/";

            string serializedStatus;
            lock (this.statusLock)
            {
                // Serializes the shared object instead of building a new one, so before any
                // sendToCloud run the body is the JSON literal null.
                serializedStatus = JsonConvert.SerializeObject(this.solviNorStatus);
            }

            // The body is the Base64 of the UTF-8 JSON; for example "{}" becomes "e30=".
            serializedStatus = Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedStatus));

            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptValidCertificates);
            //It's important to allow the negotiation
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Stream dataStream = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(UrlCloud2);

            request.Timeout = 5000;
            request.Method = "POST";

            // No user-key, environment or version headers are sent to this endpoint.
            request.Accept = "application/text";
            request.ContentType = "application/text";

            byte[] payload = Encoding.GetEncoding("UTF-8").GetBytes(serializedStatus);
            request.ContentLength = payload.Length;

            try
            {
                dataStream = request.GetRequestStream();
                dataStream.Write(payload, 0, payload.Length);
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dataStream != null)
                {
                    dataStream.Flush();
                    dataStream.Close();
                }
            }

            try
            {
                using (var reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string resultContent = reader.ReadToEnd();

                    //Parse response
                    SolviNorStatusResponse solviNorStatusResponse = JsonConvert.DeserializeObject<SolviNorStatusResponse>(resultContent);
                    if (solviNorStatusResponse != null)
                    {
                        if (solviNorStatusResponse.RCs.Length > 0)
                        {
                            // Com 99 and Com 98 are acted on for every command, whatever its AC,
                            // before the app-code filter: 99 calls initialize.setQuitTimer(true)
                            // and 98 calls it with false.
                            foreach (SolviNorStatusCommand cmd in solviNorStatusResponse.RCs)
                            {
                                //FORZATURA COMANDO
                                if (cmd.Com == ERROR_GENERIC)
                                {
                                    initialize.setQuitTimer(true);
                                }
                                //FORZATURA COMANDO
                                if (cmd.Com == 98)
                                {
                                    initialize.setQuitTimer(false);
                                }


                                // The same AC filter as in sendToCloud decides which commands
                                // reach onCommand.
                                if (cmd.AC == this.APPCODE)
                                {
                                    if (this.onCommand != null)
                                    {
                                        this.onCommand(this, cmd);
                                    }
                                }                                
                            }
                        }
                    }

                    reader.Close();
                }
            }
            catch (WebException)
            {
            }
            catch (JsonException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the given commands back to the API under VH/Commands/ plus VHD and returns the raw
        /// response body, the write-failure message, or null. The response is not parsed.
        /// </summary>
        public string sendResultCommand(SolviNorStatusCommand[] cmds)
        {

            //Numero Versione dell'applicazione
            string version = APPVERSION.Major.ToString() + "." + APPVERSION.Minor.ToString() + "." + APPVERSION.Build.ToString();
            // The whole array is sent as one JSON array; a one-element array gives a one-item
            // list.
            string serializedStatus = JsonConvert.SerializeObject(cmds);

            //URL
            string apiUri = this.URL_BASE_SOLVINORAPI + "VH/Commands/" + this.VHD;

            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptValidCertificates);
            //It's important to allow the negotiation
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            Stream dataStream = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUri);
            // Uses a shorter 3 s limit than the 5 s used for status sends.
            request.Timeout = 3000;
            request.Method = "POST";
            request.Headers.Add("x-service-userkey:" + XSERVICEUSERKEY);
            request.Headers.Add("x-service-enviroment:ES");
            request.Headers.Add("x-service-version:" + version);

            request.Accept = "application/json";
            request.ContentType = "application/json";

            byte[] payload = Encoding.GetEncoding("UTF-8").GetBytes(serializedStatus);
            request.ContentLength = payload.Length;

            try
            {
                dataStream = request.GetRequestStream();
                dataStream.Write(payload, 0, payload.Length);
            }
            catch (WebException e)
            {
                if (this.onError != null)
                {
                    this.onError(this, ERROR_NO_INTERNET);
                }
                return e.Message;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                if (dataStream != null)
                {
                    dataStream.Flush();
                    dataStream.Close();
                }
            }

            try
            {
                // onSuccess fires for any response that is read successfully; no commands are
                // processed here.
                using (var reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    string resultContent = reader.ReadToEnd();
                    reader.Close();
                    if (this.onSuccess != null)
                    {
                        this.onSuccess(this);
                    }
                    return resultContent;
                }
            }
            catch (WebException)
            {
                if (this.onError != null)
                {
                    this.onError(this, ERROR_NO_INTERNET);
                }
            }
            catch (JsonException)
            {
                Console.WriteLine("Error deserialization response SolviNorStatusCommand");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }


        /// <summary>
        /// Returns true only when the platform reported no policy error, so a name mismatch, an
        /// untrusted chain or a missing certificate rejects the connection.
        /// </summary>
        public bool AcceptValidCertificates(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// The first interface in the Up state decides: a type name containing "Wireless", such as
        /// Wireless80211, means Wi-Fi, and any other type means cable. With no interface up the
        /// type is undefined.
        /// </summary>
        private void getConnectionType()
        {
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus == OperationalStatus.Up)
                {
                    if (n.NetworkInterfaceType.ToString().Contains("Wireless"))
                    {
                        this.connection_type = SolviNorStatus.CONNECTION_TYPE_WIFI;
                        return;
                    }
                    else
                    {
                        this.connection_type = SolviNorStatus.CONNECTION_TYPE_CABLE;
                        return;
                    }
                }
            }

            this.connection_type = SolviNorStatus.CONNECTION_TYPE_UNDEFINED;
            return;
        }

        /// <summary>
        /// Times five sequential downloads of the check URL and averages the rates. Any exception
        /// abandons the run and keeps the previous connection_speed, but the check time is still
        /// updated.
        /// </summary>
        private void CheckInternetSpeed()
        {
            try
            {
                double[] speeds = new double[5];

                for (int i = 0; i < 5; i++)
                {
                    int byteSize = 261;

                    using (WebClient client = new WebClient())
                    {
                        DateTime startTime = DateTime.Now;
                        client.DownloadFile(this.URL_CHECK_INTERNET_CONNECTION, this.base_directory + "\\internetcheck");
                        DateTime endTime = DateTime.Now;

                        // Each sample is the fixed figure 261 divided by the elapsed seconds,
                        // rounded. A 0.5 s download gives 522, and samples 522, 522, 261, 522, 522
                        // average to 469.8.
                        speeds[i] = Math.Round(byteSize / (endTime - startTime).TotalSeconds);
                    }
                }

                this.connection_speed = speeds.Average();

            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }

            this.lastCheckInternetSpeed = DateTime.Now;
        }

        /// <summary>
        /// Called only from start, so no timer refreshes public_ip; any failure leaves it empty.
        /// </summary>
        private void GetPublicIPAddress()
        {
            string ip = "";

            try
            {
                String direction = "";
                WebRequest request = WebRequest.Create("http://checkip.dyndns.org/");
                using (WebResponse response = request.GetResponse())
                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    // The address is then cut from just after "Address: " (9 characters, hence the
                    // +9) up to the last "</body>". For example, a marker starting at index 100
                    // puts the start at 109.
                    direction = stream.ReadToEnd();
                }

                //Search for the ip in the html
                int first = direction.IndexOf("Address: ") + 9;
                int last = direction.LastIndexOf("</body>");
                direction = direction.Substring(first, last - first);

                ip = direction;
            }
            catch (Exception)
            {
            }

            this.public_ip = ip;

        }

        /// <summary>
        /// Takes the first IPv4 address of the host's DNS entry; if there is none, local_ip and
        /// local_mac keep their previous values.
        /// </summary>
        private void getLocalIpAddress()
        {

            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    this.local_ip = ip.ToString();
                    // The MAC is read separately from the first Up interface, so it need not
                    // belong to the adapter that owns local_ip.
                    this.local_mac = GetMacAddress();
                    return;
                }
            }

            return;
        }

        /// <summary>
        /// Formats the first Up interface's physical address as colon-separated uppercase hex, so
        /// bytes 0A 1B 2C give "0A:1B:2C". With no Up interface it returns an empty string.
        /// </summary>
        public string GetMacAddress()
        {
            string macAddresses = "";

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(z => z.ToString("X2")).ToArray());
                    break;
                }
            }

            return macAddresses;

        }
    }
}
