/*
 * Starts the program with no licence file and checks the main window's size, menu, countdown label
 * and licence messages.
 */
using System.Text.RegularExpressions;

public class StartTests : ProgramTest
{
    [Fact]
    public void ProgramStartsWithGridMenuAndCountdown()
    {
        var form = Start();

        Assert.True(Ui.Run(() => form.Visible && Grid(form).Visible));
        Assert.Equal(new Size(1688, 733), Ui.Run(() => form.ClientSize));
        var menu = Ui.Get<MenuStrip>(form, "menuStrip1");
        Assert.Equal(new[] { "Export to .csv", "SMTP Settings", "Setting" },
            Ui.Run(() => menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
        // WaitFor polls for up to 30 seconds until the label reads like "Next scan at: 14:05:00
        // (in 29:59)".
        Ui.WaitFor(() => Regex.IsMatch(Ui.Get<Label>(form, "lblNextScanTime").Text, @"^Next scan at: \d\d:\d\d:\d\d \(in \d\d:\d\d\)$"));
    }

    [Fact]
    public void LicenceStateAtStart()
    {
        var form = Start();
        Assert.Contains("No license file found. Only scanning is available.", Messages());
        var label = Ui.Get<Label>(form, "lblLicenseInfo");
        Assert.StartsWith("License: Free | Days left: ", Ui.Run(() => label.Text));
        Assert.Equal(Color.Red, Ui.Run(() => label.ForeColor));

        // ProgramTest deletes license.txt around every test, so this junk file reaches only the
        // second start.
        File.WriteAllText(LicencePath, new string('x', 9999));
        Start();
        Assert.Equal("Invalid license file.", Messages().Last());
    }
}
