/*
 * Edits the per-user mail settings held in Settings.Default. The constructor builds the controls,
 * then copies stored values into them, and Load hooks live validation that enables the Test
 * button. Save checks the fields, writes them, can send a test through EmailHelper, then persists
 * and closes. Test sends straight from the unsaved text boxes, and Delete blanks both the boxes
 * and the stored values and persists at once.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Mail;

namespace PrinterTonerMonitor
{
    public class SmtpSettingsForm : Form
    {
        private IContainer components = null;
        private TextBox txtServer;
        private TextBox txtPort;
        private TextBox txtUser;
        private TextBox txtPass;
        private TextBox txtFrom;
        private TextBox txtTo;
        private CheckBox chkShowPassword;
        private Button btnSave;
        private Label lblServer;
        private Label lblPort;
        private Label lblUser;
        private Label lblPass;
        private Label lblFrom;
        private Label lblTo;
        private Button btnTest;
        private CheckBox chkSsl;
        private CheckBox chkSendTest;
        private Button btnClear;

        public SmtpSettingsForm()
        {
            // InitializeComponent must run first, because LoadSettings writes into text boxes that
            // are null until it creates them.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// The stored UseSSL (default false) overrides the designer's checked default for chkSsl.
        /// No TextChanged handlers are attached yet, so ValidateForm does not run here.
        /// </summary>
        private void LoadSettings()
        {
            txtServer.Text = Settings.Default.SmtpServer;
            txtPort.Text = Settings.Default.SMTPPort.ToString();
            txtUser.Text = Settings.Default.SMTPUser;
            txtPass.Text = Settings.Default.SMTPPass;
            txtFrom.Text = Settings.Default.EmailFrom;
            txtTo.Text = Settings.Default.EmailTo;
            chkSsl.Checked = Settings.Default.UseSSL;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Unlike ValidateForm, Save also requires username and password, and any blank field
            // stops the save with nothing stored.
            if (string.IsNullOrWhiteSpace(txtServer.Text) ||
                string.IsNullOrWhiteSpace(txtPort.Text) ||
                string.IsNullOrWhiteSpace(txtUser.Text) ||
                string.IsNullOrWhiteSpace(txtPass.Text) ||
                string.IsNullOrWhiteSpace(txtFrom.Text) ||
                string.IsNullOrWhiteSpace(txtTo.Text))
            {
                MessageBox.Show("Please fill in all SMTP fields. You need this for it to work",
                    "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // int.TryParse accepts surrounding whitespace, so " 587 " yields 587.
            if (!int.TryParse(txtPort.Text, out int port))
            {
                MessageBox.Show("SMTP port must be a valid number. Make sure its the correct Port for your email server!",
                    "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // These assignments change only the in-memory settings, and nothing reaches disk until
            // Save below. Text is stored untrimmed.
            Settings.Default.SmtpServer = txtServer.Text;
            Settings.Default.SMTPPort = port;
            Settings.Default.SMTPUser = txtUser.Text;
            Settings.Default.SMTPPass = txtPass.Text;
            Settings.Default.EmailFrom = txtFrom.Text;
            Settings.Default.EmailTo = txtTo.Text;
            Settings.Default.UseSSL = chkSsl.Checked;

            if (chkSendTest.Checked)
            {
                try
                {
                    // The port is parsed again here, and this cannot throw because TryParse above
                    // already succeeded on the same text.
                    EmailHelper.SendAlert(
                        server: txtServer.Text,
                        port: int.Parse(txtPort.Text),
                        username: txtUser.Text,
                        password: txtPass.Text,
                        from: txtFrom.Text,
                        to: txtTo.Text,
                        subject: "SMTP Test Email",
                        body: "This is a test email from CALVOVIA Printer Management App"
                    );

                    MessageBox.Show("Test email sent!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // A failed test is reported but does not stop the save: execution falls
                    // through to Settings.Default.Save and Close either way.
                    MessageBox.Show("Test email failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }


            Settings.Default.Save();
            MessageBox.Show("SMTP settings saved.");
            this.Close();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                string smtpServer = txtServer.Text;
                // Reads the unsaved text boxes. A blank or non-numeric port falls back to 587, so
                // "abc" sends on 587.
                int port = int.TryParse(txtPort.Text, out var p) ? p : 587;
                string username = txtUser.Text;
                string password = txtPass.Text;
                string from = txtFrom.Text;
                string to = txtTo.Text;

                // Timeout is in milliseconds, so 20000 gives 20 seconds. Send below is synchronous
                // on the UI thread, so the dialog is unresponsive until it finishes or times out.
                using var smtp = new SmtpClient(smtpServer, port)
                {
                    Credentials = new NetworkCredential(username, password),
                    EnableSsl = chkSsl.Checked,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Timeout = 20000
                };

                // The MailMessage constructor throws on a malformed address, and that lands in the
                // catch below with the other send failures.
                using var mail = new MailMessage(from, to)
                {
                    Subject = "Test Email from CALVOVIA App",
                    Body = "This is a test email. If you're reading this, SMTP works."
                };

                smtp.Send(mail);

                MessageBox.Show("Test email sent successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Test email failed:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void chkShowPassword_CheckedChanged(object sender, EventArgs e)
        {
            // Checked shows the password in plain text, and unchecked masks it again.
            txtPass.UseSystemPasswordChar = !chkShowPassword.Checked;
        }

        private void SmtpSettingsForm_Load(object sender, EventArgs e)
        {
            // Live validation to enable Test
            txtServer.TextChanged += ValidateForm;
            // Only server, port, from and to are watched, so username and password are not needed
            // to enable Test.
            txtPort.TextChanged += ValidateForm;
            txtFrom.TextChanged += ValidateForm;
            txtTo.TextChanged += ValidateForm;

            // This initial pass is needed because the constructor already filled the boxes before
            // these handlers existed, so no TextChanged fired for that text.
            ValidateForm(null, null);
        }

        private void ValidateForm(object sender, EventArgs e)
        {
            // Checks only for non-blank text. The port is not parsed here, and btnTest_Click
            // covers that with its 587 fallback.
            bool valid = !string.IsNullOrWhiteSpace(txtServer.Text)
                      && !string.IsNullOrWhiteSpace(txtPort.Text)
                      && !string.IsNullOrWhiteSpace(txtFrom.Text)
                      && !string.IsNullOrWhiteSpace(txtTo.Text);

            btnTest.Enabled = valid;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            var confirm = MessageBox.Show("Are you sure you want to clear all SMTP settings? This cannot be undone. You might never recover from this, only joking you just have to enter all the details again :-)",
                                          "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes)
                return;

            // Clear UI fields
            txtServer.Text = "";
            // Each blank assignment fires TextChanged, so ValidateForm disables Test once the
            // server box is empty.
            txtPort.Text = "";
            txtUser.Text = "";
            txtPass.Text = "";
            txtFrom.Text = "";
            txtTo.Text = "";
            chkSendTest.Checked = false;
            chkShowPassword.Checked = false;

            // Clear user settings
            Settings.Default.SmtpServer = "";
            // The stored port becomes 25, so reopening the dialog shows 25 rather than a blank
            // port. UseSSL and chkSsl are left unchanged.
            Settings.Default.SMTPPort = 25;
            Settings.Default.SMTPUser = "";
            Settings.Default.SMTPPass = "";
            Settings.Default.EmailFrom = "";
            Settings.Default.EmailTo = "";
            // Persists immediately while the dialog stays open. Pressing Save afterwards fails
            // validation because the boxes are blank.
            Settings.Default.Save();

            MessageBox.Show("Your Wish Is my command-SMTP settings cleared.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
        /// Lays out the controls and wires the Save, Test, Delete, show-password and Load handlers.
        /// chkSsl starts checked here, but LoadSettings replaces that with the stored value.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SmtpSettingsForm));
            txtServer = new TextBox();
            txtPort = new TextBox();
            txtUser = new TextBox();
            txtPass = new TextBox();
            txtFrom = new TextBox();
            txtTo = new TextBox();
            btnSave = new Button();
            lblServer = new Label();
            lblPort = new Label();
            lblUser = new Label();
            lblPass = new Label();
            lblFrom = new Label();
            lblTo = new Label();
            btnTest = new Button();
            chkSsl = new CheckBox();
            chkSendTest = new CheckBox();
            chkShowPassword = new CheckBox();
            btnClear = new Button();
            SuspendLayout();
            // 
            // txtServer
            // 
            txtServer.Location = new Point(150, 15);
            txtServer.Name = "txtServer";
            txtServer.Size = new Size(300, 27);
            txtServer.TabIndex = 0;
            // 
            // txtPort
            // 
            txtPort.Location = new Point(150, 55);
            txtPort.Name = "txtPort";
            txtPort.Size = new Size(100, 27);
            txtPort.TabIndex = 1;
            // 
            // txtUser
            // 
            txtUser.Location = new Point(150, 95);
            txtUser.Name = "txtUser";
            txtUser.Size = new Size(300, 27);
            txtUser.TabIndex = 2;
            // 
            // txtPass
            // 
            txtPass.Location = new Point(150, 135);
            txtPass.Name = "txtPass";
            txtPass.Size = new Size(300, 27);
            txtPass.TabIndex = 3;
            txtPass.UseSystemPasswordChar = true;
            // 
            // txtFrom
            // 
            txtFrom.Location = new Point(150, 175);
            txtFrom.Name = "txtFrom";
            txtFrom.Size = new Size(300, 27);
            txtFrom.TabIndex = 4;
            // 
            // txtTo
            // 
            txtTo.Location = new Point(150, 215);
            txtTo.Name = "txtTo";
            txtTo.Size = new Size(300, 27);
            txtTo.TabIndex = 5;
            // 
            // btnSave
            // 
            btnSave.BackColor = Color.DodgerBlue;
            btnSave.Location = new Point(20, 248);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.TabIndex = 6;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += btnSave_Click;
            // 
            // lblServer
            // 
            lblServer.Location = new Point(20, 18);
            lblServer.Name = "lblServer";
            lblServer.Size = new Size(100, 23);
            lblServer.TabIndex = 7;
            lblServer.Text = "SMTP Server:";
            // 
            // lblPort
            // 
            lblPort.Location = new Point(20, 58);
            lblPort.Name = "lblPort";
            lblPort.Size = new Size(100, 23);
            lblPort.TabIndex = 8;
            lblPort.Text = "Port:";
            // 
            // lblUser
            // 
            lblUser.Location = new Point(20, 98);
            lblUser.Name = "lblUser";
            lblUser.Size = new Size(100, 23);
            lblUser.TabIndex = 9;
            lblUser.Text = "Username:";
            // 
            // lblPass
            // 
            lblPass.Location = new Point(20, 138);
            lblPass.Name = "lblPass";
            lblPass.Size = new Size(100, 23);
            lblPass.TabIndex = 10;
            lblPass.Text = "Password:";
            // 
            // lblFrom
            // 
            lblFrom.Location = new Point(20, 178);
            lblFrom.Name = "lblFrom";
            lblFrom.Size = new Size(100, 23);
            lblFrom.TabIndex = 11;
            lblFrom.Text = "From Email:";
            // 
            // lblTo
            // 
            lblTo.Location = new Point(20, 218);
            lblTo.Name = "lblTo";
            lblTo.Size = new Size(100, 23);
            lblTo.TabIndex = 12;
            lblTo.Text = "To Email:";
            // 
            // btnTest
            // 
            btnTest.BackColor = Color.DodgerBlue;
            btnTest.Location = new Point(150, 248);
            btnTest.Name = "btnTest";
            btnTest.Size = new Size(130, 30);
            btnTest.TabIndex = 13;
            btnTest.Text = "Test Email";
            btnTest.UseVisualStyleBackColor = false;
            btnTest.Click += btnTest_Click;
            // 
            // chkSsl
            // 
            chkSsl.Checked = true;
            chkSsl.CheckState = CheckState.Checked;
            chkSsl.Location = new Point(281, 58);
            chkSsl.Name = "chkSsl";
            chkSsl.Size = new Size(150, 24);
            chkSsl.TabIndex = 14;
            chkSsl.Text = "Use SSL/TLS";
            // 
            // chkSendTest
            // 
            chkSendTest.Location = new Point(20, 284);
            chkSendTest.Name = "chkSendTest";
            chkSendTest.Size = new Size(190, 24);
            chkSendTest.TabIndex = 15;
            chkSendTest.Text = "Send test email on save";
            // 
            // chkShowPassword
            // 
            chkShowPassword.Location = new Point(456, 138);
            chkShowPassword.Name = "chkShowPassword";
            chkShowPassword.Size = new Size(69, 24);
            chkShowPassword.TabIndex = 16;
            chkShowPassword.Text = "Show Password";
            chkShowPassword.CheckedChanged += chkShowPassword_CheckedChanged;
            // 
            // btnClear
            // 
            btnClear.BackColor = Color.DodgerBlue;
            btnClear.Location = new Point(316, 248);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(134, 30);
            btnClear.TabIndex = 17;
            btnClear.Text = "Delete settings";
            btnClear.UseVisualStyleBackColor = false;
            btnClear.Click += btnClear_Click;
            // 
            // SmtpSettingsForm
            // 
            BackColor = Color.DeepSkyBlue;
            ClientSize = new Size(530, 315);
            Controls.Add(btnClear);
            Controls.Add(txtServer);
            Controls.Add(txtPort);
            Controls.Add(txtUser);
            Controls.Add(txtPass);
            Controls.Add(txtFrom);
            Controls.Add(txtTo);
            Controls.Add(btnSave);
            Controls.Add(lblServer);
            Controls.Add(lblPort);
            Controls.Add(lblUser);
            Controls.Add(lblPass);
            Controls.Add(lblFrom);
            Controls.Add(lblTo);
            Controls.Add(btnTest);
            Controls.Add(chkSsl);
            Controls.Add(chkSendTest);
            Controls.Add(chkShowPassword);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "SmtpSettingsForm";
            Text = "SMTP Settings";
            Load += SmtpSettingsForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
