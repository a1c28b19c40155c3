/*
 * Starts the app on a single-threaded apartment thread, applies the visual defaults, then runs
 * Form1 as the main window.
 */
namespace PrinterTonerMonitor;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();
        Application.Run(new Form1());
    }
}
