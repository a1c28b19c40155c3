/*
 * Enables visual styles, GDI text rendering and system-aware DPI, and must run before any window
 * exists.
 */
namespace PrinterTonerMonitor;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
