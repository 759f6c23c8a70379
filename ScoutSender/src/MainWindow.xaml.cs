/*
 * Drives the small status window. The constructor reads the endpoint and stored credentials from
 * App.config, logs in through the API client, refuses to start a second instance, restores the
 * chosen backup source and starts the Parsing object that reads backup files. It then starts a
 * status sender bound to that parser. Both background parts report through onError and onSuccess
 * events, and the handlers marshal these onto the UI thread to swap the status labels and the help
 * page. The status sender also delivers server commands, which run against the parser and are
 * answered with a result record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Windows.Shell;
using System.Windows.Resources;
using RensaRo;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ScoutSender
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string XSERVICEKEY = "YOUR_SERVICE_KEY";
        /// <summary>
        /// The constructor always replaces this value before any use, with either the stored
        /// endpoint or the default it writes to config.
        /// </summary>
        private string URL_BASE_SOLVINORAPI = "https://localhost:44317/api/v2/";

        /// <summary>
        /// Created only after the device id is known, so it is still null if changeDeviceId runs
        /// from the constructor; _changeDeviceId checks for that.
        /// </summary>
        private RensaRo.SolviNorStatusSender solviNorStatusSender;
        private RensaRo.SolviNorApi solviNorApi;

        // I dati della gara si possono gestire da qui

        public Parsing rensaRo = new Parsing();

        // USB watcher default is not active, we need to wait for server to say!
        public bool enableUSBWatcher = false;

        /// <summary>
        /// Folder found in the registry at startup, or empty when no uninstall entry matches. It is
        /// the fallback when the folder source has no saved path, and the folder browser opens
        /// there.
        /// </summary>
        private string datavolley_path = "";
        /// <summary>
        /// Last error code whose help page was handled. An error re-navigates the help view only
        /// when its code differs from this, and a success resets it to 0 so the same error can show
        /// its help again.
        /// </summary>
        private int last_rensaro_error = 0;

        /// <summary>
        /// Most recent error code from either event source; volleyStatusSuccessEvent clears it only
        /// when it holds the no-internet code.
        /// </summary>
        private int current_error_code = 0;

        /// <summary>
        /// Static copy of the device id taken at startup; _changeDeviceId does not update it.
        /// </summary>
        public static string deviceId;

        public MainWindow()
        {

            // update URL endpoint

            if (App.config.GetValue("WEBSERVER", "endpoint", "") == "")
            {
                // An empty endpoint is replaced by the default and saved, so later starts read it
                // from config.
                App.config.SetValue("WEBSERVER", "endpoint", "https://scoresync.example/api/v2/");
                App.saveConfig();
                URL_BASE_SOLVINORAPI = "https://scoresync.example/api/v2/";
            }
            else
            {
                URL_BASE_SOLVINORAPI = App.config.GetValue("WEBSERVER", "endpoint","");
            }

            // The stored password is unprotected for the API client; SolviNorApi_OnLoginComplete
            // protects it again before it is saved back.
            solviNorApi = new RensaRo.SolviNorApi(URL_BASE_SOLVINORAPI, App.config.GetValue("SERVER", "username"), App.unprotect(App.config.GetValue("SERVER", "password")), XSERVICEKEY, App.config.GetValue("DATAVOLLEY", "deviceid",""));
            solviNorApi.base_directory = App.base_directory;
            solviNorApi.XSERVICESOFTWARE = "DV";
            // Subscribed before the login attempt below, so the completion handler is in place
            // when the result arrives.
            solviNorApi.OnLoginComplete += new EventHandler(SolviNorApi_OnLoginComplete);

           

            rensaRo.URL_BASE_SOLVINORAPI = URL_BASE_SOLVINORAPI;
            // updateUrl is called after the base URL is assigned, so the parser picks up the
            // configured endpoint.
            rensaRo.updateUrl();

            rensaRo.solviNorApi = solviNorApi;
            rensaRo.XSERVICEUSERKEY = XSERVICEKEY;
            rensaRo.XSERVICEDEVICECODE = App.config.GetValue("DATAVOLLEY", "deviceid", "");
            // connect the device to the API v2
            RensaRo.deviceId.vhapi = solviNorApi;
            solviNorApi.login(solviNorApi.username, solviNorApi.password);// attempt to login, if credentials empty it will notify connected status

            // The single-instance check runs after the login attempt. If another copy is found,
            // the process exits before any window content is created.
            if (PriorProcess())
            {
                System.Windows.Forms.MessageBox.Show("ScoutSender è già in esecuzione.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
                return;
            }


            // Must run before setSource below, because setSource sets the toggle checkboxes
            // defined in the XAML.
            InitializeComponent();

            // prendo la versione corrente del progrmma

            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            // imposto la versionale principale nel titolo della finestra
            AppNameLbl.Content = "ScoutSender " + version.Major.ToString()+"."+version.Minor.ToString()+"."+version.Build.ToString();

            // Window bindings read their values from the parser, which is why the handlers call
            // notifyChanged after changing it.
            this.DataContext = rensaRo;

            datavolley_path = GetDataVolleyPath();

            // riprendo la sorgente e l'indirizzo SolviNor salvati
            string source = App.config.GetValue("DATAVOLLEY", "source", "");
            // A saved source of "usb" maps to type 1, and "folder" maps to type 2 with the saved
            // path. Any other value leaves both toggles unchecked and the parser's source as it
            // was.
            if (source == "usb")
            {
                setSource(1);
            }
            if (source == "folder")
            {
                setSource(2, App.config.GetValue("DATAVOLLEY", "path", ""));
            }
            rensaRo.url_solvinor = App.config.GetValue("SOLVINOR", "address", "");


            // registro l'evento rensaRoError
            rensaRo.onError += new Parsing.onErrorEvent(this.rensaRoErrorEvent);
            rensaRo.onSuccess += new Parsing.onSuccessEvent(this.rensaRoSuccessEvent);

            helpHtml.AllowDrop = false;

            // faccio partire il rensaRo quello che parsa i dati di Datavolley
            rensaRo.start();
          
            rensaRo.deviceId = App.config.GetValue("DATAVOLLEY", "deviceid", "");
            // Only an empty or null stored id prompts the user; the dialog's callback stores the
            // chosen id through _changeDeviceId.
            if (rensaRo.deviceId == "" || rensaRo.deviceId==null) {
                // invectiamo all'utente di scegliere un ID!
                changeDeviceId();
            }
            // imposto deviceID per i comandi
            deviceId = rensaRo.deviceId;

            // Takes the device id the parser holds at this point, so a name chosen in the prompt
            // above is used only if the dialog has already called back.
            solviNorStatusSender = new RensaRo.SolviNorStatusSender(URL_BASE_SOLVINORAPI, rensaRo.deviceId, AppStatus.APPCODE_DATAVOLLEY, "ScoutSender", version, "ScoutSender");
            
            // set the parsing data
            solviNorStatusSender.connector = rensaRo;
         
            solviNorStatusSender.start();

            // Errors from the status sender go to the same handler as the parser's, so both share
            // current_error_code and last_rensaro_error.
            this.solviNorStatusSender.onError += new RensaRo.SolviNorStatusSender.onErrorEvent(this.rensaRoErrorEvent);
            this.solviNorStatusSender.onSuccess += new RensaRo.SolviNorStatusSender.onSuccessEvent(this.volleyStatusSuccessEvent);
            this.solviNorStatusSender.onCommand += new RensaRo.SolviNorStatusSender.onCommandEvent(this.volleyStatusCommandEvent);

        }

        /// <summary>
        /// Runs after each login attempt. It copies the connection flag, user and token into the
        /// parser and refreshes bindings. It then saves the username and the protected password, so
        /// the next start can log in from config.
        /// </summary>
        private void SolviNorApi_OnLoginComplete(object sender, EventArgs e)
        {
            //Update api's status
            this.rensaRo.ApiV2Connected = this.solviNorApi.connected;
            this.rensaRo.user = this.solviNorApi.username;
            this.rensaRo.XSERVICETOKEN = this.solviNorApi.XSERVICETOKEN;
            this.rensaRo.notifyChanged();
            //Store Credentials for reuse, the password encrypted for the Windows user
            App.config.SetValue("SERVER", "username", this.solviNorApi.username);
            App.config.SetValue("SERVER", "password", App.protect(this.solviNorApi.password));
            App.config.Save();
        }

        // previene di aprire 2 istanze simultaneamente

        private bool PriorProcess()
        {
            Process curr = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(curr.ProcessName);
            foreach (Process p in procs)
            {
                try
                {
                    // A process with the same name counts as a prior instance only when its main
                    // module path matches this executable, so a same-named program elsewhere is
                    // ignored. If reading a process's module throws, that process is treated as a
                    // running instance.
                    if ((p.Id != curr.Id) && (p.MainModule.FileName == curr.MainModule.FileName))
                        return true;
                }
                catch (Exception)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raised by the parser after a successful send, possibly off the UI thread, hence the
        /// Dispatcher call. It clears last_rensaro_error, switches from the help panel to the data
        /// panel and shows the window.
        /// </summary>
        private void rensaRoSuccessEvent(object sender)
        {
      

            // per cambiare view da separate thread
            this.Dispatcher.Invoke(new Action(() => {
                this.dataPnl.Visibility = Visibility.Visible;
                this.helpPnl.Visibility = Visibility.Collapsed;
                this.last_rensaro_error = 0;
                // The two labels share one slot: errorText at width 0 and okText at 220 shows only
                // the OK text, and the error cases below swap these widths.
                this.errorText.Width = 0;
                this.okText.Width = 220;
                this.okText.Text = "Invio dati OK";
                this.Show();
            }));


        }

        /// <summary>
        /// Clears only the no-internet state; any other current error stays on screen after the
        /// status sender succeeds.
        /// </summary>
        private void volleyStatusSuccessEvent(object sender)
        {
            // per cambiare view da separate thread
            this.Dispatcher.Invoke(new Action(() => {

                if (this.current_error_code == Parsing.ERROR_NO_INTERNET)
                {
                    //imposto a VERDE ok
                    this.errorText.Width = 0;
                    this.okText.Width = 220;
                    this.okText.Text = "Internet OK";
                    this.current_error_code = 0;
                    this.dataPnl.Visibility = Visibility.Visible;
                    this.helpPnl.Visibility = Visibility.Collapsed;
                }
                

            }));
        }

        private void rensaRoErrorEvent(object sender, int error_code)
        {
            // Resolved on the calling thread before marshalling; the help pages are looked up in
            // the help folder next to the executable.
            string ExecutableDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // per cambiare view da separate thread
            this.Dispatcher.Invoke(new Action(() => {

                // nascondo il pulsante nasconid console
                this.hideBtn.Visibility = Visibility.Collapsed;
                // Default layout for every error. Only the no-process case below reverses it,
                // showing the hide button instead of the score bar.
                this.barScore.Visibility = Visibility.Visible;

                string html_path = "";

                // memorizzo l'attuale error code
                this.current_error_code = error_code;

                // Each known code selects a help page and a label text. Unknown codes leave
                // html_path empty, so the help view and last_rensaro_error stay as they were,
                // while current_error_code still changes.
                switch (error_code)
                {
                    // This case writes its message into the OK label and does not call Show, so
                    // the window is not forced into view.
                    case Parsing.ERROR_NO_DATAVOLLEY:
                        // datavolley process error
                        html_path = ExecutableDir + "\\help\\no_datavolley_process.html";
                        this.errorText.Width = 0;
                        this.okText.Width = 220;
                        this.okText.Text = "Data Volley non attivo";
                        // visualizzo il pulsante di apertura console
                        this.hideBtn.Visibility = Visibility.Visible;
                        this.barScore.Visibility = Visibility.Collapsed;
                        break;
                    case Parsing.ERROR_NO_INTERNET:
                        // internet error !
                        html_path = ExecutableDir + "\\help\\no_internet.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Internet assente";
                        // If the last handled error was the no-process one, a lost connection does
                        // not force the window into view.
                        if (last_rensaro_error != Parsing.ERROR_NO_DATAVOLLEY)
                        {
                            this.Show();
                        }
                        break;
                    case Parsing.ERROR_NO_PENDRIVE:
                        // usb error !
                        html_path = ExecutableDir + "\\help\\no_pendrive_found.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Pendrive USB non inserito";
                        //mostro la scritta di errore
                        this.Show();
                        break;
                    case Parsing.ERROR_NO_FILE:
                        html_path = ExecutableDir + "\\help\\no_file_found.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "File backup non trovato";
                        //mostro la scritta di errore
                        this.Show();
                        break;
                    case Parsing.ERROR_FILE_NOT_UPDATED:
                        html_path = ExecutableDir + "\\help\\file_not_updated.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "In attesa";
                        //mostro la scritta di errore
                        this.Show();
                        break;

                    case Parsing.ERROR_SEND_DATA:
                        html_path = ExecutableDir + "\\help\\error_send_data.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Errore invio dati";
                        //mostro la scritta di errore
                        this.Show();
                        break;

                    case 6:
                        html_path = ExecutableDir + "\\help\\backup_not_active.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Backup non attivato";
                        //mostro la scritta di errore
                        this.Show();
                        break;

                    case 8:
                        html_path = ExecutableDir + "\\help\\backup_drive_incorrect.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Drive backup non corretto";
                        //mostro la scritta di errore
                        this.Show();
                        break;

                     case Parsing.ERROR_MATCHID:
                        html_path = ExecutableDir + "\\help\\matchid.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Gara non trovata sul server";
                        //mostro la scritta di errore
                        this.Show();
                        break;
                    
                     case 10:
                        html_path = ExecutableDir + "\\help\\error_send_dv_to_server.html";
                        this.errorText.Width = 220;
                        this.okText.Width = 0;
                        this.errorText.Text = "Errore nell'invio del file Data Volley al server";
                        //mostro la scritta di errore
                        this.Show();
                        break;


                }
                // Help is re-navigated only when the code changes, so repeated reports of the same
                // error do not reload the page.
                if (last_rensaro_error != error_code && html_path!="")
                {
                    
                    // Falls back to the data panel when the help file is missing.
                    // last_rensaro_error is still updated, so the missing page is not tried again
                    // until a different code arrives.
                    this.dataPnl.Visibility = Visibility.Visible;
                    if (System.IO.File.Exists(html_path))
                    {
                        this.dataPnl.Visibility = Visibility.Collapsed;
                        this.helpPnl.Visibility = Visibility.Visible;
                        this.helpHtml.Navigate(new Uri(html_path));
                    }
                    
                    this.last_rensaro_error = error_code;
                }

            }));


        }

        private void btnHideWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling the close keeps the window alive so it can be shown again; btnQuit_Click
            // therefore ends the process with Environment.Exit after calling Close.
            e.Cancel = true;
            this.Hide(); // A hidden window can be shown again, a closed one not

        }


        /// <summary>
        /// Triggered when the user clicks the Quit X on the help window.
        /// </summary>
        /// <param name="sender">Event emitter</param>
        /// <param name="e">Event details</param>
        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            string messageBoxText = "Sei sicuro di voler chiudere ScoutSender?\n\nATTENZIONE:\nSe si chiude il programma, non verrano più trasmessi dati al server della Federazione Demo!";
            string caption = "ScoutSender";
            System.Windows.Forms.MessageBoxButtons button = System.Windows.Forms.MessageBoxButtons.YesNo;

            if (System.Windows.Forms.MessageBox.Show(messageBoxText, caption, button, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
            {
                // informare il server prima di chiudere

                rensaRo.statusServerMessage = "Applicazione chiusa dall'utente";

                // The status message is set before sendToCloud so the final status report carries
                // it, and the parser is stopped only after that send.
                this.solviNorStatusSender.sendToCloud();

                rensaRo.stop();

                //tray icon di Forms
                App.icon.Icon = null;
                // The tray icon's image is cleared and the icon disposed before exit, which
                // removes it from the notification area.
                App.icon.Dispose();

                this.Close();
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
            }
        }

        private void helpHtml_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            rensaRo.process(true);
        }

        // funzioni per gestire la finestra

        public void Maximize()
        {
            this.smallWindow.Height = 0;
            this.Height = 362;
            this.Width = 400;


            // Going from the collapsed 300x24 bar to 400x362 moves Top up by 340 (360 - 20) and
            // Left by 100 (400 - 300). Collapsed applies the same offsets in reverse, so the two
            // methods must stay paired or the window drifts over repeated toggles.
            this.Top += -1 * (360 - 20);
            this.Left += -1 * (400 - (300));

            this.isMaximized = true;
        }

        public void Collapsed()
        {
            // A height of 24 for both the inner strip and the window leaves only the bar visible.
            this.smallWindow.Height = 24;
            this.Height = 24;
            this.Width = 300;

            this.Top += (360 - 20);
            this.Left += (400 - (300));


            this.isMaximized = false;
        }

        bool isMaximized = false;
        /// <summary>
        /// Shows the window first so a hidden window becomes visible, then toggles according to
        /// isMaximized. Because the flag starts false, the first call expands.
        /// </summary>
        public void switchWindowState()
        {
            this.Show();
            if (isMaximized)
            {
                this.Collapsed();
            }
            else
            {
                this.Maximize();
            }
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            this.Maximize();
        }

        private void btnReduce_Click(object sender, RoutedEventArgs e)
        {
            this.Collapsed();
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the size of the primary screen's working area.
            Rect desktopWorkingArea = SystemParameters.WorkArea;

            // Position the window at the bottom right corner.
            this.Left = desktopWorkingArea.Right - this.Width;
            // Runs on load with the XAML size and places the window flush with the bottom-right
            // corner of the primary screen's work area; the Maximize and Collapsed offsets move it
            // from there.
            this.Top = desktopWorkingArea.Bottom - this.Height;

        }

        private void btAbout_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new window, which is given the parser.
            about aboutWin = new about(rensaRo);
            aboutWin.Show();
        }

        private void btnChangeFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileWindow = new OpenFileDialog();
            fileWindow.Title = "Seleziona il file backup di DataVolley";
            fileWindow.InitialDirectory =  "c:\\";
            fileWindow.Filter = "File backup DataVolley (*.dvw)|*.dvw";
            if (fileWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
            {
                // The chosen .dvw file is parsed at once and is not written to config here.
                rensaRo.staticFilePath = fileWindow.FileName;
                // before parsing load, in case rensaro is not running (showing error)
                rensaRo.parsingDVFile(rensaRo.staticFilePath);
            }
        }

        private void btnChangeFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Seleziona la cartella dove trovare i file backup di Data Volley";
                // Opens at the registry-derived folder, which is empty when none was found.
                fbd.SelectedPath = datavolley_path;
                DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The folder source is applied first, then both the path and the source type
                    // are persisted.
                    setSource(2,fbd.SelectedPath);
                    App.config.SetValue("DATAVOLLEY", "path", fbd.SelectedPath);
                    App.config.SetValue("DATAVOLLEY", "source","folder");
                    App.saveConfig();
                }
            }
        }

        private void toggleUSBCheck_Click(object sender, RoutedEventArgs e)
        {
           

            // Always selects USB, so clicking it when USB is already selected reapplies and
            // resaves the same source.
            setSource(1);
            App.config.SetValue("DATAVOLLEY", "source", "usb");
            App.saveConfig();
            
        }

        /// <summary>
        /// Both toggles are cleared first so that at most one ends up checked. Type 2 falls back to
        /// datavolley_path when no path is given and scans the folder at once. For example, a saved
        /// folder source with an empty path scans the folder found in the registry.
        /// </summary>
        private void setSource(int sourcetype, string path = "")
        {
            // reset checkboxes
            toggleFolderCheck.IsChecked = false;
            toggleUSBCheck.IsChecked = false;

            if (sourcetype == 1)
            {
                rensaRo.setSource(1);
                toggleUSBCheck.IsChecked = true;
            }
            if (sourcetype == 2)
            {
                rensaRo.setSource(2);
                if(path == "" || path == null)
                {
                    path = datavolley_path;
                }
                rensaRo.staticFolderPath = path;
                rensaRo.scanFolder(rensaRo.staticFolderPath);
                toggleFolderCheck.IsChecked = true;
            }
        }


       /*  funzione per ottenere il path di installazione di Data Volley  */
       
        public string GetDataVolleyPath()
        {
            string uninstallKeyEntry = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (Microsoft.Win32.RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(uninstallKeyEntry))
            {
                // The catch below skips any entry that fails to read, so one bad entry does not
                // stop the search; if nothing matches, the result is an empty string.
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using (Microsoft.Win32.RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName))
                    {
                        try // in C#6 we could could also use the new null conditinal operator ?.
                        {
                            // DisplayName is lower-cased, so the match ignores case. "Data" is
                            // appended with no separator: an InstallLocation of C:\X\ yields
                            // C:\X\Data. A missing InstallLocation throws, and that entry is
                            // skipped.
                            if (subKey.GetValue("DisplayName") != null && subKey.GetValue("DisplayName").ToString().ToLower().Contains("data volley"))
                                return new DirectoryInfo(Path.GetFullPath(subKey.GetValue("InstallLocation").ToString())).FullName + "Data";
                        }
                        catch (Exception) // no idea what the exception might be at this point, so catch 'em all!
                        {
                            // whatever... next one!
                        }
                    }
                }
            }
            // not found ... return an empty string.

            return "";
        }

        private string RandomDigits(int length)
        {
            // Each call seeds a new Random from the clock. A length of 3 gives three independent
            // digits from 0 to 9, such as 047, so leading zeros are kept; a length of 0 returns an
            // empty string.
            var random = new Random();
            string s = string.Empty;
            for (int i = 0; i < length; i++)
                s = String.Concat(s, random.Next(10).ToString());
            return s;
        }

      

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            changeDeviceId();
        }

        private void changeDeviceId()
        {
            // The current id is the dialog's starting value, and the chosen name arrives through
            // the callback.
            RensaRo.deviceId.ShowDialog(rensaRo.deviceId, result =>
            {
                _changeDeviceId(result);
            });
        }

        private void _changeDeviceId(string devicename)
        {
            // Updates the id in the parser, in the status sender when it exists, in config and in
            // the command device code, then refreshes bindings. An empty name is stored as it is.
            rensaRo.deviceId = devicename;
            if (solviNorStatusSender != null)
            {
                solviNorStatusSender.VHD = rensaRo.deviceId;
            }
            
           
            App.config.SetValue("DATAVOLLEY", "deviceid", devicename);
            // set deviceid for command retrieving
            rensaRo.XSERVICEDEVICECODE = devicename;
            App.saveConfig();
            rensaRo.notifyChanged();
           
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            AddressVH vh = new AddressVH();
            vh.ShowDialog();
            // The address changes only when the dialog reports a confirmed state.
            if (vh.state)
            {
                changeSolvinorAddress(vh.IP, vh.port.ToString());
            }
        }

        void changeSolvinorAddress(string ip,string port)
        {
            rensaRo.url_solvinor = "http://" + ip + ":" + port + "/";
            App.config.SetValue("SOLVINOR", "address", rensaRo.url_solvinor);
            App.saveConfig();
            rensaRo.sendToVH();
        }

        public void login(bool autologin = true)
        {
            // Shown modally. autologin is passed through, and the login button passes false.
            RensaRo.LoginWindow loginWin = new RensaRo.LoginWindow(this.solviNorApi, autologin);
            loginWin.ShowDialog();
        }

        public void logout()
        {
            // Status is read again from the API after logout, so the bindings show the new
            // connection state and user.
            this.solviNorApi.logout();
            this.rensaRo.ApiV2Connected = this.solviNorApi.connected;
            this.rensaRo.user = this.solviNorApi.username;
            this.rensaRo.notifyChanged();
        }

        MatchesManager matcheDownload;
        public void openDownloadMatches()
        {
            // A closed window cannot be shown again, so a new one is created unless the existing
            // one is still visible, in which case it is reused.
            if (matcheDownload == null || matcheDownload.IsVisible == false)
            {
                matcheDownload = new MatchesManager(solviNorApi);
            }
            matcheDownload.Show();
        }

        private void btnDownloadMatch_Click(object sender, RoutedEventArgs e)
        {
            openDownloadMatches();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            this.login(false);

        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            this.logout();
        }

        private void volleyStatusCommandEvent(object sender, RensaRo.SolviNorStatusCommand cmd)
        {
            // started is the state reported back to the server. It stays 0 for reboot and unknown
            // commands. Commands that need an argument start as non_avviato and switch only when
            // the argument is found.
            int started = 0;
            string additionalInfo = "";
            switch (cmd.Com)
            {
                case (int)SolviNorStatusCommand.eCommand.sendTeamInfo:
                    // The boolean returned by sendRoster decides the reported state.
                    started = (this.rensaRo.sendRoster(false) ? (int)SolviNorStatusCommand.eStart.avviato : (int)SolviNorStatusCommand.eStart.non_avviato);
                    break;
                case (int)SolviNorStatusCommand.eCommand.selectDVSource:
                    started = (int)SolviNorStatusCommand.eStart.non_avviato;
                    foreach (RensaRo.SolviNorStatusCommandArguments arg in cmd.Args)
                    {
                        if (arg.N == "path")
                        {
                            // Each path argument is passed to setManualSource in the order
                            // received.
                            this.rensaRo.setManualSource(arg.V);
                            started = (int)SolviNorStatusCommand.eStart.avviato;
                        }
                    }

                    break;
                case (int)SolviNorStatusCommand.eCommand.getDVSource:
                    started = (int)SolviNorStatusCommand.eStart.avviato;
                    // The parser's current file path goes back to the server in InfoFB.
                    additionalInfo = this.rensaRo.FilePath;
                    break;
                   
                case (int)SolviNorStatusCommand.eCommand.sendDebug:
                    this.rensaRo.sendDebug();
                    started = (int)SolviNorStatusCommand.eStart.avviato;
                    break;

                case (int)SolviNorStatusCommand.eCommand.setMatchID:
                    started = (int)SolviNorStatusCommand.eStart.non_avviato;
                    foreach (RensaRo.SolviNorStatusCommandArguments arg in cmd.Args)
                    {
                        if (arg.N == "matchid")
                        {
                            this.rensaRo.setMatchId(arg.V);
                            started = (int)SolviNorStatusCommand.eStart.avviato;
                        }
                    }

                    break;

                case (int)SolviNorStatusCommand.eCommand.sendRawDV:
                    started = (int)SolviNorStatusCommand.eStart.avviato;
                    // Reported as started without waiting for the upload; the callback discards
                    // its result.
                    rensaRo.solviNorApi.sendDVFile(0, rensaRo.FilePath, result => { }, true);
                  
                    break;

                case (int)SolviNorStatusCommand.eCommand.setSolviNorAddress:
                    started = (int)SolviNorStatusCommand.eStart.avviato;
                    string ip = "";
                    string port = "";
                    // connection
                    foreach (RensaRo.SolviNorStatusCommandArguments arg in cmd.Args)
                    {
                        if (arg.N == "ip")
                        {
                            ip = arg.V;
                           }
                        if (arg.N == "port")
                        {
                            port = arg.V;
                        }
                    }
                    // Both ip and port must be present. Otherwise nothing changes, but the command
                    // is still reported as started.
                    if (ip != "" && port != "")
                    {
                        changeSolvinorAddress(ip,port);
                    }
                    break;
                case (int)SolviNorStatusCommand.eCommand.setDeviceName:
                    started = (int)SolviNorStatusCommand.eStart.avviato;
                    // connection
                    foreach (RensaRo.SolviNorStatusCommandArguments arg in cmd.Args)
                    {
                        // Each devicename argument renames the device and saves it, so with
                        // duplicates the last one is what remains in config.
                        if (arg.N == "devicename")
                        {
                            _changeDeviceId(arg.V);
                        }
                    }
                    break;
                case (int)SolviNorStatusCommand.eCommand.reboot:
                    break;
            }
            // The reply echoes AC, Com, ID and Args from the request, adds the computed state and
            // any info, and is sent as a one-element array.
            List<RensaRo.SolviNorStatusCommand> list = new List<RensaRo.SolviNorStatusCommand>();
            RensaRo.SolviNorStatusCommand cmdEnded = new RensaRo.SolviNorStatusCommand();
            cmdEnded.AC = cmd.AC;
            cmdEnded.Com = cmd.Com;
            cmdEnded.ID = cmd.ID;
            cmdEnded.S = started;
            cmdEnded.Args = cmd.Args;
            cmdEnded.InfoFB = additionalInfo;
            list.Add(cmdEnded);

            this.solviNorStatusSender.sendResultCommand(list.ToArray());
        }
    }
}
