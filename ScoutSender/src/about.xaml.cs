/*
 * About window that shows the application version and the parser's device ID. It offers buttons to
 * send logs through the Parsing instance passed in, to check for updates through App.checkUpdate,
 * and to close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Http;

namespace ScoutSender
{
    /// <summary>
    /// Logica di interazione per about.xaml
    /// </summary>
    public partial class about : Window
    {
        private Parsing rensaRo;
        public about(Parsing parsing)
        {
            InitializeComponent();
            rensaRo = parsing;
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            this.verLbl.Content = "ver. " + ver.Major.ToString() + '.' + ver.Minor.ToString() + '.' + ver.Build.ToString();
            this.deviceIdLabel.Content = "Device ID: " + rensaRo.deviceId;
        }

        private void btSendLog_Click(object sender, RoutedEventArgs e)
        {
            DialogResult res = System.Windows.Forms.MessageBox.Show("Inviare i dati dei log al server?", "DVRensaRo", System.Windows.Forms.MessageBoxButtons.YesNo);
            if (res == System.Windows.Forms.DialogResult.Yes)
            {
                // Runs only on Yes; the callback receives whether sending succeeded and picks the
                // message to show.
                rensaRo.sendDebug((result) => {
                    if (result)
                    {
                        System.Windows.Forms.MessageBox.Show("Log inviato correttamente!");
                    } else
                    {
                        System.Windows.Forms.MessageBox.Show("Errore nell'invio del log al server!");
                    }
                });
            }
        }

        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            // checkUpdate shows its own dialog when a newer version exists, so this message
            // appears only when it returns false.
            if (!App.checkUpdate())
            {
                System.Windows.MessageBox.Show("Nessun aggiornamento disponibile!", "DVRensaRo");
            }
        }
    }
}
