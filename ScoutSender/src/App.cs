using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Net.Http;
using System.Windows.Forms;

namespace ScoutSender
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        [STAThread]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}
