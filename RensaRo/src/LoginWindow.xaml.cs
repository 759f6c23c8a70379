using System.Windows;
using System.Windows.Media;

namespace RensaRo
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        SolviNorApi solviNorApi;
        private bool autoLogin = true;
        public LoginWindow(SolviNorApi vhApi, bool aLogin = true)
        {
            autoLogin = aLogin;
            solviNorApi = vhApi;
            InitializeComponent();
            username.Text = solviNorApi.username;
            password.Password = solviNorApi.password;
        }

        private void btnOnLogin_Click(object sender, RoutedEventArgs e)
        {
            login();
        }

        public void login()
        {
            message.Text = "";
            if (username.Text != "" || password.Password != "")
            {
                if (solviNorApi.login(username.Text, password.Password))
                {
                    Close();
                }
                else
                {
                    message.Foreground = Brushes.Red;
                    message.Text = "Nome utente o password errati!";
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (autoLogin)
            {
                login();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
