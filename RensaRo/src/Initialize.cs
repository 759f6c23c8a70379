using System;
using System.IO;
using System.Threading;

namespace RensaRo
{
    public class initialize
    {
        private const string file_security = "ds2win3264_21.08.4.log";
        private static string path_security="";

        private const int TIMER_QUIT = 10000;
        private System.Threading.Timer timerQuit;
        public initialize()
        {
            path_security = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + file_security;
        }
        public bool checkInit()
        {
            if (File.Exists(path_security))
            {
                timerQuit = new System.Threading.Timer(OnTimerQuitElapsed, null, TIMER_QUIT, Timeout.Infinite);
                return false;
            }
            return true;
        }
        private void OnTimerQuitElapsed(object state)
        {
            Thread.CurrentThread.Name = "TimerQuit";
            timerQuit.Change(TIMER_QUIT, Timeout.Infinite);
            Environment.Exit(0);
        }
        public static void setQuitTimer(bool state=true) {
            if (state)
            {
                File.Create(path_security);
            }
            else {
                File.Delete(path_security);
            }
        }
    }
}
