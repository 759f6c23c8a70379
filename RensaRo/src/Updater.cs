using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace RensaRo
{
    public class UpdateResult
    {
        /// <summary>
        /// For version "2.5.13" this gives 2, MinorVersion gives 5 and BuildVersion 13. A non-empty
        /// version needs three numeric dot-separated parts or these getters throw.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                if (version != "")
                {
                    return int.Parse(version.Split('.')[0]);
                }
                else
                {
                    return 0;
                }
            }
        }
        public int MinorVersion
        {
            get
            {
                if (version != "")
                {
                    return int.Parse(version.Split('.')[1]);
                }
                else
                {
                    return 0;
                }
            }
        }
        public int BuildVersion
        {
            get
            {
                if (version != "")
                {
                    return int.Parse(version.Split('.')[2]);
                }
                else
                {
                    return 0;
                }
            }
        }
        public string version = "";
        public string date = "";
        public string changelog = "";
        public string file = "";
        public bool required = false;
    }
    public class Updater
    {
        string URL_SERVER_UPDATE = "";

        public Updater(string url_server) {
            URL_SERVER_UPDATE = url_server;
        }

        public UpdateResult checkUpdate()
        {
            // These ServicePointManager settings are process-wide and stay in effect for every
            // later request the program makes.
            ServicePointManager.ServerCertificateValidationCallback = AcceptValidCertificates;
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL_SERVER_UPDATE);
            try
            {
                using (StreamReader streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return JsonConvert.DeserializeObject<UpdateResult>(result);
                }
            }
            catch (Exception ex)
            {
                // Any network, HTTP or JSON failure yields an empty result, whose version numbers
                // all read 0.
                Console.WriteLine(ex.Message);
                return new UpdateResult();
            }
        }
        /// <summary>
        /// Accepts a server certificate only when the platform reported no policy errors, so an
        /// untrusted, mismatched or missing certificate fails the request.
        /// </summary>
        public bool AcceptValidCertificates(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
