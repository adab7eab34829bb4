/*
 * A Windows Forms dialog that edits the StoreGrid plug-in's settings: hostname, port, user name,
 * password, protocol and the true/false switches in CheckBoxKeys, all kept as strings in the
 * plug-in's key-value store. The constructor builds the controls, registering each check box in
 * the checkBoxes map that LoadSettings and SaveSettings index by key, and then loads the stored
 * values. Every edit sets configurationChanged. Closing the form asks whether to save unsaved
 * edits, while Save writes them and then closes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MelviRia.VembuStoreGridPlugin
{
    internal class Configuration : Form
    {
        // The plug-in's true/false settings, each edited by a check box of the same name.
        private static readonly string[] CheckBoxKeys =
        {
            "displayCriticalAlarm", "notifyCriticalAlarm", "displayMajorAlarm", "notifyMajorAlarm",
            "displayMinorAlarm", "notifyMinorAlarm", "displayWarningAlarm", "notifyWarningAlarm",
            "displayCriticalEvent", "notifyCriticalEvent", "displayMajorEvent", "notifyMajorEvent",
            "displayMinorEvent", "notifyMinorEvent", "displayWarningEvent", "notifyWarningEvent",
            "displayInformationEvent", "notifyInformationEvent", "recursiveDeleteReseller", "recursiveDeleteCustomer",
            "autoClearCache"
        };

        private readonly StoreGridPlugin plugin;
        private readonly Dictionary<string, CheckBox> checkBoxes = new Dictionary<string, CheckBox>();
        private bool configurationChanged;

        private Button btn_close;
        private Button btn_save;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private TextBox hostname;
        private TextBox port;
        private TextBox username;
        private TextBox password;
        private ComboBox protocol;

        public Configuration(StoreGridPlugin plugin)
        {
            this.plugin = plugin;

            // This must come first, because it creates the controls and fills checkBoxes;
            // LoadSettings indexes that map and would throw KeyNotFoundException on an empty one.
            InitializeComponent();

            LoadSettings();
        }

        private void LoadSettings()
        {
            hostname.Text = plugin.GetValueForKey("hostname");
            port.Text = plugin.GetValueForKey("port");
            username.Text = plugin.GetValueForKey("username");
            password.Text = plugin.GetValueForKey("password");
            // When no protocol is stored, HTTP is selected.
            protocol.SelectedItem = plugin.GetValueForKey("protocol") ?? "HTTP";

            foreach (var key in CheckBoxKeys)
            {
                // Only the exact text "true" checks a box, so a missing or differently cased value
                // leaves it clear.
                checkBoxes[key].Checked = plugin.GetValueForKey(key) == "true";
            }

            // Setting the controls above fires ValueChanged, so the flag is cleared last, leaving
            // it to count only the user's edits.
            configurationChanged = false;
        }

        private void SaveSettings()
        {
            plugin.SetValueForKey("hostname", hostname.Text);
            plugin.SetValueForKey("port", port.Text);
            plugin.SetValueForKey("username", username.Text);
            plugin.SetValueForKey("password", password.Text);
            plugin.SetValueForKey("protocol", (string)protocol.SelectedItem);

            foreach (var key in CheckBoxKeys)
            {
                // Writes lower-case "true" or "false", the form that LoadSettings tests for.
                plugin.SetValueForKey(key, checkBoxes[key].Checked ? "true" : "false");
            }

            configurationChanged = false;
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Btn_Save_Click(object sender, EventArgs e)
        {
            // Saving first clears configurationChanged, so the FormClosing handler does not ask
            // again.
            SaveSettings();
            Close();
        }

        private void Configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            // No is the default button, and any answer but Yes closes without saving.
            if (configurationChanged &&
                MessageBox.Show("Do you want to save your configuration changes?", plugin.GetPluginName(),
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                SaveSettings();
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            configurationChanged = true;
        }

        /// <summary>
        /// Lays out the text fields in one column and the 21 check boxes two to a row to their
        /// right, 25 pixels apart, above the buttons. Each label is built from its key by splitting
        /// at capitals: notifyCriticalAlarm becomes "notify Critical Alarm", then "notify critical
        /// alarm", then "Notify critical alarm". Check boxes take tab indexes 5 to 25, Save 26 and
        /// Close 27.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_close = new System.Windows.Forms.Button();
            this.btn_save = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.hostname = new System.Windows.Forms.TextBox();
            this.port = new System.Windows.Forms.TextBox();
            this.username = new System.Windows.Forms.TextBox();
            this.password = new System.Windows.Forms.TextBox();
            this.protocol = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Text = "Hostname:";
            // hostname
            this.hostname.Location = new System.Drawing.Point(80, 15);
            this.hostname.Name = "hostname";
            this.hostname.Size = new System.Drawing.Size(140, 20);
            this.hostname.TabIndex = 0;
            this.hostname.TextChanged += new System.EventHandler(this.ValueChanged);
            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 48);
            this.label2.Name = "label2";
            this.label2.Text = "Port:";
            // port
            this.port.Location = new System.Drawing.Point(80, 45);
            this.port.Name = "port";
            this.port.Size = new System.Drawing.Size(140, 20);
            this.port.TabIndex = 1;
            this.port.TextChanged += new System.EventHandler(this.ValueChanged);
            // label3
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 78);
            this.label3.Name = "label3";
            this.label3.Text = "Username:";
            // username
            this.username.Location = new System.Drawing.Point(80, 75);
            this.username.Name = "username";
            this.username.Size = new System.Drawing.Size(140, 20);
            this.username.TabIndex = 2;
            this.username.TextChanged += new System.EventHandler(this.ValueChanged);
            // label4
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 108);
            this.label4.Name = "label4";
            this.label4.Text = "Password:";
            // password
            this.password.Location = new System.Drawing.Point(80, 105);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.password.Size = new System.Drawing.Size(140, 20);
            this.password.TabIndex = 3;
            this.password.TextChanged += new System.EventHandler(this.ValueChanged);
            // label5
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 138);
            this.label5.Name = "label5";
            this.label5.Text = "Protocol:";
            // protocol
            this.protocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.protocol.Items.AddRange(new object[] { "HTTP", "HTTPS" });
            this.protocol.Location = new System.Drawing.Point(80, 135);
            this.protocol.Name = "protocol";
            this.protocol.Size = new System.Drawing.Size(140, 21);
            this.protocol.TabIndex = 4;
            this.protocol.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // check boxes, two a row
            for (int i = 0; i < CheckBoxKeys.Length; i++)
            {
                var checkBox = new System.Windows.Forms.CheckBox();
                var text = Regex.Replace(CheckBoxKeys[i], "([A-Z])", " $1").ToLower();
                checkBox.AutoSize = true;
                checkBox.Location = new System.Drawing.Point(245 + i % 2 * 190, 15 + i / 2 * 25);
                checkBox.Name = CheckBoxKeys[i];
                checkBox.TabIndex = 5 + i;
                checkBox.Text = char.ToUpper(text[0]) + text.Substring(1);
                checkBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
                this.checkBoxes[CheckBoxKeys[i]] = checkBox;
                this.Controls.Add(checkBox);
            }
            // btn_close
            this.btn_close.Location = new System.Drawing.Point(440, 300);
            this.btn_close.Name = "btn_close";
            this.btn_close.Size = new System.Drawing.Size(75, 25);
            this.btn_close.TabIndex = 27;
            this.btn_close.Text = "Close";
            this.btn_close.Click += new System.EventHandler(this.Btn_Close_Click);
            // btn_save
            this.btn_save.Location = new System.Drawing.Point(525, 300);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(75, 25);
            this.btn_save.TabIndex = 26;
            this.btn_save.Text = "Save";
            this.btn_save.Click += new System.EventHandler(this.Btn_Save_Click);
            // Configuration
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(615, 337);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.hostname);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.port);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.username);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.password);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.protocol);
            this.Controls.Add(this.btn_close);
            this.Controls.Add(this.btn_save);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Configuration";
            this.Text = "StoreGrid Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Configuration_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
