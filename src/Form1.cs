/*
 * Monitors toner levels of network printers from a WinForms window. A list of Printer records is
 * loaded from a JSON file at startup and bound to the grid. CheckPrinters refreshes it over SNMP,
 * and it is written back on close, after removals and after scans. A range scan expands the IP
 * text box into addresses, then pings and queries each one on a thread-pool task, appending new
 * printers under a lock on Printers that CheckPrinters, the alert pass, saving and removal also
 * take. timer1 repeats the refresh and email alerts at the interval from Settings, while a
 * one-second timer counts down to nextScanTime, and a license read once in the constructor gates
 * the Add Printer button, manual checks, settings and CSV export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PrinterTonerMonitor
{


    public partial class Form1 : Form
    {
        /// <summary>
        /// Set by LoadLicense when the license's version character is 'P'; the SMTP,
        /// threshold-settings and CSV export menus refuse to open while it is false.
        /// </summary>
        private bool IsProVersion = false;
        /// <summary>
        /// Issue date read from the license plus its duration in days; stays at DateTime's default
        /// when no license is read, which makes daysRemaining strongly negative.
        /// </summary>
        private DateTime LicenseExpiry;
        /// <summary>
        /// True only if LoadLicense parsed a date and the current time is at or before
        /// LicenseExpiry; IsLicenseActive also needs daysRemaining above zero.
        /// </summary>
        private bool LicenseValid = false;
        /// <summary>
        /// Whole days from today to LicenseExpiry, computed once in the constructor and not
        /// refreshed while the app runs.
        /// </summary>
        private int daysRemaining = 0;
        private string licenseType = "Unknown";
        /// <summary>
        /// Set by ApplyScanInterval and timer1_Tick, and read every second by the countdown label
        /// code.
        /// </summary>
        private DateTime nextScanTime;
        /// <summary>
        /// Started in Form1_Load with a one-second interval to redraw lblNextScanTime.
        /// </summary>
        private System.Windows.Forms.Timer countdownTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Cycled by MessageTimer_Tick into lblScanMessage while a range scan runs; the modulo in
        /// that handler keeps any non-empty list in bounds.
        /// </summary>
        private List<string> funnyMessages = new List<string>
{
   
    "Brb... bribing the printers with toner.",
    "Asking the printer nicely to respond...",
    "Ctrl+Alt+Del'ing every printer in sight.",
    "If this doesn't work, just blame the intern.",
    "Screaming at the paper tray now...",
    "Negotiating toner prices with the printer...",
    "Spooling... and praying...",
    "Asking politely: 'Are you out of paper again?'"
};
        /// <summary>
        /// A relative name, so SavePrinters and LoadPrinters resolve it against the working
        /// directory rather than the executable's folder used for license.txt.
        /// </summary>
        private string printerFile = "printers.json";

        /// <summary>
        /// Doubles as the lock object, since ScanIP adds to it from thread-pool tasks while the UI
        /// thread reads it; LoadPrinters and LoadPrintersFromFile replace it with a new list.
        /// </summary>
        private List<Printer> Printers = new List<Printer>();
        /// <summary>
        /// Percentage at or below which CheckPrinters emails and shows a balloon;
        /// CheckAndSendTonerAlerts reads Settings.Default.LowTonerThreshold instead.
        /// </summary>
        private int LowTonerThreshold = 20;
        /// <summary>
        /// Next index into funnyMessages; button4_Click resets it to zero before each scan.
        /// </summary>
        private int currentMessageIndex = 0;

        /// <summary>
        /// Created in the constructor with a two-second interval and started and stopped only by
        /// button4_Click.
        /// </summary>
        private System.Windows.Forms.Timer messageTimer;
        /// <summary>
        /// Disposes the designer container, which owns notifyIcon1 and timer1, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.button4 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.exportTocsvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sMTPSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.txtIpRange = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblScanMessage = new System.Windows.Forms.Label();
            this.btnSelectAllRows = new System.Windows.Forms.Button();
            this.btnDeselectallrows = new System.Windows.Forms.Button();
            this.btnLoadLicence = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblLicenseInfo = new System.Windows.Forms.Label();
            this.button5 = new System.Windows.Forms.Button();
            this.lblNextScanTime = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(0, 61);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersWidth = 51;
            this.dataGridView1.Size = new System.Drawing.Size(1506, 562);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.button1.Location = new System.Drawing.Point(1533, 579);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(126, 29);
            this.button1.TabIndex = 1;
            this.button1.Text = "Add Printer";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button2.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.button2.FlatAppearance.BorderSize = 5;
            this.button2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.button2.Location = new System.Drawing.Point(1533, 332);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(126, 29);
            this.button2.TabIndex = 2;
            this.button2.Text = "Remove Printer";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.button3.Location = new System.Drawing.Point(1533, 208);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(126, 29);
            this.button3.TabIndex = 3;
            this.button3.Text = "Check Now";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1800000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(1533, 556);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "By IP Manually";
            // 
            // button4
            // 
            this.button4.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.button4.Location = new System.Drawing.Point(1533, 660);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(126, 29);
            this.button4.TabIndex = 5;
            this.button4.Text = "Add Printer";
            this.button4.UseVisualStyleBackColor = false;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(1533, 627);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 20);
            this.label2.TabIndex = 6;
            this.label2.Text = "AutoScan Printers";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(0, 0);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(200, 100);
            this.tabPage3.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(200, 100);
            this.tabPage2.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(200, 100);
            this.tabPage1.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.DodgerBlue;
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportTocsvToolStripMenuItem,
            this.sMTPSettingsToolStripMenuItem,
            this.settingToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1688, 28);
            this.menuStrip1.TabIndex = 7;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // exportTocsvToolStripMenuItem
            // 
            this.exportTocsvToolStripMenuItem.Name = "exportTocsvToolStripMenuItem";
            this.exportTocsvToolStripMenuItem.Size = new System.Drawing.Size(111, 24);
            this.exportTocsvToolStripMenuItem.Text = "Export to .csv";
            this.exportTocsvToolStripMenuItem.Click += new System.EventHandler(this.exportTocsvToolStripMenuItem_Click);
            // 
            // sMTPSettingsToolStripMenuItem
            // 
            this.sMTPSettingsToolStripMenuItem.Name = "sMTPSettingsToolStripMenuItem";
            this.sMTPSettingsToolStripMenuItem.Size = new System.Drawing.Size(117, 24);
            this.sMTPSettingsToolStripMenuItem.Text = "SMTP Settings";
            this.sMTPSettingsToolStripMenuItem.Click += new System.EventHandler(this.sMTPSettingsToolStripMenuItem_Click);
            // 
            // settingToolStripMenuItem
            // 
            this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
            this.settingToolStripMenuItem.Size = new System.Drawing.Size(70, 24);
            this.settingToolStripMenuItem.Text = "Setting";
            this.settingToolStripMenuItem.Click += new System.EventHandler(this.settingToolStripMenuItem_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 693);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(1494, 22);
            this.progressBar1.TabIndex = 8;
            // 
            // txtIpRange
            // 
            this.txtIpRange.Location = new System.Drawing.Point(12, 660);
            this.txtIpRange.Name = "txtIpRange";
            this.txtIpRange.Size = new System.Drawing.Size(1494, 27);
            this.txtIpRange.TabIndex = 9;
            this.txtIpRange.Text = "192.168.1.1-254";
            this.txtIpRange.TextChanged += new System.EventHandler(this.txtIpRange_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 628);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(396, 20);
            this.label3.TabIndex = 10;
            this.label3.Text = " \"Examples:192.168.1.1-254,10.10.12.1-254, 10.111.10.1-254";
            // 
            // lblScanMessage
            // 
            this.lblScanMessage.AutoSize = true;
            this.lblScanMessage.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblScanMessage.ForeColor = System.Drawing.Color.Black;
            this.lblScanMessage.Location = new System.Drawing.Point(437, 627);
            this.lblScanMessage.Name = "lblScanMessage";
            this.lblScanMessage.Size = new System.Drawing.Size(333, 23);
            this.lblScanMessage.TabIndex = 13;
            this.lblScanMessage.Text = "Ready To Scan your network for Printers";
            // 
            // btnSelectAllRows
            // 
            this.btnSelectAllRows.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.btnSelectAllRows.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnSelectAllRows.FlatAppearance.BorderSize = 5;
            this.btnSelectAllRows.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnSelectAllRows.Location = new System.Drawing.Point(1533, 253);
            this.btnSelectAllRows.Name = "btnSelectAllRows";
            this.btnSelectAllRows.Size = new System.Drawing.Size(126, 29);
            this.btnSelectAllRows.TabIndex = 11;
            this.btnSelectAllRows.Text = "Select All";
            this.btnSelectAllRows.UseVisualStyleBackColor = false;
            this.btnSelectAllRows.Click += new System.EventHandler(this.btnSelectAllRows_Click);
            // 
            // btnDeselectallrows
            // 
            this.btnDeselectallrows.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.btnDeselectallrows.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnDeselectallrows.FlatAppearance.BorderSize = 5;
            this.btnDeselectallrows.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnDeselectallrows.Location = new System.Drawing.Point(1533, 288);
            this.btnDeselectallrows.Name = "btnDeselectallrows";
            this.btnDeselectallrows.Size = new System.Drawing.Size(126, 29);
            this.btnDeselectallrows.TabIndex = 12;
            this.btnDeselectallrows.Text = "Deselect All";
            this.btnDeselectallrows.UseVisualStyleBackColor = false;
            this.btnDeselectallrows.Click += new System.EventHandler(this.btnDeselectallrows_Click);
            // 
            // btnLoadLicence
            // 
            this.btnLoadLicence.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.btnLoadLicence.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnLoadLicence.Location = new System.Drawing.Point(1533, 47);
            this.btnLoadLicence.Name = "btnLoadLicence";
            this.btnLoadLicence.Size = new System.Drawing.Size(126, 29);
            this.btnLoadLicence.TabIndex = 14;
            this.btnLoadLicence.Text = "Add Licence";
            this.btnLoadLicence.UseVisualStyleBackColor = false;
            this.btnLoadLicence.Click += new System.EventHandler(this.btnLoadLicence_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.AppStarting;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(1524, 388);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(152, 140);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // lblLicenseInfo
            // 
            this.lblLicenseInfo.AutoSize = true;
            this.lblLicenseInfo.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.lblLicenseInfo.Location = new System.Drawing.Point(1152, 632);
            this.lblLicenseInfo.Name = "lblLicenseInfo";
            this.lblLicenseInfo.Size = new System.Drawing.Size(98, 20);
            this.lblLicenseInfo.TabIndex = 16;
            this.lblLicenseInfo.Text = "License Valid";
            // 
            // button5
            // 
            this.button5.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.button5.Location = new System.Drawing.Point(1533, 85);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(126, 52);
            this.button5.TabIndex = 17;
            this.button5.Text = "Request Pro Licence Quote";
            this.button5.UseVisualStyleBackColor = false;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // lblNextScanTime
            // 
            this.lblNextScanTime.AutoSize = true;
            this.lblNextScanTime.Location = new System.Drawing.Point(28, 36);
            this.lblNextScanTime.Name = "lblNextScanTime";
            this.lblNextScanTime.Size = new System.Drawing.Size(109, 20);
            this.lblNextScanTime.TabIndex = 18;
            this.lblNextScanTime.Text = "Next scan at: --";
            this.lblNextScanTime.Click += new System.EventHandler(this.lblNextScanTime_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.ClientSize = new System.Drawing.Size(1688, 733);
            this.Controls.Add(this.lblNextScanTime);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.lblLicenseInfo);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnLoadLicence);
            this.Controls.Add(this.lblScanMessage);
            this.Controls.Add(this.btnDeselectallrows);
            this.Controls.Add(this.btnSelectAllRows);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtIpRange);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "CALVOVIA Ultimate Print Toner App";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private NotifyIcon notifyIcon1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        /// <summary>
        /// The designer gives it an interval, but ApplyScanInterval replaces that from Settings
        /// during Form1_Load; each tick runs CheckPrinters and then CheckAndSendTonerAlerts.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.ToolStripMenuItem exportTocsvToolStripMenuItem;
        /// <summary>
        /// Read by button4_Click and split by ParseIpRange into single addresses and ranges.
        /// </summary>
        private System.Windows.Forms.TextBox txtIpRange;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripMenuItem sMTPSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingToolStripMenuItem;
        private System.Windows.Forms.Button btnSelectAllRows;
        private System.Windows.Forms.Button btnDeselectallrows;
        private Label lblScanMessage;
        private Button btnLoadLicence;
        private PictureBox pictureBox1;
        private Label lblLicenseInfo;
        private Button button5;
        /// <summary>
        /// Rewritten every second by CountdownTimer_Tick from nextScanTime.
        /// </summary>
        private Label lblNextScanTime;

        /// <summary>
        /// Serializes under the lock so a scan task cannot add a printer mid-serialization, then
        /// writes outside it; the name matches printerFile, so this writes the same file as
        /// SavePrinters.
        /// </summary>
        private void SavePrintersToFile()
        {
            string json;
            lock (Printers) json = JsonSerializer.Serialize(Printers);
            File.WriteAllText("printers.json", json);
        }



        /// <summary>
        /// Reads license.txt beside the executable and fills IsProVersion, licenseType,
        /// LicenseExpiry and LicenseValid; a missing, short or unparsable file leaves LicenseValid
        /// false, so only scanning stays usable.
        /// </summary>
        private void LoadLicense()
        {
            string licPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt");
            if (!File.Exists(licPath))
            {
                MessageBox.Show("No license file found. Only scanning is available.", "License Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string content = File.ReadAllText(licPath);
            // The highest position read below is index 9999, so a file shorter than 10000
            // characters is rejected before Substring or the indexer could throw.
            if (content.Length < 10000)
            {
                MessageBox.Show("Invalid license file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Fields sit at fixed character offsets; the year is built from two separate
                // two-character pieces joined into four digits.
                string year = content.Substring(444, 2) + content.Substring(1234, 2);
                string month = content.Substring(5432, 2);
                string day = content.Substring(7890, 2);
                string durationStr = content.Substring(8888, 4);
                char versionChar = content[9999];

                // IsProVersion and licenseType are set before the date is parsed, so they keep
                // these values even when the parse below throws into the catch.
                IsProVersion = (versionChar == 'P');
                licenseType = IsProVersion ? "Pro" : "Free";

                // A non-numeric duration falls back to 0, making the license expire on the issue
                // date itself; "0030" instead gives 30 days after issue.
                int duration = int.TryParse(durationStr, out var d) ? d : 0;

                // int.Parse on non-digits or an impossible date such as month 13 throws, which the
                // catch turns into the "Failed to read license" box.
                DateTime issueDate = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                LicenseExpiry = issueDate.AddDays(duration);
                // LicenseExpiry has no time part, so the license stops counting as valid from the
                // first moment of that date.
                LicenseValid = DateTime.Now <= LicenseExpiry;
                lblLicenseInfo.ForeColor = daysRemaining < 1 ? Color.Red : daysRemaining < 7 ? Color.Orange : Color.Green;

                if (!LicenseValid)
                {
                    MessageBox.Show("License has expired. Only scanning is allowed.", "Expired", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch
            {
                MessageBox.Show("Failed to read license.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Replaces Printers with the contents of printers.json in the working directory, or with
        /// an empty list when the file is absent.
        /// </summary>
        private void LoadPrintersFromFile()
        {
            if (File.Exists("printers.json"))
            {
                string json = File.ReadAllText("printers.json");
                Printers = JsonSerializer.Deserialize<List<Printer>>(json);
            }
            else
            {
                Printers = new List<Printer>();
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread while holding the lock. For each printer with
        /// an IP it queries SNMP, updates the four levels and LastLevel, alerts on low toner, then
        /// rebinds and restyles the grid.
        /// </summary>
        private void CheckPrinters()
        {
            lock (Printers)
            foreach (var printer in Printers)
            {
                {
                    // Only scan printers that have an IP
                    if (!string.IsNullOrWhiteSpace(printer.IP))
                    {
                        // When this returns null the printer keeps the levels from its previous
                        // read, and LastLevel below is recomputed from those.
                        var toner = SnmpHelper.GetTonerPercentages(printer.IP);
                        if (toner != null)
                        {
                            // A null entry for a colour becomes -1, the marker every later step
                            // treats as unknown.
                            printer.BlackLevel = toner["Black"] ?? -1;
                            printer.CyanLevel = toner["Cyan"] ?? -1;
                            printer.MagentaLevel = toner["Magenta"] ?? -1;
                            printer.YellowLevel = toner["Yellow"] ?? -1;
                        }

                        // Determine LastLevel: the lowest valid toner level
                        int lowest = new[] { printer.BlackLevel, printer.CyanLevel, printer.MagentaLevel, printer.YellowLevel }
                                       .Where(l => l >= 0)
                                       .DefaultIfEmpty(-1)
                                       .Min();

                        // Example: Black 35, Cyan -1, Magenta 12, Yellow 50 gives lowest 12. With
                        // all four at -1, DefaultIfEmpty yields -1 instead of Min throwing on an
                        // empty sequence, so this branch is skipped.
                        if (lowest >= 0)
                        {
                            printer.LastLevel = lowest;
                            Console.WriteLine($"{printer.Name} ({printer.IP}) toner: {printer.LastLevel}%");

                            // Inclusive comparison: with LowTonerThreshold 20 a printer at exactly
                            // 20% alerts here, while CheckAndSendTonerAlerts uses a strict
                            // less-than.
                            if (printer.LastLevel <= LowTonerThreshold)
                            {
                                try
                                {
                                    EmailHelper.SendAlert(
                                        Settings.Default.SmtpServer, Settings.Default.SMTPPort,
                                        Settings.Default.SMTPUser, Settings.Default.SMTPPass,
                                        Settings.Default.EmailFrom, Settings.Default.EmailTo,
                                        "Low Toner Alert: " + printer.Name,
                                        $"{printer.Name} ({printer.IP}) is at {printer.LastLevel}% toner."
                                    );
                                    // The balloon sits in the same try as the email, so a failed
                                    // send skips the balloon and shows the error box instead.
                                    notifyIcon1.BalloonTipTitle = "Low Toner Alert";
                                    notifyIcon1.BalloonTipText = $"{printer.Name} is at {printer.LastLevel}% toner.";
                                    notifyIcon1.ShowBalloonTip(5000);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Email failed: " + ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // -1 marks a printer that is unreachable or without any usable level,
                            // which leaves its LastLevel cell uncoloured below.
                            printer.LastLevel = -1;
                            Console.WriteLine(printer.Name + " (" + printer.IP + ") not reachable.");
                        }

                        dataGridView1.DataSource = null;
                        dataGridView1.DataSource = new BindingList<Printer>(Printers);
                        // Removing before adding keeps exactly one subscription, since this block
                        // runs for every printer on every check.
                        dataGridView1.ColumnHeaderMouseClick -= dataGridView1_ColumnHeaderMouseClick;
                        dataGridView1.ColumnHeaderMouseClick += dataGridView1_ColumnHeaderMouseClick;

                        foreach (DataGridViewColumn col in dataGridView1.Columns)
                        {
                            // Programmatic sort mode stops the grid sorting on its own, leaving
                            // header clicks to dataGridView1_ColumnHeaderMouseClick.
                            col.SortMode = DataGridViewColumnSortMode.Programmatic;
                        }
                        // "0'%'" prints the integer with a literal percent sign; once Form1_Load
                        // has attached dataGridView1_CellFormatting, that handler supplies integer
                        // text itself.
                        dataGridView1.Columns["BlackLevel"].DefaultCellStyle.Format = "0'%'";
                        dataGridView1.Columns["CyanLevel"].DefaultCellStyle.Format = "0'%'";
                        dataGridView1.Columns["MagentaLevel"].DefaultCellStyle.Format = "0'%'";
                        dataGridView1.Columns["YellowLevel"].DefaultCellStyle.Format = "0'%'";

                        if (dataGridView1.Columns.Contains("Select"))
                        {
                            // DisplayIndex 0 moves the Select checkbox column to the left edge
                            // without changing its place in the Columns collection.
                            dataGridView1.Columns["Select"].DisplayIndex = 0; // Move first
                            dataGridView1.Columns["Select"].HeaderText = "Select";
                            dataGridView1.Columns["Select"].Width = 50;       // Optional: nice width
                        }

                        dataGridView1.Columns["Select"].HeaderText = "Select";
                        dataGridView1.Columns["Select"].Width = 50;           // Optional: nice width
                        // These headers and hidden columns depend on Printer property names;
                        // renaming a property makes the matching lookup here fail.
                        dataGridView1.Columns["BlackLevel"].HeaderText = "Black %";
                        dataGridView1.Columns["CyanLevel"].HeaderText = "Cyan %";
                        dataGridView1.Columns["MagentaLevel"].HeaderText = "Magenta %";
                        dataGridView1.Columns["YellowLevel"].HeaderText = "Yellow %";
                        dataGridView1.Columns["DateInstalled"].HeaderText = "Installed";
                        dataGridView1.Columns["DateInstalled"].Visible = false;
                        dataGridView1.Columns["WasteTonerLevel"].Visible = false;
                        dataGridView1.Columns["MonoPageCount"].Visible = false;
                        dataGridView1.Columns["ColorPageCount"].Visible = false;
                        // ✅ Resize columns to fit the table perfectly
                        dataGridView1.AutoResizeColumns();

                        // Colours LastLevel cells by fixed bands independent of LowTonerThreshold:
                        // 0–20 red, 21–40 orange, 41–60 yellow, above 60 light green. For example,
                        // 35 turns orange and -1 gets no colour.
                        foreach (DataGridViewRow row in dataGridView1.Rows)
                        {
                            // Safely get cell value
                            object cellValue = row.Cells["LastLevel"].Value;

                            // ✅ Skip rows where LastLevel is missing or null
                            if (cellValue == null)
                                continue;

                            // ✅ Check it's not "N/A" or other non-integer string
                            if (cellValue is int lastLevel)
                            {
                                DataGridViewCell cell = row.Cells["LastLevel"];

                                if (lastLevel >= 0 && lastLevel <= 20)
                                    cell.Style.BackColor = Color.Red;
                                else if (lastLevel > 20 && lastLevel <= 40)
                                    cell.Style.BackColor = Color.Orange;
                                else if (lastLevel > 40 && lastLevel <= 60)
                                    cell.Style.BackColor = Color.Yellow;
                                else if (lastLevel > 60)
                                    cell.Style.BackColor = Color.LightGreen;
                            }
                        }
                        // MAC is hidden here on each pass, unlike the columns hidden by
                        // Form1_Load's DataBindingComplete handler after every binding.
                        dataGridView1.Columns["MAC"].Visible = false;
                    }

                }
            }
        }


        /// <summary>
        /// The license is loaded before daysRemaining is computed, because the day count and label
        /// colour come from LicenseExpiry; 5 days left shows orange, 0 or fewer red, 7 or more
        /// green.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            LoadLicense();
            licenseType = IsProVersion ? "Pro" : "Free";
            daysRemaining = (LicenseExpiry - DateTime.Today).Days;
            lblLicenseInfo.Text = $"License: {licenseType} | Days left: {daysRemaining}";
            lblLicenseInfo.ForeColor = daysRemaining < 1 ? Color.Red : daysRemaining < 7 ? Color.Orange : Color.Green;


            // Only created here; button4_Click starts it for the duration of a scan.
            messageTimer = new System.Windows.Forms.Timer();
            messageTimer.Interval = 2000;
            messageTimer.Tick += MessageTimer_Tick;

        }

        /// <summary>
        /// Sorts a copy of Printers by the clicked column's property through reflection and binds
        /// the copy, so Printers keeps its own order. Tag remembers the last ascending column: a
        /// first click sorts ascending and stores the name, a second click on it reverses to
        /// descending and clears Tag, and a third goes back to ascending.
        /// </summary>
        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            string columnName = dataGridView1.Columns[e.ColumnIndex].DataPropertyName;

            if (string.IsNullOrWhiteSpace(columnName))
                return; // Prevent null/empty property names

            List<Printer> sortedList;
            // OrderBy compares the boxed property values with the default comparer and is stable,
            // so a property missing on Printer yields null for every row and leaves the order
            // unchanged.
            lock (Printers) sortedList = Printers.OrderBy(p =>
            {
                var prop = p.GetType().GetProperty(columnName);
                return prop?.GetValue(p, null);
            }).ToList();

            if (dataGridView1.Tag?.ToString() == columnName)
            {
                sortedList.Reverse();
                dataGridView1.Tag = "";
            }
            else
            {
                dataGridView1.Tag = columnName;
            }

            dataGridView1.DataSource = new BindingList<Printer>(sortedList);
        }

        /// <summary>
        /// Shows the current message and advances the index with wraparound; with 8 messages, index
        /// 7 moves back to 0.
        /// </summary>
        private void MessageTimer_Tick(object sender, EventArgs e)
        {
            if (funnyMessages.Count == 0) return;

        
            lblScanMessage.Text = funnyMessages[currentMessageIndex];
            currentMessageIndex = (currentMessageIndex + 1) % funnyMessages.Count;
        }


        /// <summary>
        /// Requires an active license, then adds the printer entered in the dialog, rebinds the
        /// grid and immediately queries every printer through CheckPrinters; the list is saved
        /// later, on close.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (!IsLicenseActive())
            {
                MessageBox.Show("This feature is disabled. Your licence has expired.");
                return;
            }
            using (var f = new AddPrinterForm())
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    var printer = new Printer { Name = f.PrinterName, IP = f.PrinterIP };
                    lock (Printers) Printers.Add(printer);
                    dataGridView1.DataSource = null;
                    dataGridView1.DataSource = new BindingList<Printer>(Printers);
                    dataGridView1.Columns["BlackLevel"].DefaultCellStyle.Format = "0'%'";
                    dataGridView1.Columns["CyanLevel"].DefaultCellStyle.Format = "0'%'";
                    dataGridView1.Columns["MagentaLevel"].DefaultCellStyle.Format = "0'%'";
                    dataGridView1.Columns["YellowLevel"].DefaultCellStyle.Format = "0'%'";
                    CheckPrinters();
                }
            }
        }

        /// <summary>
        /// Attached in Form1_Load; renders each integer toner value as text and colours it. Below
        /// zero shows "N/A" on grey, 0–10 red, 11–50 orange, above 50 light green, so 45 appears as
        /// "45%" on orange.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            string colName = dataGridView1.Columns[e.ColumnIndex].Name;

            // Only format toner columns
            if (colName == "BlackLevel" || colName == "CyanLevel" || colName == "MagentaLevel" || colName == "YellowLevel")
            {
                // Make sure the value is an integer
                if (e.Value is int toner)
                {
                    if (toner < 0)
                    {
                        e.Value = "N/A";
                        e.CellStyle.BackColor = Color.LightGray;
                    }
                    else
                    {
                        e.Value = $"{toner}%";

                        if (toner <= 10)
                            e.CellStyle.BackColor = Color.Red;
                        else if (toner <= 50)
                            e.CellStyle.BackColor = Color.Orange;
                        else
                            e.CellStyle.BackColor = Color.LightGreen;
                    }


                    e.CellStyle.ForeColor = Color.Black;
                    // FormattingApplied tells the grid the string is final, so the column's "0'%'"
                    // format is not applied on top.
                    e.FormattingApplied = true;
                }




            }
        }


        /// <summary>
        /// Both passes run on the UI thread, so the window does not respond until they finish.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {

            Console.WriteLine("Timer ticked!");
            CheckPrinters();
            CheckAndSendTonerAlerts();
            // Set after both passes finish, so the countdown measures from the end of the passes
            // while timer1 measures from its own tick.
            nextScanTime = DateTime.Now.AddMilliseconds(timer1.Interval);
           

        }


        /// <summary>
        /// Persists Printers to printerFile on every close, including the close started by
        /// btnLoadLicence_Click.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            SavePrinters();
        }


        /// <summary>
        /// Order matters here. The formatting handler is attached before any binding, the interval
        /// is applied and the countdown started before the first label write, and the list is
        /// loaded from disk before the first CheckPrinters.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            dataGridView1.AutoGenerateColumns = true; // ✅ Enable this
            dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);

            // Apply interval from settings
            ApplyScanInterval();

            // Setup and start the countdown timer
            countdownTimer.Interval = 1000; // 1 second
            countdownTimer.Tick += CountdownTimer_Tick;
            countdownTimer.Start();

            // Calls ApplyScanInterval again and writes the label at once, so it does not keep its
            // designer text until the first countdown tick.
            RefreshScanSchedule();
            timer1.Enabled = true;
            timer1.Start();
            Console.WriteLine("Timer started.");


            // LoadPrinters and LoadPrintersFromFile read the same relative file, so the second
            // load replaces the list from the first.
            LoadPrinters();
            dataGridView1.DataSource = new BindingList<Printer>(Printers);


            LoadPrintersFromFile();
            dataGridView1.DataSource = new BindingList<Printer>(Printers);
            dataGridView1.AutoGenerateColumns = true;

            // Runs after every binding, including each rebind in CheckPrinters and the sort
            // handler; Contains guards against a grid that has no such column yet.
            dataGridView1.DataBindingComplete += (s, args) =>
            {
                if (dataGridView1.Columns.Contains("WasteTonerLevel"))
                    dataGridView1.Columns["WasteTonerLevel"].Visible = false;

                if (dataGridView1.Columns.Contains("MonoPageCount"))
                    dataGridView1.Columns["MonoPageCount"].Visible = false;

                if (dataGridView1.Columns.Contains("DateInstalled"))
                    dataGridView1.Columns["DateInstalled"].Visible = false;

                if (dataGridView1.Columns.Contains("ColorPageCount"))
                    dataGridView1.Columns["ColorPageCount"].Visible = false;
            };
            // This first check runs synchronously during Load, so the window appears only after
            // every stored printer has been queried.
            CheckPrinters();

            // Add a button for pro version
            Button btnGoPro = new Button();
            // No Location is set, so the button takes the default position at the form's top-left
            // corner.
            btnGoPro.Text = "Request Pro License";
            btnGoPro.Click += button5_Click;

            this.Controls.Add(btnGoPro);



        }

        /// <summary>
        /// Requires an active license and runs the same two passes as timer1_Tick on demand,
        /// without moving nextScanTime.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
             
            if (!IsLicenseActive())
            {
                MessageBox.Show("This feature is disabled. Your licence has expired.");
                return;
            }
            CheckPrinters();   // Refresh data
            CheckAndSendTonerAlerts();
        }

        /// <summary>
        /// Sends one email per printer that has any known colour strictly below the Settings
        /// threshold, listing only the low colours. With threshold 20, Black 15 and Cyan 20, only
        /// Black is listed, and -1 never counts. A printer already alerted by CheckPrinters in the
        /// same pass can receive a second email from here.
        /// </summary>
        private void CheckAndSendTonerAlerts()
        {

            lock (Printers)
            foreach (var printer in Printers)
            {
                // Read fresh from Settings for each printer, so a changed threshold applies on the
                // next pass.
                int threshold = Settings.Default.LowTonerThreshold; // UI threshold
                if ((printer.BlackLevel >= 0 && printer.BlackLevel < threshold) ||
                    (printer.CyanLevel >= 0 && printer.CyanLevel < threshold) ||
                    (printer.MagentaLevel >= 0 && printer.MagentaLevel < threshold) ||
                    (printer.YellowLevel >= 0 && printer.YellowLevel < threshold))
                {
                    try
                    {
                        string alertMsg = $"Printer '{printer.Name}' at {printer.IP} has low toner:\n\n";

                        if (printer.BlackLevel >= 0 && printer.BlackLevel < threshold)
                            alertMsg += $"- Black: {printer.BlackLevel}%\n";
                        if (printer.CyanLevel >= 0 && printer.CyanLevel < threshold)
                            alertMsg += $"- Cyan: {printer.CyanLevel}%\n";
                        if (printer.MagentaLevel >= 0 && printer.MagentaLevel < threshold)
                            alertMsg += $"- Magenta: {printer.MagentaLevel}%\n";
                        if (printer.YellowLevel >= 0 && printer.YellowLevel < threshold)
                            alertMsg += $"- Yellow: {printer.YellowLevel}%\n";

                        EmailHelper.SendAlert(
                            Settings.Default.SmtpServer,
                            Settings.Default.SMTPPort,
                            Settings.Default.SMTPUser,
                            Settings.Default.SMTPPass,
                            Settings.Default.EmailFrom,
                            Settings.Default.EmailTo,
                            "Toner Alert: " + printer.Name,
                            alertMsg
                        );
                    }
                    catch (Exception ex)
                    {
                        // A failed send shows a modal box for that printer, and the loop then
                        // continues with the next one while still holding the lock.
                        MessageBox.Show("Failed to send toner alert: " + ex.Message, "Alert Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every printer whose Select flag is ticked, rebinds the grid and saves at once,
        /// so removals persist without waiting for the form to close.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Find all printers with Select checked
            List<Printer> selectedPrinters;
            // Collecting a separate list first avoids modifying Printers while enumerating it.
            lock (Printers) selectedPrinters = Printers.Where(p => p.Select).ToList();

            if (selectedPrinters.Count == 0)
            {
                MessageBox.Show("Tick the checkbox for one or more printers to remove.");
                return;
            }

            // Remove all selected printers from the list
            lock (Printers)
            foreach (var printer in selectedPrinters)
                Printers.Remove(printer);

            // Refresh the DataGridView
            dataGridView1.DataSource = null;
            dataGridView1.DataSource = new BindingList<Printer>(Printers);

            // (Optional) Move the Select column to the first position
            if (dataGridView1.Columns.Contains("Select"))
                dataGridView1.Columns["Select"].DisplayIndex = 0;

            SavePrintersToFile();
        }

        /// <summary>
        /// Shows AddPrinterForm without reading its result, so nothing is added to Printers.
        /// </summary>
        private void addPrinterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddPrinterForm printerForm = new AddPrinterForm();
            printerForm.ShowDialog();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private List<string> ParseIpRange(string input)
        {
            List<string> ipList = new List<string>();

            if (string.IsNullOrWhiteSpace(input))
                return ipList;

            // Support for comma-separated values
            var parts = input.Split(',');

            foreach (var part in parts)
            {
                var trimmedPart = part.Trim();

                // Handle ranged IPs like 192.168.1.1-254
                if (trimmedPart.Contains("-"))
                {
                    // With more than one dash, only the first two segments are used.
                    var segments = trimmedPart.Split('-');
                    try
                    {
                        IPAddress startIp = IPAddress.Parse(segments[0]);
                        IPAddress endIp;

                        if (segments[1].Contains(".")) // Full IP
                            endIp = IPAddress.Parse(segments[1]);
                        else // Only last octet
                        {
                            var startBytes = startIp.GetAddressBytes();
                            // byte.Parse throws above 255 or on non-digits, which the catch turns
                            // into a skipped entry.
                            startBytes[3] = byte.Parse(segments[1]);
                            endIp = new IPAddress(startBytes);
                        }

                        ipList.AddRange(GenerateIpRange(startIp, endIp));
                    }
                    catch
                    {
                        // Ignore invalid ranges
                    }
                }
                else
                {
                    // Single IP
                    if (IPAddress.TryParse(trimmedPart, out IPAddress singleIp))
                        ipList.Add(singleIp.ToString());
                }
            }

            return ipList;
        }

        private List<string> GenerateIpRange(IPAddress startIp, IPAddress endIp)
        {
            List<string> ipList = new List<string>();
            uint startAddr = BitConverter.ToUInt32(startIp.GetAddressBytes().Reverse().ToArray(), 0);
            uint endAddr = BitConverter.ToUInt32(endIp.GetAddressBytes().Reverse().ToArray(), 0);

            if (startAddr > endAddr)
            {
                // Swap if reversed
                var temp = startAddr;
                startAddr = endAddr;
                endAddr = temp;
            }

            for (uint addr = startAddr; addr <= endAddr; addr++)
            {
                // This reverse undoes the one above, turning the counter back into network-order
                // bytes.
                var ipBytes = BitConverter.GetBytes(addr).Reverse().ToArray();
                ipList.Add(new IPAddress(ipBytes).ToString());
            }

            return ipList;
        }

        /// <summary>
        /// Expands the text box into addresses and starts one thread-pool task per address that
        /// pings and queries it. It awaits them all while the UI stays responsive, then rebinds,
        /// saves and refreshes levels; it is not gated by the license.
        /// </summary>
        private async void button4_Click(object sender, EventArgs e)
        {
            button4.Enabled = false;
            button4.Text = "Scanning...";

            string input = txtIpRange.Text.Trim();
            List<string> ipList = ParseIpRange(input);

            if (ipList.Count == 0)
            {
                MessageBox.Show("Invalid IP range format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                button4.Enabled = true;
                button4.Text = "Scan Printers";
                return;
            }

            int progress = 0;

            progressBar1.Minimum = 0;
            progressBar1.Maximum = ipList.Count;
            progressBar1.Value = 0;

            // Tasks start as ToList enumerates, before the message timer starts. Invoke runs each
            // progress step on the UI thread, so ++progress is never raced, and the bar reaches
            // ipList.Count because ScanIP catches its own errors.
            var tasks = ipList.Select(ip => Task.Run(() =>
            {
                ScanIP(ip);
                Invoke(new Action(() => progressBar1.Value = ++progress));
            })).ToList();

            // 🔁 Start message timer
            lblScanMessage.Text = "Scanning... please hold.";
            currentMessageIndex = 0;
            messageTimer.Start();

            // 🔄 Wait for all scans to finish
            await Task.WhenAll(tasks);

            // ✅ Stop message timer and show completion
            messageTimer.Stop();
            lblScanMessage.Text = "Scan complete! Printers are trembling.";



            dataGridView1.DataSource = null;
            dataGridView1.DataSource = new BindingList<Printer>(Printers);
            button4.Text = "Scan Printers";
            button4.Enabled = true;

            // Saving before CheckPrinters stores the levels found by the scan; CheckPrinters then
            // re-queries every printer synchronously on the UI thread.
            SavePrinters();
            CheckPrinters();
        }


        /// <summary>
        /// Serializes under the lock, then writes printerFile outside it.
        /// </summary>
        private void SavePrinters()
        {
            string json;
            lock (Printers) json = JsonSerializer.Serialize(Printers);
            File.WriteAllText(printerFile, json);
        }

        /// <summary>
        /// Leaves Printers untouched when the file is missing and substitutes an empty list when
        /// the JSON deserializes to null.
        /// </summary>
        private void LoadPrinters()
        {
            if (File.Exists(printerFile))
            {
                string json = File.ReadAllText(printerFile);
                Printers = JsonSerializer.Deserialize<List<Printer>>(json) ?? new List<Printer>();
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. A printer is added only if the ping answers within 100 ms
        /// and at least one toner colour returns a value; any exception is swallowed, so the
        /// caller's progress step still runs.
        /// </summary>
        private void ScanIP(string ip)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    var reply = ping.Send(ip, 100); // 100ms timeout
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        var toner = SnmpHelper.GetTonerPercentages(ip);

                        // A device that answers ping but reports no toner value is skipped and not
                        // added.
                        if (toner != null && toner.Any(kvp => kvp.Value.HasValue))
                        {
                            int black = toner["Black"] ?? -1;
                            int cyan = toner["Cyan"] ?? -1;
                            int magenta = toner["Magenta"] ?? -1;
                            int yellow = toner["Yellow"] ?? -1;

                            int lastLevel = new[] { black, cyan, magenta, yellow }
                                                .Where(l => l >= 0)
                                                .DefaultIfEmpty(-1)
                                                .Min();

                            // ✅ Get MAC, Make, Model
                            var (mac, make, model) = SnmpHelper.GetPrinterInfo(ip);

                            lock (Printers)
                            {
                                // The duplicate check and the add share one lock, so overlapping
                                // ranges or an address already listed add no second entry for that
                                // IP.
                                if (!Printers.Any(p => p.IP == ip))
                                {
                                    Printers.Add(new Printer
                                    {
                                        Name = "Printer @ " + ip,
                                        IP = ip,
                                        BlackLevel = black,
                                        CyanLevel = cyan,
                                        MagentaLevel = magenta,
                                        YellowLevel = yellow,
                                        LastLevel = lastLevel,
                                        MAC = mac,
                                        Make = make,
                                        Model = model
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Ignore scan errors
            }
        }


        /// <summary>
        /// Refits every column to its cell contents whenever a cell's content, such as a Select
        /// checkbox, is clicked.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            dataGridView1.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        /// <summary>
        /// Needs the Pro flag and an active license. Writes a header and one line per printer with
        /// each level followed by %, so an unknown level appears as "-1%".
        /// </summary>
        private void exportTocsvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsProVersion)
            {
                MessageBox.Show("Export to .csv is Pro version only.\nGet your license from CALVOVIA IT info@vendor.example", "License Required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!IsProActive())
            {
                MessageBox.Show("Pro licence required. Please purchase or renew your licence.");
                return;
            }
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "CSV files (*.csv)|*.csv";
                sfd.Title = "Export Printers to CSV";
                sfd.FileName = "printer_export.csv";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    var csv = new System.Text.StringBuilder();
                    csv.AppendLine("Name,IP,Black,Cyan,Magenta,Yellow");
                    lock (Printers)
                    foreach (var printer in Printers)
                    {
                        csv.AppendLine($"{printer.Name},{printer.IP},{printer.BlackLevel}%,{printer.CyanLevel}%,{printer.MagentaLevel}%,{printer.YellowLevel}%");
                    }
                    File.WriteAllText(sfd.FileName, csv.ToString());
                    MessageBox.Show("Export complete!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Needs an active license and the Pro flag before opening the dialog for the SMTP values
        /// that both alert passes read from Settings.
        /// </summary>
        private void sMTPSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsLicenseActive())
            {
                MessageBox.Show("This feature is disabled. Your licence has expired.");
                return;
            }
            if (!IsProVersion)
            {
                MessageBox.Show("SMTP Settings are Pro version only.\nGet your license from CALVOVIA IT info@vendor.example", "License Required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var smtpForm = new SmtpSettingsForm())
            {
                smtpForm.ShowDialog();
            }
        }

        /// <summary>
        /// After OK, ApplyScanInterval restarts timer1 with the saved interval and resets
        /// nextScanTime, so the countdown starts over.
        /// </summary>
        private void settingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsLicenseActive())
            {
                MessageBox.Show("This feature is disabled. Your licence has expired.");
                return;
            }
            if (!IsProVersion)
            {
                MessageBox.Show("Threshold Settings are Pro version only.\nGet your license from CALVOVIA IT info@vendor.example", "License Required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var settingsForm = new AppSettingsForm())
            {
                if (settingsForm.ShowDialog() == DialogResult.OK)
                {
                    ApplyScanInterval();
                    MessageBox.Show("Settings updated and applied.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Shows the time of the next scan and the minutes:seconds remaining; 125 seconds left
        /// gives "(in 02:05)". Once nextScanTime has passed, it shows "Scanning now..." instead.
        /// </summary>
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan timeLeft = nextScanTime - DateTime.Now;

            if (timeLeft.TotalSeconds > 0)
            {
                lblNextScanTime.Text = $"Next scan at: {nextScanTime:HH:mm:ss} (in {(int)timeLeft.TotalMinutes:D2}:{timeLeft.Seconds:D2})";
            }
            else
            {
                lblNextScanTime.Text = "Scanning now...";
            }
        }

        /// <summary>
        /// Reads the interval in minutes from Settings and clamps anything below 1 to 1. It
        /// restarts timer1 so the new period counts from now and sets nextScanTime to match; 15
        /// minutes gives 900000 ms.
        /// </summary>
        public void ApplyScanInterval()
        {
            int minutes = Settings.Default.ScanIntervalMinutes;
            if (minutes < 1) minutes = 1;

            timer1.Stop();
            timer1.Interval = minutes * 60 * 1000;
            timer1.Start();
            nextScanTime = DateTime.Now.AddMilliseconds(timer1.Interval);
        }

        /// <summary>
        /// Produces the same text as CountdownTimer_Tick, from the same nextScanTime.
        /// </summary>
        public void UpdateNextScanLabel()
        {
            TimeSpan timeLeft = nextScanTime - DateTime.Now;
            if (timeLeft.TotalSeconds > 0)
                lblNextScanTime.Text = $"Next scan at: {nextScanTime:HH:mm:ss} (in {(int)timeLeft.TotalMinutes:D2}:{timeLeft.Seconds:D2})";
            else
                lblNextScanTime.Text = "Scanning now...";
        }

        /// <summary>
        /// Restarts the schedule, then writes the label without the "Scanning now..." branch, since
        /// nextScanTime has just moved a full interval ahead.
        /// </summary>
        public void RefreshScanSchedule()
        {
            ApplyScanInterval();
            TimeSpan timeLeft = nextScanTime - DateTime.Now;
            lblNextScanTime.Text = $"Next scan at: {nextScanTime:HH:mm:ss} (in {(int)timeLeft.TotalMinutes:D2}:{timeLeft.Seconds:D2})";
        }

        private void lblNextScanTime_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Label4 clicked!");
        }

        private void txtIpRange_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets Select on each row's bound Printer; Refresh repaints because these changes are made
        /// outside the grid's own editing.
        /// </summary>
        private void btnSelectAllRows_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (row.DataBoundItem is Printer printer)
                    printer.Select = true;
            }
            dataGridView1.Refresh();
        }
        private void btnDeselectallrows_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (row.DataBoundItem is Printer printer)
                    printer.Select = false;
            }
            dataGridView1.Refresh();
        }
        /// <summary>
        /// Copies the chosen file over license.txt beside the executable, then closes this window
        /// and starts a new instance, because LoadLicense runs only from the constructor.
        /// </summary>
        private void btnLoadLicence_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = "Text Files (*.txt)|*.txt";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                File.Copy(ofd.FileName, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt"), true);
                MessageBox.Show("License loaded. Restart the app to apply changes.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Close raises Form1_FormClosing, saving the printer list before the new process
                // reads it.
                this.Close();                // Close current instance
                Process.Start(Application.ExecutablePath); // Restart app
                Application.Exit();
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // UseShellExecute hands the address to the default browser; any failure is shown in a
            // box rather than thrown.
            try
            {
                // Opens the website in the default browser

                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://www.vendor.example",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open the website: " + ex.Message);
            }

        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Escapes subject and body with Uri.EscapeDataString so spaces and line breaks survive in
        /// the mailto query, then opens it through the shell's default mail handler.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            string subject = Uri.EscapeDataString("Licence quote");
            string body = Uri.EscapeDataString(
                "Hello,\n\n" +
                "Please can you quote me for Print Monitor Pro licence.\n\n" +
                "Thanks."
            );
            string mailto = $"mailto:info@vendor.example?subject={subject}&body={body}";

            try
            {
                // Launch default mail client
                Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open email client: " + ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Requires LicenseValid and daysRemaining above zero; both are computed once at startup,
        /// so an open window keeps its answer past the expiry moment.
        /// </summary>
        private bool IsLicenseActive()
        {
            return LicenseValid && daysRemaining > 0;
        }

        /// <summary>
        /// Pro features need both an active license and the Pro flag.
        /// </summary>
        private bool IsProActive()
        {
            return IsLicenseActive() && IsProVersion;
        }

        /// <summary>
        /// Adds the entered printer to Printers without the license check, grid rebind or save that
        /// button1_Click performs.
        /// </summary>
        private void btnAddPrinter_Click(object sender, EventArgs e)
        {
            using (var f = new AddPrinterForm())
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    Printers.Add(new Printer { Name = f.PrinterName, IP = f.PrinterIP });
                }
            }
        }

    }
}
