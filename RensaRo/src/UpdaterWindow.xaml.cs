using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.IO.Compression;
using System.Net;

namespace RensaRo
{
    /// <summary>
    /// Interaction logic for UpdaterWindow.xaml
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        string base_directory = "";
        private UpdateResult updateResult;
        private bool updating = false;
        public UpdaterWindow(UpdateResult up, string folder)
        {
            // folder is a subfolder of the user's roaming AppData. The download folder is created
            // here and again before each download.
            base_directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\"+ folder;
            if (!Directory.Exists(base_directory))
            {
                Directory.CreateDirectory(base_directory);
            }
            if (!Directory.Exists(base_directory+"\\download"))
            {
                Directory.CreateDirectory(base_directory + "\\download");
            }
            updateResult = up;
            InitializeComponent();
            if (updateResult != null)
            {
                changelog_version.Content = "Changelog (versione " + updateResult.version + ")";
                changelog.Text = updateResult.changelog;
                // A required update offers no way to skip it; closing the window exits the
                // program, see Window_Closed.
                if (updateResult.required)
                {
                    bt_continue_without_update.Visibility = Visibility.Hidden;
                    required_lbl.Visibility = Visibility.Visible;
                }
                else
                {
                    bt_continue_without_update.Visibility = Visibility.Visible;
                    required_lbl.Visibility = Visibility.Hidden;
                }

            }
        }

        /// <summary>
        /// The old zip and extracted folder are removed first, since ExtractToDirectory throws when
        /// a file it would write already exists.
        /// </summary>
        private void bt_update_Click(object sender, RoutedEventArgs e)
        {
            string update_path = base_directory + "\\download\\update.zip";
            if (!Directory.Exists(base_directory + "\\download"))
            {
                Directory.CreateDirectory(base_directory + "\\download");
            }
            if (File.Exists(update_path))
            {
                File.Delete(update_path);
            }
            if (Directory.Exists(base_directory + "\\download\\update"))
            {
                DeleteDirectory(base_directory + "\\download\\update");
            }
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(updateResult.file, update_path);
                }

                ZipFile.ExtractToDirectory(update_path, base_directory + "\\download\\update");

                // setup.exe must sit at the root of the archive, and this process ends right after
                // launching it.
                Process.Start(base_directory + "\\download\\update\\setup.exe");
                updating = true;
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Aggiornamento non riuscito: " + ex.Message, "ATTENZIONE");
                this.Close();
            }
        }
        /// <summary>
        /// Recursive delete. Attributes are reset to Normal first because File.Delete fails on
        /// read-only files, and each folder is removed non-recursively only after its contents are
        /// gone.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }
            Directory.Delete(target_dir, false);
        }
        private void bt_continue_without_update_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When the update is required, closing the window without starting the update ends the
        /// whole process.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (updateResult.required && !updating)
            {
                System.Environment.Exit(0);
                System.Windows.Forms.Application.Exit();
            }
        }
    }
}
