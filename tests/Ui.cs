/*
 * Test helper: runs the program's windows on one UI thread for the whole run, as Program.Main
 * does (ApplicationConfiguration.Initialize, then a message loop), and answers its dialogs as a
 * user would: every message box is recorded and closed with its first button (OK or Yes), and a
 * test hands the next other dialog to a handler of its own.
 */
using System.Reflection;
using System.Threading;
using PrinterTonerMonitor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Ui
{
    private static Control invoker;
    private static Action<Form> dialogHandler;
    private static Exception dialogFailure;
    public static readonly List<string> Messages = new List<string>();

    private static void Start()
    {
        if (invoker != null)
            return;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            typeof(Form1).Assembly.GetType("PrinterTonerMonitor.ApplicationConfiguration")
                .GetMethod("Initialize").Invoke(null, null);
            Application.ThreadException += (s, e) => { lock (Messages) Messages.Add("Unhandled: " + e.Exception); };
            invoker = new Control();
            invoker.CreateControl();
            var watcher = new System.Windows.Forms.Timer { Interval = 100 };
            watcher.Tick += (s, e) => Answer();
            watcher.Start();
            ready.Set();
            Application.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.Wait();
    }

    public static T Run<T>(Func<T> action)
    {
        lock (typeof(Ui))
            Start();
        return (T)invoker.Invoke(action);
    }

    public static void Run(Action action) => Run(() => { action(); return 0; });

    /// <summary>Runs action (which opens a dialog) while handler works the dialog, then rethrows what the handler threw.</summary>
    public static void WithDialog(Action<Form> handler, Action action)
    {
        dialogFailure = null;
        dialogHandler = handler;
        Run(action);
        dialogHandler = null;
        if (dialogFailure != null)
            throw new Exception("Dialog handler failed", dialogFailure);
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!Run(condition))
        {
            Assert.True(DateTime.Now < end, "Timed out waiting");
            Thread.Sleep(100);
        }
    }

    public static T Get<T>(object target, string name)
    {
        for (var type = target.GetType(); ; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return (T)field.GetValue(target);
        }
    }

    public static void Set(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    public static void Click(object form, string name) => Run(() => Get<IButtonControl>(form, name).PerformClick());

    private static void Answer()
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
        {
            if (form.GetType().Name == "MessageBoxForm")
            {
                lock (Messages)
                    Messages.Add(Get<string>(form, "msgbox_text"));
                Get<Button[]>(form, "buttons")[0].PerformClick();
            }
            else if (form.Modal && dialogHandler != null)
            {
                var handler = dialogHandler;
                dialogHandler = null;
                // Posted, not run inside this Tick, so message boxes the handler opens are answered.
                invoker.BeginInvoke(new Action(() =>
                {
                    try { handler(form); }
                    catch (Exception ex) { dialogFailure = ex; }
                    finally { if (form.Visible) form.Close(); }
                }));
            }
        }
    }
}
