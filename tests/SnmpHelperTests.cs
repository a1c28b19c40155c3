/*
 * Checks SnmpHelper against three addresses: a colour printer whose Yellow level comes back null,
 * a mono printer reporting only Black, and one that never answers.
 */
using PrinterTonerMonitor;

public class SnmpHelperTests
{
    [Fact]
    public void UnknownLevelsAndMissingColoursAreNull()
    {
        var colour = SnmpHelper.GetTonerPercentages("192.0.2.10");
        Assert.Equal(new int?[] { 80, 15, 60, null }, new[] { colour["Black"], colour["Cyan"], colour["Magenta"], colour["Yellow"] });

        var mono = SnmpHelper.GetTonerPercentages("192.0.2.11");
        Assert.Equal(new int?[] { 45, null, null, null }, new[] { mono["Black"], mono["Cyan"], mono["Magenta"], mono["Yellow"] });
    }

    [Fact]
    public void PrinterThatDoesNotAnswerGivesNothing()
    {
        // Silence shows up differently in the two calls: a null map from GetTonerPercentages, but
        // three empty strings from GetPrinterInfo.
        Assert.Null(SnmpHelper.GetTonerPercentages("192.0.2.12"));
        Assert.Equal(("", "", ""), SnmpHelper.GetPrinterInfo("192.0.2.12"));
    }

    [Fact]
    public void MakeAndModelFallBackToSysDescr()
    {
        // The tuple holds the MAC address, then make, then model.
        Assert.Equal(("00:1B:A9:40:50:60", "Globex", "LaserPro 300"), SnmpHelper.GetPrinterInfo("192.0.2.11"));
    }
}
