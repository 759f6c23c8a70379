/*
 * Collects an IP address and port from two text boxes. OK rejects an unparseable address, settles
 * the port and sets state true before closing; Cancel sets state false, leaving IP and port unset
 * for the caller.
 */
using System;
using System.Net;
using System.Windows;

namespace ScoutSender
{
    public partial class AddressVH : Window
    {
        /// <summary>
        /// Stays false unless OK succeeds, so callers check it before reading IP and port.
        /// </summary>
        public bool state = false;

        public string IP { get; set; }
        public int port { get; set; }

        public AddressVH()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            state = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!IsTextAValidIPAddress(inpIP.Text))
            {
                MessageBox.Show("Inserire un indirizzo IP valido");
                return;
            }

            if (inpPort.Text == "")
            {
                inpPort.Text = "80";
            }

            IP = inpIP.Text;
            try
            {
                port = int.Parse(inpPort.Text);
                // Out-of-range values such as 70000 fall back to 80, as does non-numeric text via
                // the catch.
                if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
                {
                    port = 80;
                }
            }
            catch (Exception)
            {
                port = 80;
            }

            state = true;
            this.Close();
        }

        private bool IsTextAValidIPAddress(string text)
        {
            return IPAddress.TryParse(text, out _);
        }
    }
}
