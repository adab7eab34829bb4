/*
 * Lets the user view and edit a Configuration object's antivirus and firewall monitoring settings
 * through check boxes and two timeout fields. The constructor builds the controls, then
 * LoadSettings reloads the configuration and copies it into them. Every check box and timeout
 * change goes to ValueChanged, which keeps the notification boxes matched to the filter boxes and
 * sets a dirty flag. Save writes the controls back and persists them. Closing by any route while
 * the flag is set asks whether to save or discard.
 */
using System;
using System.Windows.Forms;

namespace MelviRia.SecurityPlugin {
    public class ConfigurationForm : Form {
        /// <summary>
        /// Shared with the caller. It is reloaded on open and written back only by SaveSettings.
        /// </summary>
        private readonly Configuration configuration;
        /// <summary>
        /// Dirty flag. ValueChanged sets it, and it is cleared after loading, after saving, or when
        /// the user confirms discarding, so that FormClosing does not prompt again.
        /// </summary>
        private bool configurationChanged;

        private System.ComponentModel.IContainer components;
        private Button btn_close;
        private Button btn_save;
        private Panel panel1;
        private CheckBox avNotifications;
        private Label label1;
        private NumericUpDown avTimeout;
        private CheckBox avDisabled;
        private CheckBox avOutdated;
        private Label label2;
        private CheckBox avEnabled;
        private CheckBox avUpdated;
        private CheckBox fwNotifications;
        private CheckBox fwMonitoring;
        private CheckBox avMonitoring;
        private Label label3;
        private Label label6;
        private CheckBox fwEnabled;
        private NumericUpDown fwTimeout;
        private CheckBox fwDisabled;
        private Label label4;
        private Label label5;
        private CheckBox fwWF;
        private CheckBox pgView;

        public ConfigurationForm(Configuration configuration) {
            this.configuration = configuration;

            InitializeComponent();

            // Must run after InitializeComponent because it writes into the controls created
            // there.
            LoadSettings();
        }

        private void LoadSettings() {
            // Reloads the configuration so the form shows stored values, not edits left in the
            // object by an earlier unsaved session.
            configuration.Load();
            
            avMonitoring.Checked = configuration.AntivirusMonitoring;
            fwMonitoring.Checked = configuration.FirewallMonitoring;
            fwWF.Checked = configuration.WindowsFirewallMonitoring;
            
            avNotifications.Checked = configuration.AntivirusNotifications;
            fwNotifications.Checked = configuration.FirewallNotifications;

            // Each timeout must lie between 0 and 300 (the designer sets Maximum to 300 and
            // Minimum stays at its default of 0). A stored value outside that range makes this
            // assignment throw.
            avTimeout.Value = configuration.AntivirusTimeout;
            fwTimeout.Value = configuration.FirewallTimeout;

            avOutdated.Checked = configuration.AntivirusOutdated;
            avUpdated.Checked = configuration.AntivirusUpdated;
            avDisabled.Checked = configuration.AntivirusDisabled;

            fwDisabled.Checked = configuration.FirewallDisabled;

            avEnabled.Checked = configuration.AntivirusEnabled;
            fwEnabled.Checked = configuration.FirewallEnabled;

            pgView.Checked = configuration.PageDisplay;
            
            // Each assignment above that changes a control fires ValueChanged, which sets the
            // flag. Clearing it here means a freshly loaded form counts as unchanged.
            configurationChanged = false;
        }

        private void SaveSettings() {
            configuration.AntivirusMonitoring = avMonitoring.Checked;
            configuration.FirewallMonitoring = fwMonitoring.Checked;
            configuration.WindowsFirewallMonitoring = fwWF.Checked;

            configuration.AntivirusNotifications = avNotifications.Checked;
            configuration.FirewallNotifications = fwNotifications.Checked;
         
            // No DecimalPlaces are set, so the control holds whole numbers and the cast loses
            // nothing.
            configuration.AntivirusTimeout = (int)avTimeout.Value;
            configuration.FirewallTimeout = (int)fwTimeout.Value;

            configuration.AntivirusOutdated = avOutdated.Checked;
            configuration.AntivirusUpdated = avUpdated.Checked;
            configuration.AntivirusDisabled = avDisabled.Checked;

            configuration.FirewallDisabled = fwDisabled.Checked;

            configuration.AntivirusEnabled = avEnabled.Checked;
            configuration.FirewallEnabled = fwEnabled.Checked;

            configuration.PageDisplay = pgView.Checked;
            
            // Persisting happens only here, after every field has been copied.
            configuration.Save();
        }

        private void Btn_Close_Click(object sender, EventArgs e) {
            if(configurationChanged) {            
                if(MessageBox.Show("Are you sure you want to lose your configuration changes?", "Security Plugin",
                                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes) {
                    // Cleared so that the FormClosing handler raised by Close below does not ask a
                    // second time whether to save.
                    configurationChanged = false;
                } else {
                    // Answering No, the default button, keeps the form open with its edits.
                    return;
                }
            }

            Close();
        }

        private void Btn_Save_Click(object sender, EventArgs e) {
            SaveSettings();
            // Prevents FormClosing from offering to save what was just saved.
            configurationChanged = false;
            Close();
        }

        /// <summary>
        /// Runs for every close, including the title bar button. Answering No discards the edits,
        /// and the close is never cancelled here.
        /// </summary>
        private void ConfigurationForm_FormClosing(object sender, FormClosingEventArgs e) {
            if(configurationChanged) {
                if(MessageBox.Show("Do you want to save your configuration changes?", "Security Plugin",
                                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes) {
                    SaveSettings();                    
                }
            }
        }

        /// <summary>
        /// Makes each notification box checked exactly when at least one of its filter boxes is
        /// checked. For example, unchecking the last antivirus filter clears avNotifications, and
        /// unchecking avNotifications while Outdated is checked checks it again. Setting Checked
        /// inside this handler re-enters it, and the nested call finds the state already
        /// consistent.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e) {
            if(!avOutdated.Checked && !avUpdated.Checked && !avDisabled.Checked && !avEnabled.Checked) {
                avNotifications.Checked = false;
            }

            if(!fwDisabled.Checked && !fwEnabled.Checked) {
                fwNotifications.Checked = false;
            }

            if(!avNotifications.Checked) {
                if(avOutdated.Checked || avUpdated.Checked || avDisabled.Checked || avEnabled.Checked) {
                    avNotifications.Checked = true;
                }
            }

            if(!fwNotifications.Checked) {
                if(fwDisabled.Checked || fwEnabled.Checked) {
                    fwNotifications.Checked = true;
                }
            }

            configurationChanged = true;
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the CheckedChanged event of every check box and the ValueChanged event of both
        /// timeouts to ValueChanged, and the Close and Save buttons to their handlers.
        /// </summary>
        private void InitializeComponent() {
            this.btn_close = new System.Windows.Forms.Button();
            this.btn_save = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pgView = new System.Windows.Forms.CheckBox();
            this.fwWF = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.fwEnabled = new System.Windows.Forms.CheckBox();
            this.fwTimeout = new System.Windows.Forms.NumericUpDown();
            this.fwDisabled = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.fwNotifications = new System.Windows.Forms.CheckBox();
            this.fwMonitoring = new System.Windows.Forms.CheckBox();
            this.avMonitoring = new System.Windows.Forms.CheckBox();
            this.avNotifications = new System.Windows.Forms.CheckBox();
            this.avEnabled = new System.Windows.Forms.CheckBox();
            this.avUpdated = new System.Windows.Forms.CheckBox();
            this.avTimeout = new System.Windows.Forms.NumericUpDown();
            this.avDisabled = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.avOutdated = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fwTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.avTimeout)).BeginInit();
            this.SuspendLayout();
            this.btn_close.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btn_close.Image = global::MelviRia.SecurityPlugin.Properties.Resources.close_delete_2;
            this.btn_close.Location = new System.Drawing.Point(289, 318);
            this.btn_close.Name = "btn_close";
            this.btn_close.Size = new System.Drawing.Size(32, 32);
            this.btn_close.TabIndex = 8;
            this.btn_close.UseVisualStyleBackColor = true;
            this.btn_close.Click += new System.EventHandler(this.Btn_Close_Click);
            // btn_save
            this.btn_save.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btn_save.Image = global::MelviRia.SecurityPlugin.Properties.Resources.save_as;
            this.btn_save.Location = new System.Drawing.Point(345, 318);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(32, 32);
            this.btn_save.TabIndex = 7;
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.Btn_Save_Click);
            // panel1
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pgView);
            this.panel1.Controls.Add(this.fwWF);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.fwEnabled);
            this.panel1.Controls.Add(this.fwTimeout);
            this.panel1.Controls.Add(this.fwDisabled);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.fwNotifications);
            this.panel1.Controls.Add(this.fwMonitoring);
            this.panel1.Controls.Add(this.avMonitoring);
            this.panel1.Controls.Add(this.avNotifications);
            this.panel1.Controls.Add(this.avEnabled);
            this.panel1.Controls.Add(this.avUpdated);
            this.panel1.Controls.Add(this.avTimeout);
            this.panel1.Controls.Add(this.avDisabled);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.avOutdated);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Location = new System.Drawing.Point(-5, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(399, 312);
            this.panel1.TabIndex = 9;
            // pgView
            this.pgView.AutoSize = true;
            this.pgView.Location = new System.Drawing.Point(15, 81);
            this.pgView.Name = "pgView";
            this.pgView.Size = new System.Drawing.Size(113, 17);
            this.pgView.TabIndex = 25;
            this.pgView.Text = "Enable Page View";
            this.pgView.UseVisualStyleBackColor = true;
            this.pgView.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // fwWF
            this.fwWF.AutoSize = true;
            this.fwWF.Location = new System.Drawing.Point(205, 81);
            this.fwWF.Name = "fwWF";
            this.fwWF.Size = new System.Drawing.Size(146, 17);
            this.fwWF.TabIndex = 24;
            this.fwWF.Text = "Monitor Windows Firewall";
            this.fwWF.UseVisualStyleBackColor = true;
            this.fwWF.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // label6
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(190, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(2, 312);
            this.label6.TabIndex = 23;
            // fwEnabled
            this.fwEnabled.AutoSize = true;
            this.fwEnabled.Location = new System.Drawing.Point(261, 189);
            this.fwEnabled.Name = "fwEnabled";
            this.fwEnabled.Size = new System.Drawing.Size(65, 17);
            this.fwEnabled.TabIndex = 22;
            this.fwEnabled.Text = "Enabled";
            this.fwEnabled.UseVisualStyleBackColor = true;
            this.fwEnabled.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // fwTimeout
            this.fwTimeout.Location = new System.Drawing.Point(261, 130);
            this.fwTimeout.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.fwTimeout.Name = "fwTimeout";
            this.fwTimeout.Size = new System.Drawing.Size(65, 20);
            this.fwTimeout.TabIndex = 16;
            this.fwTimeout.ValueChanged += new System.EventHandler(this.ValueChanged);
            // fwDisabled
            this.fwDisabled.AutoSize = true;
            this.fwDisabled.Location = new System.Drawing.Point(261, 161);
            this.fwDisabled.Name = "fwDisabled";
            this.fwDisabled.Size = new System.Drawing.Size(67, 17);
            this.fwDisabled.TabIndex = 20;
            this.fwDisabled.Text = "Disabled";
            this.fwDisabled.UseVisualStyleBackColor = true;
            this.fwDisabled.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // label4
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(205, 132);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.TabIndex = 17;
            this.label4.Text = "Timeout:";
            // label5
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(205, 162);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(32, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "Filter:";
            // label3
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(0, 113);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(399, 2);
            this.label3.TabIndex = 15;
            // fwNotifications
            this.fwNotifications.AutoSize = true;
            this.fwNotifications.Location = new System.Drawing.Point(205, 49);
            this.fwNotifications.Name = "fwNotifications";
            this.fwNotifications.Size = new System.Drawing.Size(120, 17);
            this.fwNotifications.TabIndex = 14;
            this.fwNotifications.Text = "Enable Notifications";
            this.fwNotifications.UseVisualStyleBackColor = true;
            this.fwNotifications.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // fwMonitoring
            this.fwMonitoring.AutoSize = true;
            this.fwMonitoring.Location = new System.Drawing.Point(205, 17);
            this.fwMonitoring.Name = "fwMonitoring";
            this.fwMonitoring.Size = new System.Drawing.Size(113, 17);
            this.fwMonitoring.TabIndex = 13;
            this.fwMonitoring.Text = "Firewall Monitoring";
            this.fwMonitoring.UseVisualStyleBackColor = true;
            this.fwMonitoring.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // avMonitoring
            this.avMonitoring.AutoSize = true;
            this.avMonitoring.Location = new System.Drawing.Point(15, 17);
            this.avMonitoring.Name = "avMonitoring";
            this.avMonitoring.Size = new System.Drawing.Size(118, 17);
            this.avMonitoring.TabIndex = 12;
            this.avMonitoring.Text = "Antivirus Monitoring";
            this.avMonitoring.UseVisualStyleBackColor = true;
            this.avMonitoring.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // avNotifications
            this.avNotifications.AutoSize = true;
            this.avNotifications.Location = new System.Drawing.Point(14, 50);
            this.avNotifications.Name = "avNotifications";
            this.avNotifications.Size = new System.Drawing.Size(120, 17);
            this.avNotifications.TabIndex = 11;
            this.avNotifications.Text = "Enable Notifications";
            this.avNotifications.UseVisualStyleBackColor = true;
            this.avNotifications.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // avEnabled
            this.avEnabled.AutoSize = true;
            this.avEnabled.Location = new System.Drawing.Point(63, 245);
            this.avEnabled.Name = "avEnabled";
            this.avEnabled.Size = new System.Drawing.Size(65, 17);
            this.avEnabled.TabIndex = 6;
            this.avEnabled.Text = "Enabled";
            this.avEnabled.UseVisualStyleBackColor = true;
            this.avEnabled.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // avUpdated
            this.avUpdated.AutoSize = true;
            this.avUpdated.Location = new System.Drawing.Point(63, 189);
            this.avUpdated.Name = "avUpdated";
            this.avUpdated.Size = new System.Drawing.Size(67, 17);
            this.avUpdated.TabIndex = 5;
            this.avUpdated.Text = "Updated";
            this.avUpdated.UseVisualStyleBackColor = true;
            this.avUpdated.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // avTimeout
            this.avTimeout.Location = new System.Drawing.Point(63, 130);
            this.avTimeout.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.avTimeout.Name = "avTimeout";
            this.avTimeout.Size = new System.Drawing.Size(65, 20);
            this.avTimeout.TabIndex = 0;
            this.avTimeout.ValueChanged += new System.EventHandler(this.ValueChanged);
            // avDisabled
            this.avDisabled.AutoSize = true;
            this.avDisabled.Location = new System.Drawing.Point(63, 217);
            this.avDisabled.Name = "avDisabled";
            this.avDisabled.Size = new System.Drawing.Size(67, 17);
            this.avDisabled.TabIndex = 4;
            this.avDisabled.Text = "Disabled";
            this.avDisabled.UseVisualStyleBackColor = true;
            this.avDisabled.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 132);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Timeout:";
            // avOutdated
            this.avOutdated.AutoSize = true;
            this.avOutdated.Location = new System.Drawing.Point(63, 161);
            this.avOutdated.Name = "avOutdated";
            this.avOutdated.Size = new System.Drawing.Size(70, 17);
            this.avOutdated.TabIndex = 3;
            this.avOutdated.Text = "Outdated";
            this.avOutdated.UseVisualStyleBackColor = true;
            this.avOutdated.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 162);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Filter:";
            // ConfigurationForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(383, 352);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btn_close);
            this.Controls.Add(this.btn_save);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ConfigurationForm";
            this.Text = "ConfigurationForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fwTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.avTimeout)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
