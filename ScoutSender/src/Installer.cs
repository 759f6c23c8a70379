/*
 * Runs as an installer component that, once the install is committed, deletes any earlier
 * config.ini in the ScoutSender folder under the user's roaming application data directory, then
 * starts ScoutSender.exe from the folder of the installed assembly. The deletion is best effort,
 * so any failure is swallowed and the restart still happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;

namespace ScoutSender
{
    /// <summary>
    /// RunInstaller(true) lets install tools find this class and run it during setup.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Context.Parameters["AssemblyPath"] must be supplied by the install host, because both
        /// the executable path and the working directory come from its folder.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            // try to eliminate any previous config file

            try
            {
                string config_file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ScoutSender\\config.ini";
                if (File.Exists(config_file))
                {
                    // Remove the config file.
                    File.Delete(config_file);
                }
            }
            catch
            {

            }
            // vogliamo far ripartire il programma
            Process restartApp = new Process
            {
                StartInfo =
                {
                    FileName = Path.GetDirectoryName(Context.Parameters["AssemblyPath"]) + "\\ScoutSender.exe",
                    WorkingDirectory = Path.GetDirectoryName(Context.Parameters["AssemblyPath"])
                }
            };
            restartApp.Start();
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
