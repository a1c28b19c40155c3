/*
 * Tests how Form1 finds printers across an IP range, refreshes toner levels on Check Now and on
 * its timer, brings back saved printers and sorts by column header. Each test reads the outcome
 * from the grid rows, the saved list, labels and the progress bar. Tests that change a level with
 * SetLevel restore it in finally, so later tests start from the same values.
 */
using System.Reflection;
using PrinterTonerMonitor;

public class PrinterCheckTests : ProgramTest
{
    [Fact]
    public void AutoScanAddsAnsweringPrinters()
    {
        var form = Start();
        var progress = Ui.Get<ProgressBar>(form, "progressBar1");
        Ui.Run(() => Ui.Get<TextBox>(form, "txtIpRange").Text = "192.0.2.10-12");
        Ui.Click(form, "button4");
        Ui.WaitFor(() => Ui.Get<Label>(form, "lblScanMessage").Text.StartsWith("Scan complete!"));

        var rows = Rows(form).OrderBy(p => p.IP).ToList();
        Assert.Equal(new[] { PrinterA, PrinterB }, rows.Select(p => p.IP));
        Assert.Equal(("00:1B:A9:10:20:30", "Acme", "ColorJet 5500", 80, 15), (rows[0].MAC, rows[0].Make, rows[0].Model, rows[0].BlackLevel, rows[0].LastLevel));
        // The range spans three addresses, so the bar ends at 3 of 3 though only two printers are
        // added.
        Assert.Equal(3, Ui.Run(() => progress.Value));
        Assert.Equal(3, Ui.Run(() => progress.Maximum));
        Assert.Equal(2, Saved().Count);
    }

    [Fact]
    public void CheckNowWhileAutoScanAdds()
    {
        Save(Enumerable.Range(1, 5).Select(n => new Printer { Name = "A" + n, IP = PrinterA }).ToArray());
        var form = Start(pro: false);
        Ui.Run(() => Ui.Get<TextBox>(form, "txtIpRange").Text = PrinterB);
        // Both clicks run in one call, so Check Now starts while the scan is still going. The five
        // saved rows plus the scanned printer make six, and the scanned one is saved last.
        Ui.Run(() => { Ui.Get<Button>(form, "button4").PerformClick(); Ui.Get<Button>(form, "button3").PerformClick(); });
        Ui.WaitFor(() => Ui.Get<Label>(form, "lblScanMessage").Text.StartsWith("Scan complete!"));
        Assert.Equal(6, Rows(form).Count);
        Assert.Equal(PrinterB, Saved().Last().IP);
    }

    [Fact]
    public void AutoScanRejectsMalformedRange()
    {
        var form = Start();
        Ui.Run(() => Ui.Get<TextBox>(form, "txtIpRange").Text = "printers");
        Ui.Click(form, "button4");
        Assert.Equal("Invalid IP range format.", Messages().Last());
        // A range that does not parse shows the message and adds nothing.
        Assert.Empty(Rows(form));
    }

    [Fact]
    public void CheckNowFollowsThePrinters()
    {
        Save(new Printer { Name = "A", IP = PrinterA }, new Printer { Name = "B", IP = PrinterB });
        var form = Start(pro: false);
        try
        {
            SetLevel(PrinterA, 2, 700);
            Ui.Click(form, "button3");
            var rows = Rows(form);
            // -1 marks a colour not read. LastLevel is expected to be the lowest level read: 60 of
            // 80, 70 and 60 on the first printer, and 45 on the second.
            Assert.Equal(new[] { 80, 70, 60, -1, 60 }, new[] { rows[0].BlackLevel, rows[0].CyanLevel, rows[0].MagentaLevel, rows[0].YellowLevel, rows[0].LastLevel });
            Assert.Equal(new[] { 45, -1, -1, -1, 45 }, new[] { rows[1].BlackLevel, rows[1].CyanLevel, rows[1].MagentaLevel, rows[1].YellowLevel, rows[1].LastLevel });

            SetLevel(PrinterA, 2, 150);
            Ui.Click(form, "button3");
            Assert.Equal(15, Rows(form)[0].LastLevel);
            var grid = Grid(form);
            // The row now at 15 is expected red and the row at 45 yellow; the grid's new row is
            // left out.
            Assert.Equal(new[] { Color.Red, Color.Yellow }, Ui.Run(() => grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["LastLevel"].Style.BackColor).ToArray()));
            Assert.All(new[] { "DateInstalled", "WasteTonerLevel", "MonoPageCount", "ColorPageCount", "MAC" },
                column => Assert.False(Ui.Run(() => grid.Columns[column].Visible)));
        }
        finally
        {
            SetLevel(PrinterA, 2, 150);
        }
    }

    [Fact]
    public void ScheduledCheckRefreshesAndShowsNextScan()
    {
        Save(new Printer { Name = "A", IP = PrinterA }, new Printer { Name = "C", IP = PrinterC });
        var form = Start();
        try
        {
            SetLevel(PrinterA, 3, 300);
            SetLevel(PrinterC, 3, 200);
            // Tick drives the timer path: both rows refresh, nextScanTime lies 29 to 30 minutes
            // ahead, and the label shows that time with a countdown in its 29th minute.
            Tick(form);
            Assert.Equal(new[] { 30, 20 }, Rows(form).Select(p => p.MagentaLevel));
            var next = Ui.Get<DateTime>(form, "nextScanTime");
            Assert.InRange(next - DateTime.Now, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));
            Ui.WaitFor(() => Ui.Get<Label>(form, "lblNextScanTime").Text.StartsWith($"Next scan at: {next:HH:mm:ss} (in 29:"));
        }
        finally
        {
            SetLevel(PrinterA, 3, 600);
            SetLevel(PrinterC, 3, 600);
        }
    }

    [Fact]
    public void SavedPrintersComeBackAtStart()
    {
        Save(new Printer { Name = "Reception", IP = "10.0.0.5" }, new Printer { Name = "Office", IP = "10.0.0.6" });
        var form = Start();
        // Saved order is kept at start.
        Assert.Equal(new[] { "Reception", "Office" }, Rows(form).Select(p => p.Name));
    }

    [Fact]
    public void ColumnHeaderClickSortsThenReverses()
    {
        Save(new Printer { Name = "Zeta", IP = PrinterA }, new Printer { Name = "Alpha", IP = PrinterB }, new Printer { Name = "Mid", IP = PrinterA });
        var form = Start();
        var grid = Grid(form);
        // OnColumnHeaderMouseClick is protected, so reflection raises a left click on the Name
        // header; row -1 is the header row.
        void ClickHeader() => Ui.Run(() => typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(grid.Columns["Name"].Index, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) }));

        ClickHeader();
        Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, Rows(form).Select(p => p.Name));
        // A second click on the same column reverses the order.
        ClickHeader();
        Assert.Equal(new[] { "Zeta", "Mid", "Alpha" }, Rows(form).Select(p => p.Name));
    }
}
