/*
 * Enables visual styles and GDI text rendering (.NET Framework 4.8 has no SetHighDpiMode), and
 * must run before any window exists.
 */
namespace PrinterTonerMonitor;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
