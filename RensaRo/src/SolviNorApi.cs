using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using Path = System.IO.Path;

namespace RensaRo
{
    /// <summary>
    /// Client for the connector REST API. Each request carries the credentials and token as
    /// x-service headers. Failures are written to the console and come back as default(T) rather
    /// than as exceptions, so callers must handle null or 0.
    /// </summary>
    public class SolviNorApi
    {
        /// <summary>
        /// DownloadFile reuses one instance for the whole download and UpdateData changes it in
        /// place, so handlers must copy any values they keep.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public long TransferredBytes { get; set; }
            public int TransferredPercents { get; set; }
            public long TotalBytesLength { get; set; }

            public ProgressEventArgs(long transferredBytes, int transferredPercents, long totalBytesLength)
            {
                TransferredBytes = transferredBytes;
                TransferredPercents = transferredPercents;
                TotalBytesLength = totalBytesLength;
            }
            public ProgressEventArgs(long totalBytesLength)
            {
                TotalBytesLength = totalBytesLength;
            }

            public void UpdateData(long transferredBytes, int transferredPercents)
            {
                TransferredBytes = transferredBytes;
                TransferredPercents = transferredPercents;
            }
        }
        public bool connected = false;
        public int MatchID = 0;
        public event EventHandler OnLoginComplete;
        public event EventHandler OnLogoutComplete;

        private long _totalBytesLength;
        private long _transferredBytes;

        /// <summary>
        /// Whole percent computed in long, e.g. 512 of 2048 bytes gives 25. It stays 0 when the
        /// length is unknown (ContentLength -1) or zero.
        /// </summary>
        private int _transferredPercents => _totalBytesLength > 0 ? (int)((100 * _transferredBytes) / _totalBytesLength) : 0;
        public string base_directory = "";
        private string URL_API_V2 = "https://services.example/api/v2/";
        private string XSERVICEUSERKEY = "";
        private string XSERVICEDEVICECODE = "";
        /// <summary>
        /// Login overwrites this with the returned TokenCode and logout clears it.
        /// </summary>
        public string XSERVICETOKEN = "MYTOKENKEY";
        public string XSERVICESOFTWARE = "";
        private string _defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public string username = "";
        public string password = "";

        public SolviNorApi(string URL,string user, string pss, string XSERVICEUSERKEY, string XSERVICEDEVICECODE)
        {
            URL_API_V2 = URL;
            this.XSERVICEUSERKEY = XSERVICEUSERKEY;
            this.XSERVICEDEVICECODE = XSERVICEDEVICECODE;
            username = user;
            password = pss;

        }
        /// <summary>
        /// Each args entry is joined with "&amp;" exactly as given, so entries must already be
        /// "key=value", e.g. ["a=1","b=2"] gives path?a=1&amp;b=2. The result is default(T) for a
        /// non-OK status, a literal "null" body or any exception.
        /// </summary>
        public T getApi<T>(string path, List<string> args=null)
        {
            string result = "";
            string qs = "";
            if (args != null && args.Count > 0)
            {
                qs = string.Join("&", args);
            }
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(URL_API_V2 + path + (qs != "" ? "?" + qs : ""));

            httpWebRequest.Method = "GET";
            // The "name:value" form of Headers.Add sends the value unchanged.
            httpWebRequest.Headers.Add("x-service-username" + ":" + username);
            httpWebRequest.Headers.Add("x-service-password" + ":" + password);
            httpWebRequest.Headers.Add("x-service-userkey" + ":" + XSERVICEUSERKEY);
            httpWebRequest.Headers.Add("x-service-devicecode" + ":" + XSERVICEDEVICECODE);
            httpWebRequest.Headers.Add("x-service-token" + ":" + XSERVICETOKEN);
            httpWebRequest.Headers.Add("x-service-software" + ":" + XSERVICESOFTWARE);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            try
            {
                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (var responseStream = httpResponse.GetResponseStream())
                    {
                        result = new StreamReader(responseStream, Encoding.UTF8).ReadToEnd();
                        // A literal JSON null body ends as default(T) without being deserialized.
                        if (result == "null")
                        {
                            result = null;
                        }
                    }

                    if (result != null)
                    {
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
                else
                {
                    Console.WriteLine("ERROR GET: Errore nella risposta dal server");
                }
            }
            catch (HttpListenerException exception)
            {
                Console.WriteLine(exception.Message);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
            return default(T);
        }
        /// <summary>
        /// Posts item as JSON. Unlike getApi, no status check is made: any response that
        /// GetResponse does not throw on is deserialized. Send or read failures give default(T).
        /// </summary>
        public T postApi<T>(string path, object item, List<string> args=null)
        {
            string result = "";
            string qs = "";
            if (args != null && args.Count > 0)
            {
                qs = string.Join("&", args);
            }
            var url = URL_API_V2 + path + (qs != "" ? "?" + qs : "");
            string postData = JsonConvert.SerializeObject(item);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("x-service-username" + ":" + username);
            httpWebRequest.Headers.Add("x-service-password" + ":" + password);
            httpWebRequest.Headers.Add("x-service-userkey" + ":" + XSERVICEUSERKEY);
            httpWebRequest.Headers.Add("x-service-devicecode" + ":" + XSERVICEDEVICECODE);
            httpWebRequest.Headers.Add("x-service-token" + ":" + XSERVICETOKEN);
            httpWebRequest.Headers.Add("x-service-software" + ":" + XSERVICESOFTWARE);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";


            var data = Encoding.GetEncoding("UTF-8").GetBytes(postData);
            // This must be the UTF-8 byte count, not the character count ("è" is 2 bytes), and it
            // must be set before GetRequestStream.
            httpWebRequest.ContentLength = data.Length;
            try
            {
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (WebException exception)
            {
                Console.WriteLine(exception.Message);
                return default(T);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                return default(T);
            }
            try
            {
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
     
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                    streamReader.Close();
                    if (result == "null")
                    {
                        result = null;
                    }

                    if (result != null)
                    {
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (WebException exception)
            {
                Console.WriteLine(exception.Message);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }

            return default(T);
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await. The outcome reaches the
        /// caller only through onComplete: true only when the body is exactly "true", false on any
        /// failure.
        /// </summary>
        private async void uploadFile(string path, List<string> args, string file_path, Action<bool> onComplete)
        {
            string qs = "";
            if (args != null && args.Count > 0)
            {
                qs = string.Join("&", args);
            }
            var url = URL_API_V2 + path + (qs != "" ? "?" + qs : "");
            var httpClient = new HttpClient();
            try
            {
                var form = new MultipartFormDataContent();

                var fileContents = File.ReadAllBytes(file_path);
                FileInfo fileInfo = new FileInfo(file_path);
                httpClient.DefaultRequestHeaders.Add("x-service-username", username);
                httpClient.DefaultRequestHeaders.Add("x-service-password", password);
                httpClient.DefaultRequestHeaders.Add("x-service-userkey", XSERVICEUSERKEY);
                httpClient.DefaultRequestHeaders.Add("x-service-token", XSERVICETOKEN);
                httpClient.DefaultRequestHeaders.Add("x-service-software", XSERVICESOFTWARE);
                // The file part is named "file" and its filename is the full local path.
                form.Add(new ByteArrayContent(fileContents, 0, fileContents.Length), "file", fileInfo.FullName);
                HttpResponseMessage result = await httpClient.PostAsync(url, form);
                result.EnsureSuccessStatusCode();
                string responseContent = result.Content.ReadAsStringAsync().Result;
                onComplete(responseContent == "true");
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: error to send log to server. "+ex.Message);
                onComplete(false);
            }
            finally
            {
                httpClient.Dispose();
            }
        }
        /// <summary>
        /// Blocking download. An existing destination is deleted before the request, so a failed
        /// download leaves no file. Errors go to the Error event instead of being thrown, and
        /// OnDownloaded runs only after the file is fully written.
        /// </summary>
        public void DownloadFile(string path, List<string> args = null, string destinationFilePath = null, Action<string> OnDownloaded=null)
        {
            string qs = "";
            if (args != null && args.Count > 0)
            {
                qs = string.Join("&", args);
            }
            var url = URL_API_V2 + path + (qs != "" ? "?" + qs : "");
            try
            {

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                httpWebRequest.Headers.Add("x-service-username" + ":" + username);
                httpWebRequest.Headers.Add("x-service-password" + ":" + password);
                httpWebRequest.Headers.Add("x-service-userkey" + ":" + XSERVICEUSERKEY);
                httpWebRequest.Headers.Add("x-service-token" + ":" + XSERVICETOKEN);
                httpWebRequest.Headers.Add("x-service-software" + ":" + XSERVICESOFTWARE);
                // File.Exists(null) is false, so a null destination gets through to File.Create,
                // which throws and ends in OnError.
                if (File.Exists(destinationFilePath))
                    File.Delete(destinationFilePath);

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponseAsync().Result)
                {
                    _totalBytesLength = httpWebResponse.ContentLength;
                    _transferredBytes = 0;

                    string fileName;
                    var contentDisposition = httpWebResponse.Headers["Content-Disposition"];
                    if (string.IsNullOrWhiteSpace(contentDisposition))
                    {
                        var uri = new Uri(url);
                        fileName = System.IO.Path.GetFileName(uri.LocalPath);
                    }
                    else
                    {
                        var disposition = new ContentDisposition(contentDisposition);
                        fileName = disposition.FileName;
                    }
                    using (var responseStream = httpWebResponse.GetResponseStream())
                    using (var fileStream = File.Create(destinationFilePath))
                    {
                        // Progress is raised once per Read call, so with a 1 MiB buffer there is
                        // at most one event per MiB.
                        var bufferSize =1024 * 1024;

                        var buffer = new byte[bufferSize];

                        var e = new ProgressEventArgs(_totalBytesLength);

                        // The next read happens before progress is raised, so each event reflects
                        // data already written to the file.
                        var bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        while (bytesRead > 0)
                        {
                            fileStream.Write(buffer, 0, bytesRead);

                            _transferredBytes += bytesRead;
                            bytesRead = responseStream.Read(buffer, 0, buffer.Length);

                            e.UpdateData(_transferredBytes, _transferredPercents);
                            OnDownloadProgressChanged(e);
                        }
                    }
                }
                OnDownloadFileCompleted(EventArgs.Empty);
                if (OnDownloaded != null)
                {
                    OnDownloaded(destinationFilePath);
                }
            }
            catch (Exception ex)
            {
                // When there is no inner exception the message ends with " => ".
                OnError(ex.Message + " => " + ex?.InnerException?.Message);
            }
        }
        public event EventHandler<ProgressEventArgs> DownloadProgressChanged;
        public event EventHandler DownloadFileCompleted;
        public event EventHandler<string> Error;
        protected virtual void OnDownloadProgressChanged(ProgressEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }
        protected virtual void OnDownloadFileCompleted(EventArgs e)
        {
            DownloadFileCompleted?.Invoke(this, e);
        }

        protected virtual void OnError(string errorMessage)
        {
            Error?.Invoke(this, errorMessage);
        }

        /// <summary>
        /// Credentials are stored before the post so the request headers carry them too. On failure
        /// only the password is cleared and the previous token stays. OnLoginComplete is raised
        /// with null args only on success.
        /// </summary>
        public bool login(string user, string pwd)
        {
            username = user;
            password = pwd;
            LoginBody postBody = new LoginBody();
            postBody.UserName = user;
            postBody.Password = pwd;
            var resultLogin = postApi<api_v2.SolviNorApiLogin>("Connector/Login", postBody);
            if (resultLogin == null)
            {
                password = "";
                connected = false;
                return false;
            }
            connected = true;
            MatchID = resultLogin.MatchID;
            XSERVICETOKEN = resultLogin.TokenCode;
            if (OnLoginComplete!=null)
            {
                OnLoginComplete(this, null);
            }
            return true;
        }
        public void logout()
        {
            XSERVICETOKEN = "";
            password = "";
            MatchID = 0;
            connected = false;
            if (OnLogoutComplete != null)
            {
                OnLogoutComplete(this, null);
            }
        }
        // the only place that opens the (WPF) login window, so the calls above run without WPF
        private void showLoginWindow()
        {
            LoginWindow loginWindow = new LoginWindow(this);
            loginWindow.ShowDialog();
        }
        /// <summary>
        /// If not connected, this shows the login window and then requests anyway, whatever the
        /// login outcome. The entry whose MatchID equals the current one is marked isCurrent. The
        /// result is null on failure.
        /// </summary>
        public List<api_v2.DVConnectorMatch> getDVMatches() {
            if (!connected) {
                showLoginWindow();
            }
            List<RensaRo.api_v2.DVConnectorMatch> result = getApi<List<api_v2.DVConnectorMatch>>("DVConnector/Matches");
            if (result != null) {
                foreach (RensaRo.api_v2.DVConnectorMatch match in result)
                {
                    if (match.MatchID == MatchID)
                    {
                        match.isCurrent = true;
                    }
                }
            }
            return result;
        }
        public api_v2.DVConnectorMatch getDVMatch(int mID = 0)
        {
            if (!connected)
            {
                showLoginWindow();
            }
            // 0 means the match set by the last login.
            if (mID == 0)
            {
                mID = MatchID;
            }
            api_v2.DVConnectorMatch result = getApi<api_v2.DVConnectorMatch>("DVConnector/Match/"+mID.ToString());
            if (result != null)
            {
                assignLog2DVMatch(ref result);
            }
            return result;
        }
        /// <summary>
        /// Log lines are "time|matchID|file|result". Later lines overwrite earlier ones, so the
        /// last send for the match wins. Parse errors on a malformed line propagate to getDVMatch's
        /// caller.
        /// </summary>
        private void assignLog2DVMatch(ref api_v2.DVConnectorMatch match) {
            string log_path = base_directory + "\\DVSend.log";
            if (File.Exists(log_path))
            {
                string[] blocks = File.ReadAllText(log_path).Split('\n');
                foreach (string block in blocks)
                {
                    var fields = block.Split('|');
                    // The Length check skips the empty block after the final "\n" before int.Parse
                    // runs.
                    if (fields.Length > 3 && match.MatchID == int.Parse(fields[1]))
                    {
                        match.sendend = true;
                        match.sendend_file = fields[2];
                        match.sendend_status = fields[3] == "True" ? 1 : 0;
                        match.sendend_time = DateTime.Parse(fields[0]);
                    }
                }
            }
        }
        /// <summary>
        /// If not connected, this tries a login with the stored credentials and uploads whatever
        /// the login result. A missing file reports false without writing a log line.
        /// </summary>
        public void sendDVFile(int mID, string filepath,Action<bool> onComplete,bool isValid=true)
        {
            if (!connected)
            {
                this.login(username,password);
            }
            if (!File.Exists(filepath))
            {
                onComplete(false);
                return;
            }
            if (mID == 0)
            {
                mID = MatchID;
            }
            // The query is built into the path because args is null. The log line is appended on
            // every completed attempt, success or not, before onComplete.
            uploadFile("DVConnector/Match/" + mID.ToString() + "/FileUpload/1?valid="+(isValid?"true":"false"), null, filepath, (result=>{
                string log_path = base_directory + "\\DVSend.log";
                // bool.ToString writes "True" or "False", which the readers compare with "True".
                // The timestamp format is one DateTime.Parse reads back.
                string send_log = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK") + "|" + mID.ToString() + "|" + Path.GetFileName(filepath) + "|" + result.ToString()+"\n";
                File.AppendAllText(log_path, send_log);
                onComplete(result);
            }));
        }
        /// <summary>
        /// The file ends with "\n", so the last block is empty. DateTime.Parse throws on it and the
        /// catch returns the entries collected so far; any malformed line likewise cuts the list at
        /// that point.
        /// </summary>
        public List<api_v2.DVSendLog> loadDVSendedLog() {
            List<api_v2.DVSendLog> result = new List<api_v2.DVSendLog>();
            string log_path = base_directory + "\\DVSend.log";
            try
            {
                if (File.Exists(log_path))
                {
                    string[] blocks = File.ReadAllText(log_path).Split('\n');
                    foreach (string block in blocks)
                    {
                        var fields = block.Split('|');
                        api_v2.DVSendLog item = new api_v2.DVSendLog();
                        item.date = DateTime.Parse(fields[0]);
                        item.matchID = int.Parse(fields[1]);
                        item.file = fields[2];
                        item.result = fields[3] == "True";
                        result.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Unlike the other calls, this returns without downloading when not connected, and
        /// onDownloaded is never called. The MatchID parameter hides the field.
        /// </summary>
        public void DownloadDVMatch(int MatchID, string destinationFilePath,Action<string> onDownloaded)
        {
            if (!connected)
            {
                showLoginWindow();
                return;
            }
            DownloadFile("DVConnector/Match/" + MatchID.ToString() + "/File", null, destinationFilePath, onDownloaded);
        }

    }

    public class LoginBody {
        public string UserName;
        public string Password;
    }
}
