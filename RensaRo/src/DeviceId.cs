using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;

namespace RensaRo
{
    /// <summary>
    /// Entry in the team list. ToString gives the text the combo box shows, e.g. season "A" and
    /// team "B" display as "A - B".
    /// </summary>
    public class DeviceIdItem
    {
        public string team { get; set; }
        public object id { get; set; }
        public string season { get; set; }

        public override string ToString()
        {
            return season + " - " + team;
        }
    }
    public class deviceId
    {
        public static SolviNorApi vhapi;
        /// <summary>
        /// Modal prompt for the device ID. It returns the picked or typed ID only when closed
        /// through OK, and "" otherwise. The callback runs from FormClosing on any close with
        /// non-empty text, so it can fire even when the return value is "".
        /// </summary>
        public static string ShowDialog(string deviceid, Action<string> callback)
        {
            Form prompt = new Form()
            {
                Width = 400,
                Height = 320,
                FormBorderStyle = FormBorderStyle.FixedSingle,
                Text = "Assegnazione squadra",
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowIcon = false,
                TopMost = true
            };
            PictureBox image = new PictureBox() { Left = 0, Top = 0, Width = 400, Height = 120, BackColor = System.Drawing.Color.White };
            PictureBox logo = new PictureBox() { Left = 118, Top = 25, Width = 145, Height = 70, ImageLocation = "belvazo.png", BackColor = System.Drawing.Color.White };
            Label textLabel = new Label() { Left = 130, Top = 140, Width = 200, Text = "Seleziona dalla lista" };
            ComboBox teamBox = new ComboBox() { Left = 15, Top = 165, Width = 350, Text = deviceid };
            // without the server the list is empty and the ID can still be typed
            DeviceIdItem[] devices = vhapi.getApi<DeviceIdItem[]>("Connector/DevicesList") ?? new DeviceIdItem[0];
            for (var i = 0; i < devices.Length; i++)
            {
                teamBox.Items.Add(devices[i]);
            }
            Button confirmation = new Button() { Text = "Ok", Left = 130, Width = 122 , Height=40, Top = 210, DialogResult = DialogResult.OK };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            prompt.FormClosing += (sender, e) => {
                // A picked item replaces the shown "season - team" text with its id, so the
                // callback and the return value get the id, not the label.
                if (teamBox.SelectedItem!=null)
                {
                    teamBox.Text = (teamBox.SelectedItem as DeviceIdItem).id.ToString();
                }
                if (teamBox.Text == "")
                {
                    System.Windows.MessageBox.Show("Selezionare una squadra per proseguire", "ATTENZIONE", System.Windows.MessageBoxButton.OK);
                    // Cancelling keeps the prompt open on every close path, including the
                    // title-bar button, until some text is present.
                    e.Cancel = true;
                    return;
                }
                callback(teamBox.Text);
            };
            prompt.Controls.Add(teamBox);
            prompt.Controls.Add(textLabel);
            prompt.Controls.Add(logo);
            prompt.Controls.Add(image);
            prompt.Controls.Add(confirmation);
            prompt.AcceptButton = confirmation;
            // The text is read before the form is disposed at the end of this block.
            using (prompt)
            {
                return prompt.ShowDialog() == DialogResult.OK ? teamBox.Text : "";
            }
        }

    }
}
