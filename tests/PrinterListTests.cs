/*
 * Tests the printer list through Form1: adding a printer by hand, keeping the list across a
 * restart, removing ticked rows, ticking or clearing all rows, the settings dialog, CSV export and
 * the refusals shown without a licence. Results are read from grid rows, the saved list, shown
 * messages and settings reloaded from disk.
 */
using PrinterTonerMonitor;

public class PrinterListTests : ProgramTest
{
    /// <summary>
    /// Fills both boxes of the Add Printer dialog and confirms with OK, so PrinterName and
    /// PrinterIP carry the given values.
    /// </summary>
    private static void AddByHand(Form1 form, string name, string ip) => Ui.WithDialog(dialog =>
    {
        Ui.Get<TextBox>(dialog, "txtName").Text = name;
        Ui.Get<TextBox>(dialog, "txtIP").Text = ip;
        Ui.Click(dialog, "btnOK");
    }, () => Ui.Get<Button>(form, "button1").PerformClick());

    private static void Menu(Form1 form, string item) => Ui.Get<ToolStripMenuItem>(form, item).PerformClick();

    [Fact]
    public void AddPrinterByHandIsCheckedAtOnce()
    {
        var form = Start(pro: false);
        AddByHand(form, "Manual", PrinterB);
        var printer = Assert.Single(Rows(form));
        // A level is present right after adding, so the new printer is checked without pressing
        // Check Now.
        Assert.Equal(("Manual", PrinterB, 45), (printer.Name, printer.IP, printer.BlackLevel));
    }

    [Fact]
    public void ClosingSavesPrintersForTheNextStart()
    {
        var form = Start(pro: false);
        AddByHand(form, "Manual", "10.1.2.3");
        Ui.Run(form.Close);
        // Closing the form writes the list, and a fresh Start shows it again.
        Assert.Equal("Manual", Assert.Single(Saved()).Name);
        Assert.Equal("Manual", Assert.Single(Rows(Start())).Name);
    }

    [Fact]
    public void RemoveTickedPrinters()
    {
        Save(new Printer { Name = "Keep", IP = "10.0.0.1" }, new Printer { Name = "Drop", IP = "10.0.0.2" });
        var form = Start();
        Ui.Click(form, "button2");
        // With nothing ticked, the remove button only warns.
        Assert.Equal("Tick the checkbox for one or more printers to remove.", Messages().Last());
        Assert.Equal(2, Rows(form).Count);

        // Ticking the second row removes just that printer, from the grid and from the saved list.
        Ui.Run(() => Grid(form).Rows[1].Cells["Select"].Value = true);
        Ui.Click(form, "button2");
        Assert.Equal("Keep", Assert.Single(Rows(form)).Name);
        Assert.Equal("Keep", Assert.Single(Saved()).Name);
    }

    [Fact]
    public void SelectAllThenDeselectAll()
    {
        Save(new Printer { Name = "One", IP = "10.0.0.1" }, new Printer { Name = "Two", IP = "10.0.0.2" });
        var form = Start();
        Ui.Click(form, "btnSelectAllRows");
        Assert.All(Rows(form), p => Assert.True(p.Select));
        Ui.Click(form, "btnDeselectallrows");
        Assert.All(Rows(form), p => Assert.False(p.Select));
    }

    [Fact]
    public void SettingsStoreThresholdAndInterval()
    {
        var form = Start(pro: true);
        Ui.WithDialog(dialog =>
        {
            Ui.Get<NumericUpDown>(dialog, "numThreshold").Value = 10;
            Ui.Get<NumericUpDown>(dialog, "numInterval").Value = 5;
            Ui.Click(dialog, "btnSave");
        }, () => Menu(form, "settingToolStripMenuItem"));

        Assert.Equal("Settings updated and applied.", Messages().Last());
        Settings.Default.Reload();
        Assert.Equal((10, 5), (Settings.Default.LowTonerThreshold, Settings.Default.ScanIntervalMinutes));
        // Five minutes become a timer interval of 300000 ms, and the countdown restarts just under
        // five minutes.
        Assert.Equal(5 * 60 * 1000, Ui.Run(() => Ui.Get<System.Windows.Forms.Timer>(form, "timer1").Interval));
        Ui.WaitFor(() => Ui.Get<Label>(form, "lblNextScanTime").Text.Contains("(in 04:"));
    }

    [Fact]
    public void ExportWritesOneLinePerPrinter()
    {
        Save(new Printer { Name = "A", IP = PrinterA }, new Printer { Name = "B", IP = PrinterB });
        var form = Start(pro: true);
        string file = Path.Combine(Dir, "export.csv");
        Ui.WithDialog(dialog =>
        {
            var save = Ui.Get<CommonDialog>(dialog, "owner");
            Ui.Get<ComboBox>(save, "fileNameComboBox").Text = file;
            Ui.Get<Button>(save, "openSaveButton").PerformClick();
        }, () => Menu(form, "exportTocsvToolStripMenuItem"));

        Assert.Equal("Export complete!", Messages().Last());
        // Levels are written with a percent sign, so an unread level shows as -1%.
        Assert.Equal(new[] { "Name,IP,Black,Cyan,Magenta,Yellow", "A,192.0.2.10,80%,15%,60%,-1%", "B,192.0.2.11,45%,-1%,-1%,-1%" },
            File.ReadAllLines(file));
    }

    [Fact]
    public void LicensedFeaturesRefuseWithoutLicence()
    {
        const string expired = "This feature is disabled. Your licence has expired.";
        var form = Start();
        // With Start's defaults, Add and Check Now refuse with the licence message, and so do both
        // settings menu items; export gives its own message, and no row is added.
        foreach (var button in new[] { "button1", "button3" })
        {
            Ui.Click(form, button);
            Assert.Equal(expired, Messages().Last());
        }
        foreach (var item in new[] { "sMTPSettingsToolStripMenuItem", "settingToolStripMenuItem" })
        {
            Ui.Run(() => Menu(form, item));
            Assert.Equal(expired, Messages().Last());
        }
        Ui.Run(() => Menu(form, "exportTocsvToolStripMenuItem"));
        Assert.StartsWith("Export to .csv is Pro version only.", Messages().Last());
        Assert.Empty(Rows(form));
    }
}
