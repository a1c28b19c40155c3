/*
 * Test helper: each test starts in an empty working directory (where printers.json lives), with
 * no license.txt beside the program, the stored settings at their defaults, and no message
 * recorded. Windows it starts are closed at the end.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using PrinterTonerMonitor;

public abstract class ProgramTest : IDisposable
{
    protected const string PrinterA = "192.0.2.10", PrinterB = "192.0.2.11", Silent = "192.0.2.12", PrinterC = "10.10.12.10";
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    protected static readonly string LicencePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt");
    private readonly List<Form> forms = new List<Form>();

    protected ProgramTest()
    {
        Directory.CreateDirectory(Dir);
        Environment.CurrentDirectory = Dir;
        File.Delete(LicencePath);
        var settings = Settings.Default;
        settings.SmtpServer = settings.SMTPUser = settings.SMTPPass = settings.EmailFrom = settings.EmailTo = "";
        settings.SMTPPort = 587;
        settings.UseSSL = false;
        settings.LowTonerThreshold = 25;
        settings.ScanIntervalMinutes = 30;
        lock (Ui.Messages)
            Ui.Messages.Clear();
    }

    protected static string[] Messages()
    {
        lock (Ui.Messages)
            return Ui.Messages.ToArray();
    }

    protected static void Save(params Printer[] printers) =>
        File.WriteAllText("printers.json", JsonSerializer.Serialize(printers));

    protected static List<Printer> Saved() =>
        JsonSerializer.Deserialize<List<Printer>>(File.ReadAllText("printers.json"));

    /// <summary>Creates and shows Form1 as Program.Main does; pro sets the licence fields as a valid licence would.</summary>
    protected Form1 Start(bool? pro = null)
    {
        var form = Ui.Run(() => new Form1());
        forms.Add(form);
        if (pro != null)
        {
            Ui.Set(form, "LicenseValid", true);
            Ui.Set(form, "daysRemaining", 30);
            Ui.Set(form, "IsProVersion", pro.Value);
        }
        Ui.Run(form.Show);
        return form;
    }

    /// <summary>Fires timer1 as its interval running out would, through the handler the program registered.</summary>
    protected static void Tick(Form1 form) => Ui.Run(() =>
        typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Ui.Get<System.Windows.Forms.Timer>(form, "timer1"), new object[] { EventArgs.Empty }));

    protected static DataGridView Grid(Form1 form) => Ui.Get<DataGridView>(form, "dataGridView1");

    protected static List<Printer> Rows(Form1 form) =>
        Ui.Run(() => Grid(form).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (Printer)r.DataBoundItem).ToList());

    /// <summary>Changes a supply's level on a stand-in printer (row 1 Black, 2 Cyan, 3 Magenta, 4 Yellow).</summary>
    protected static void SetLevel(string ip, int supply, int level)
    {
        var set = Process.Start(new ProcessStartInfo("snmpset",
            $"-v2c -c private {ip} 1.3.6.1.2.1.43.11.1.1.9.1.{supply} i {level}") { UseShellExecute = false, RedirectStandardOutput = true });
        set.WaitForExit();
        Assert.Equal(0, set.ExitCode);
    }

    public virtual void Dispose()
    {
        Assert.DoesNotContain(Messages(), m => m.StartsWith("Unhandled: "));
        foreach (var form in forms)
            Ui.Run(() => { if (!form.IsDisposed) form.Close(); });
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(Dir, true);
        File.Delete(LicencePath);
    }
}
