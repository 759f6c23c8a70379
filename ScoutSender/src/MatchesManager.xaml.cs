using RensaRo;
using RensaRo.api_v2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace ScoutSender
{
    /// <summary>
    /// Logica di interazione per MatchesManager.xaml: le gare dell'API v2, da scaricare o a cui inviare il file DataVolley
    /// </summary>
    public partial class MatchesManager : Window
    {
        private SolviNorApi solviNorApi;

        public MatchesManager(SolviNorApi api)
        {
            InitializeComponent();
            solviNorApi = api;
            // The api is passed in and shared; these handlers are removed again in Window_Closed,
            // otherwise a closed window would keep getting its progress and error events.
            solviNorApi.DownloadProgressChanged += SolviNorApi_DownloadProgressChanged;
            solviNorApi.Error += SolviNorApi_Error;
            loadMatches();
        }

        private void loadMatches()
        {
            // A null result from getDVMatches becomes an empty list, so the grid shows no rows
            // instead of throwing.
            List<DVConnectorMatch> matches = solviNorApi.getDVMatches() ?? new List<DVConnectorMatch>();
            List<DVSendLog> log = solviNorApi.loadDVSendedLog();
            foreach (DVConnectorMatch match in matches)
            {
                // l'ultimo invio registrato per la gara
                DVSendLog last = log.LastOrDefault(item => item.matchID == match.MatchID);
                if (last != null)
                {
                    // Only matches that have a log entry are overwritten; the others keep the send
                    // fields getDVMatches returned.
                    match.sendend = last.result;
                    match.sendend_file = last.file;
                    match.sendend_time = last.date;
                }
            }
            matchesList.ItemsSource = matches;
        }

        /// <summary>
        /// Shows the prompt itself and returns null when nothing is selected, so callers only have
        /// to return.
        /// </summary>
        private DVConnectorMatch selectedMatch()
        {
            DVConnectorMatch match = matchesList.SelectedItem as DVConnectorMatch;
            if (match == null)
            {
                System.Windows.MessageBox.Show("Selezionare una gara", "ScoutSender");
            }
            return match;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            DVConnectorMatch match = selectedMatch();
            if (match == null)
            {
                return;
            }
            SaveFileDialog fileWindow = new SaveFileDialog();
            fileWindow.Title = "Salva il file DataVolley della gara";
            fileWindow.Filter = "File DataVolley (*.dvw)|*.dvw";
            // The suggested name is the match id, e.g. 1234.dvw.
            fileWindow.FileName = match.MatchID.ToString() + ".dvw";
            if (fileWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Resets the bar before the download; SolviNorApi_DownloadProgressChanged then
                // moves it.
                downloadProgress.Value = 0;
                // The completion callback goes through the Dispatcher so that the message box is
                // shown on the UI thread.
                solviNorApi.DownloadDVMatch(match.MatchID, fileWindow.FileName, path => this.Dispatcher.Invoke(new Action(() => {
                    System.Windows.MessageBox.Show("File scaricato: " + path, "ScoutSender");
                })));
            }
        }

        private void btnSendFile_Click(object sender, RoutedEventArgs e)
        {
            DVConnectorMatch match = selectedMatch();
            if (match == null)
            {
                return;
            }
            OpenFileDialog fileWindow = new OpenFileDialog();
            fileWindow.Title = "Seleziona il file DataVolley da inviare";
            fileWindow.Filter = "File backup DataVolley (*.dvw)|*.dvw";
            if (fileWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // result is true only on success. The list is then reloaded so the send columns
                // show the new log entry.
                solviNorApi.sendDVFile(match.MatchID, fileWindow.FileName, result => this.Dispatcher.Invoke(new Action(() => {
                    System.Windows.MessageBox.Show(result ? "File inviato" : "Errore nell'invio del file Data Volley al server", "ScoutSender");
                    loadMatches();
                })));
            }
        }

        private void SolviNorApi_DownloadProgressChanged(object sender, SolviNorApi.ProgressEventArgs e)
        {
            // Marshalled so the progress bar is only touched on the UI thread.
            this.Dispatcher.Invoke(new Action(() => {
                downloadProgress.Value = e.TransferredPercents;
            }));
        }

        private void SolviNorApi_Error(object sender, string message)
        {
            this.Dispatcher.Invoke(new Action(() => {
                System.Windows.MessageBox.Show(message, "ScoutSender");
            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            solviNorApi.DownloadProgressChanged -= SolviNorApi_DownloadProgressChanged;
            solviNorApi.Error -= SolviNorApi_Error;
        }
    }
}
