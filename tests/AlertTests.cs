/*
 * Tests the toner alert emails and the SMTP settings dialog against a netDumbster SMTP server
 * started for each test instance on a port found free. UseServer, or the dialog itself, points
 * Settings.Default at that server. Subjects reads back what it received, sorted so that sending
 * order does not matter. Dispose stops the server before the base class cleans up. The
 * failing-server test instead aims at a second free port on which no server was started.
 */
using System.Net;
using System.Net.Sockets;
using netDumbster.smtp;
using PrinterTonerMonitor;

public class AlertTests : ProgramTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server; the chosen port
    /// is read back through smtp.Configuration.Port.
    /// </summary>
    private readonly SimpleSmtpServer smtp = SimpleSmtpServer.Start(FreePort());

    public override void Dispose()
    {
        smtp.Stop();
        base.Dispose();
    }

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port; the listener is stopped so the port
    /// is free again when returned.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void UseServer(int port)
    {
        Settings.Default.SmtpServer = "127.0.0.1";
        Settings.Default.SMTPPort = port;
        Settings.Default.EmailFrom = "monitor@example.test";
        Settings.Default.EmailTo = "admin@example.test";
    }

    private string[] Subjects() => smtp.ReceivedEmail.Select(m => m.Headers["Subject"]).OrderBy(s => s).ToArray();

    private static void Text(Form dialog, string box, string text) => Ui.Get<TextBox>(dialog, box).Text = text;

    private static void OpenSmtpSettings(Form1 form, Action<Form> handler) =>
        Ui.WithDialog(handler, () => Ui.Get<ToolStripMenuItem>(form, "sMTPSettingsToolStripMenuItem").PerformClick());

    [Fact]
    public void LowTonerAlertsFromCheckNowAndScheduledCheck()
    {
        Save(new Printer { Name = "Front desk", IP = PrinterA }, new Printer { Name = "Back office", IP = PrinterB });
        UseServer(smtp.Configuration.Port);
        var form = Start(pro: false);
        var expected = new[] { "Low Toner Alert: Front desk", "Toner Alert: Front desk" };

        // Cleared before each round, so the scheduled round must send both alerts again by itself
        // rather than pass on the first round's mail.
        smtp.ClearReceivedEmail();
        Ui.Click(form, "button3");
        Assert.Equal(expected, Subjects());
        // The detailed alert lists only the low colour: Cyan at 15% appears and Black does not.
        string body = smtp.ReceivedEmail.Single(m => m.Headers["Subject"] == expected[1]).MessageParts[0].BodyData;
        Assert.Contains("- Cyan: 15%", body);
        Assert.DoesNotContain("Black", body);

        smtp.ClearReceivedEmail();
        Tick(form);
        Assert.Equal(expected, Subjects());
    }

    [Fact]
    public void FailingServerIsReportedAndCheckCompletes()
    {
        Save(new Printer { Name = "Front desk", IP = PrinterA }, new Printer { Name = "Back office", IP = PrinterB });
        UseServer(FreePort());
        var form = Start(pro: false);
        try
        {
            // Changed in try and put back in finally, so later tests see the printer as before
            // even when an assertion fails.
            SetLevel(PrinterB, 1, 300);
            Ui.Click(form, "button3");
            // Both failures must be shown, the per-email message and the final alert message, and
            // the check must still finish, since the second row's Black level is updated.
            Assert.Contains(Messages(), m => m.StartsWith("Email failed: "));
            Assert.StartsWith("Failed to send toner alert: ", Messages().Last());
            Assert.Equal(30, Rows(form)[1].BlackLevel);
        }
        finally
        {
            SetLevel(PrinterB, 1, 450);
        }
    }

    [Fact]
    public void SmtpSettingsValidateStoreAndPersist()
    {
        Settings.Default.SmtpServer = "old.example.test";
        Settings.Default.SMTPUser = "olduser";
        var form = Start(pro: true);

        OpenSmtpSettings(form, dialog =>
        {
            Assert.Equal("old.example.test", Ui.Get<TextBox>(dialog, "txtServer").Text);
            Ui.Click(dialog, "btnSave");
            // A save with empty fields is refused, and the stored user stays as it was.
            Assert.StartsWith("Please fill in all SMTP fields.", Messages().Last());
            Assert.Equal("olduser", Settings.Default.SMTPUser);

            Text(dialog, "txtServer", "127.0.0.1");
            Text(dialog, "txtPort", "abc");
            Text(dialog, "txtUser", "user");
            Text(dialog, "txtPass", "secret");
            Text(dialog, "txtFrom", "monitor@example.test");
            Text(dialog, "txtTo", "admin@example.test");
            Ui.Click(dialog, "btnSave");
            Assert.StartsWith("SMTP port must be a valid number.", Messages().Last());
            Assert.Equal("olduser", Settings.Default.SMTPUser);

            Text(dialog, "txtPort", smtp.Configuration.Port.ToString());
            Ui.Get<CheckBox>(dialog, "chkSsl").Checked = false;
            Ui.Get<CheckBox>(dialog, "chkSendTest").Checked = true;
            // A valid save with the test box ticked sends exactly one test mail and then reports
            // the save.
            Ui.Click(dialog, "btnSave");
        });

        Assert.Equal(new[] { "SMTP Test Email" }, Subjects());
        Assert.Equal("SMTP settings saved.", Messages().Last());
        // Reload rereads the settings from disk, so the comparison shows they were persisted
        // rather than just held in memory.
        Settings.Default.Reload();
        Assert.Equal(("127.0.0.1", smtp.Configuration.Port, "user"), (Settings.Default.SmtpServer, Settings.Default.SMTPPort, Settings.Default.SMTPUser));
        OpenSmtpSettings(form, dialog => Assert.Equal(("admin@example.test", "secret"), (Ui.Get<TextBox>(dialog, "txtTo").Text, Ui.Get<TextBox>(dialog, "txtPass").Text)));
        // The reopened dialog still shows the password, yet every user.config under XDG_DATA_HOME
        // must contain the server and never the password text.
        string stored = string.Concat(Directory.GetFiles(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "user.config", SearchOption.AllDirectories).Select(File.ReadAllText));
        Assert.Contains("127.0.0.1", stored);
        Assert.DoesNotContain("secret", stored);
    }

    [Fact]
    public void SmtpSettingsTestButtonShowPasswordAndDelete()
    {
        Settings.Default.SmtpServer = "stored.example.test";
        var form = Start(pro: true);

        OpenSmtpSettings(form, dialog =>
        {
            var test = Ui.Get<Button>(dialog, "btnTest");
            Text(dialog, "txtServer", "");
            // Clearing the server disables Test; filling in server, port, sender and recipient
            // enables it again.
            Assert.False(test.Enabled);
            Text(dialog, "txtServer", "127.0.0.1");
            Text(dialog, "txtPort", smtp.Configuration.Port.ToString());
            Text(dialog, "txtFrom", "monitor@example.test");
            Text(dialog, "txtTo", "admin@example.test");
            Ui.Get<CheckBox>(dialog, "chkSsl").Checked = false;
            Assert.True(test.Enabled);
            test.PerformClick();
            Assert.Equal(new[] { "Test Email from CALVOVIA App" }, Subjects());
            // Test sends with the values in the boxes without storing them: the stored server is
            // still the old one.
            Assert.Equal("stored.example.test", Settings.Default.SmtpServer);

            Ui.Get<CheckBox>(dialog, "chkShowPassword").Checked = true;
            Assert.False(Ui.Get<TextBox>(dialog, "txtPass").UseSystemPasswordChar);

            Ui.Click(dialog, "btnClear");
            // The confirmation is the second-to-last message, so one more message follows it; the
            // boxes are empty afterwards.
            Assert.StartsWith("Are you sure you want to clear all SMTP settings?", Messages()[Messages().Length - 2]);
            Assert.Equal("", Ui.Get<TextBox>(dialog, "txtServer").Text);
        });

        Settings.Default.Reload();
        Assert.Equal(("", 25), (Settings.Default.SmtpServer, Settings.Default.SMTPPort));
    }
}
