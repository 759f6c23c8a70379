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

        public override void Commit(IDictionary savedState)
        {
            // try to eliminate any previous config file

            try
            {
                string local_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ScoutSender\\config.ini";
                if (File.Exists(local_folder))
                {
                    // Remove the config file.
                    File.Delete(local_folder);
                }
            }
            catch
            {

            }
            // vogliamo far ripartire il programma
            Process FindApp = new Process
            {
                StartInfo =
                {
                    FileName = Path.GetDirectoryName(Context.Parameters["AssemblyPath"]) + "\\ScoutSender.exe",
                    WorkingDirectory = Path.GetDirectoryName(Context.Parameters["AssemblyPath"])
                }
            };
            FindApp.Start();
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
