/*
 * Edits the low-toner threshold and the scan interval held in Settings.Default. Save stores and
 * persists both and closes with DialogResult.OK, on which Form1 applies the interval; Cancel
 * closes and changes nothing.
 */
namespace PrinterTonerMonitor
{
    public class AppSettingsForm : Form
    {
        private NumericUpDown numThreshold;
        private NumericUpDown numInterval;
        private Label lblThreshold;
        private Label lblInterval;
        private Button btnSave;
        private Button btnCancel;

        public AppSettingsForm()
        {
            InitializeComponent();
            // Set after InitializeComponent, which creates the controls and their limits; a stored
            // value outside them (threshold over 100, interval outside 1 to 1440) makes
            // NumericUpDown throw ArgumentOutOfRangeException.
            numThreshold.Value = Settings.Default.LowTonerThreshold;
            numInterval.Value = Settings.Default.ScanIntervalMinutes;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Settings.Default.LowTonerThreshold = (int)numThreshold.Value;
            Settings.Default.ScanIntervalMinutes = (int)numInterval.Value;
            // Written to disk before the result is set, so a caller that sees OK can read the new
            // values from Settings.Default.
            Settings.Default.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Lays out the controls and wires Save. Cancel carries DialogResult.Cancel, so a click
        /// closes the dialog with it.
        /// </summary>
        private void InitializeComponent()
        {
            numThreshold = new NumericUpDown();
            numInterval = new NumericUpDown();
            lblThreshold = new Label();
            lblInterval = new Label();
            btnSave = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblThreshold
            // 
            lblThreshold.Location = new Point(20, 18);
            lblThreshold.Name = "lblThreshold";
            lblThreshold.Size = new Size(200, 23);
            lblThreshold.Text = "Low toner threshold (%):";
            // 
            // numThreshold
            // 
            numThreshold.Location = new Point(230, 15);
            numThreshold.Maximum = 100;
            numThreshold.Name = "numThreshold";
            numThreshold.Size = new Size(100, 27);
            numThreshold.TabIndex = 0;
            // 
            // lblInterval
            // 
            lblInterval.Location = new Point(20, 58);
            lblInterval.Name = "lblInterval";
            lblInterval.Size = new Size(200, 23);
            lblInterval.Text = "Scan interval (minutes):";
            // 
            // numInterval
            // 
            numInterval.Location = new Point(230, 55);
            numInterval.Maximum = 1440;
            numInterval.Minimum = 1;
            numInterval.Name = "numInterval";
            numInterval.Size = new Size(100, 27);
            numInterval.TabIndex = 1;
            // 
            // btnSave
            // 
            btnSave.BackColor = Color.DodgerBlue;
            btnSave.Location = new Point(20, 95);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += btnSave_Click;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.DodgerBlue;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(230, 95);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // AppSettingsForm
            // 
            BackColor = Color.DeepSkyBlue;
            CancelButton = btnCancel;
            ClientSize = new Size(350, 140);
            Controls.Add(lblThreshold);
            Controls.Add(numThreshold);
            Controls.Add(lblInterval);
            Controls.Add(numInterval);
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            Name = "AppSettingsForm";
            Text = "Settings";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
