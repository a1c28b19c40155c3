/*
 * Asks for a printer's name and IP address. OK closes with DialogResult.OK, and the caller reads
 * PrinterName and PrinterIP; Cancel closes with DialogResult.Cancel.
 */
namespace PrinterTonerMonitor
{
    public class AddPrinterForm : Form
    {
        private TextBox txtName;
        private TextBox txtIP;
        private Label lblName;
        private Label lblIP;
        private Button btnOK;
        private Button btnCancel;

        public AddPrinterForm()
        {
            // Creates the text boxes that both properties read, so it must run before either
            // property is used.
            InitializeComponent();
        }

        /// <summary>
        /// Trimmed on each read; nothing here checks the text, so an empty name or an invalid IP
        /// reaches the caller as typed.
        /// </summary>
        public string PrinterName => txtName.Text.Trim();

        public string PrinterIP => txtIP.Text.Trim();

        /// <summary>
        /// Lays out the controls. The buttons carry their DialogResult, so a click closes the
        /// dialog with it.
        /// </summary>
        private void InitializeComponent()
        {
            txtName = new TextBox();
            txtIP = new TextBox();
            lblName = new Label();
            lblIP = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblName
            // 
            lblName.Location = new Point(20, 18);
            lblName.Name = "lblName";
            lblName.Size = new Size(100, 23);
            lblName.Text = "Printer Name:";
            // 
            // txtName
            // 
            txtName.Location = new Point(130, 15);
            txtName.Name = "txtName";
            txtName.Size = new Size(250, 27);
            txtName.TabIndex = 0;
            // 
            // lblIP
            // 
            lblIP.Location = new Point(20, 58);
            lblIP.Name = "lblIP";
            lblIP.Size = new Size(100, 23);
            lblIP.Text = "IP Address:";
            // 
            // txtIP
            // 
            txtIP.Location = new Point(130, 55);
            txtIP.Name = "txtIP";
            txtIP.Size = new Size(250, 27);
            txtIP.TabIndex = 1;
            // 
            // btnOK
            // 
            btnOK.BackColor = Color.DodgerBlue;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(130, 95);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(100, 30);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = false;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.DodgerBlue;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(280, 95);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // AddPrinterForm
            // 
            AcceptButton = btnOK;
            BackColor = Color.DeepSkyBlue;
            CancelButton = btnCancel;
            ClientSize = new Size(400, 140);
            Controls.Add(lblName);
            Controls.Add(txtName);
            Controls.Add(lblIP);
            Controls.Add(txtIP);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Name = "AddPrinterForm";
            Text = "Add Printer";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
