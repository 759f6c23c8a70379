/*
 * Starts the tray application by loading the INI config from the user's AppData folder and
 * creating the main window. It then adds a tray icon whose tooltip follows the parser's success
 * and error events, and clicking the icon shows or hides that single window. Static helpers save
 * the shared config, encrypt passwords for the current Windows user and compare an update page
 * against the running assembly version.
 */
using RensaRo;
using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Salaros.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace ScoutSender
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : System.Windows.Application
    {
        public static NotifyIcon icon;
        public static MainWindow main;

        /// <summary>
        /// Null until loadConfig runs, so saveConfig depends on loadConfig having been called
        /// first.
        /// </summary>
        public static ConfigParser config;

        /// <summary>
        /// The config is loaded before MainWindow is created, and the tray handlers are attached
        /// only after main exists, because they read main.rensaRo.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            loadConfig();
            main = new MainWindow();

            initialize init = new initialize();
            init.checkInit();


            icon = new NotifyIcon();
            icon.Click += new EventHandler(icon_Click);
            icon.Text = "ScoutSender";
            icon.Icon = new System.Drawing.Icon(GetType(), "icon.ico");
            icon.Visible = true;

            main.rensaRo.onSuccess += delegate (object sender) {
                // Each team name is cut to 20 characters because NotifyIcon rejects tooltip text
                // over its length limit. Two 20-character names with a score like 25-23 give
                // 20+1+2+1+2+1+20 = 47 characters.
                string team1 = main.rensaRo.TeamName1.Length <= 20 ? main.rensaRo.TeamName1 : main.rensaRo.TeamName1.Substring(0, 20);
                string team2 = main.rensaRo.TeamName2.Length <= 20 ? main.rensaRo.TeamName2 : main.rensaRo.TeamName2.Substring(0, 20);
                icon.Text = team1 + " " + main.rensaRo.TeamPoint1 + "-" + main.rensaRo.TeamPoint2 + " " + team2;
            };
            // Each code is tested on its own, and a code that matches none of the checks leaves
            // the previous tooltip text unchanged. Codes 6 and 8 are compared as literal numbers.
            main.rensaRo.onError += delegate (object sender, int error) {
                if (error == Parsing.ERROR_NO_DATAVOLLEY)
                {
                    icon.Text = "Data Volley non attivo";
                }
                if (error == Parsing.ERROR_NO_PENDRIVE)
                {
                    icon.Text = "Pendrive USB non inserito";
                }
                if (error == Parsing.ERROR_NO_FILE)
                {
                    icon.Text = "File backup non trovato";
                }
                if (error == Parsing.ERROR_FILE_NOT_UPDATED)
                {
                    icon.Text = "File backup non aggiornato";
                }
                if (error == Parsing.ERROR_SEND_DATA)
                {
                    icon.Text = "Errore invio dati";
                }
                if (error == 6)
                {
                    icon.Text = "Backup non abilitato";
                }
                if (error == Parsing.ERROR_NO_INTERNET)
                {
                    icon.Text = "Internet assente";
                }
                if (error == 8)
                {
                    icon.Text = "Drive backup non corretto";
                }
            };

            // Called last, so the Startup event is raised only after the window, icon and handlers
            // exist.
            base.OnStartup(e);
        }

        /// <summary>
        /// Hiding keeps the one MainWindow instance alive, so Show reuses it.
        /// </summary>
        private void icon_Click(object sender, EventArgs e)
        {
            if (main.IsVisible)
            {
                main.Hide();
            }
            else
            {
                main.Show();
            }
        }

        public static string base_directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ScoutSender";
        private static string path_config_file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ScoutSender\\config.ini";

        public void loadConfig()
        {
            config = new ConfigParser(path_config_file);
        }

        public static void saveConfig()
        {
            config.Save(path_config_file);
        }

        /// <summary>
        /// The saved password is encrypted with DPAPI for the current Windows user; a value that
        /// does not decrypt (one written by hand in plain text) is read as it is.
        /// </summary>
        public static string protect(string password)
        {
            // The encrypted bytes are Base64-encoded so the result is plain text, and only the
            // same Windows user can reverse it with unprotect.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        public static string unprotect(string password)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // Reached on bad Base64 as well as on failed decryption, so plain text that
                // happens to be valid Base64 also comes back unchanged.
                return password;
            }
        }

        public static bool checkUpdate()
        {
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            RensaRo.Updater updater = new RensaRo.Updater("https://updates.example/scoutsender.html");
            UpdateResult updateResult = updater.checkUpdate();
            // Compares major, then minor, then build, and ignores the revision. With local 1.4.2,
            // remote 2.0.0 passes the first test, 1.5.0 the second and 1.4.3 the third, while
            // 1.3.9 or 1.4.2 fail all three.
            if (updateResult.MajorVersion > ver.Major || (updateResult.MajorVersion >= ver.Major && updateResult.MinorVersion > ver.Minor) || (updateResult.MajorVersion >= ver.Major && updateResult.MinorVersion >= ver.Minor && updateResult.BuildVersion > ver.Build))
            {
                RensaRo.UpdaterWindow updaterWindow = new RensaRo.UpdaterWindow(updateResult, "ScoutSender");
                updaterWindow.ShowDialog();
                // True is returned only after the modal update dialog closes; the about window
                // shows its own message only on false.
                return true;
            }
            return false;
        }
    }
}
