using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace CleanupToolbox.Tests;

/// <summary>
/// Points the per-user data folders (local app data, app data, the Trash) at a scratch folder
/// before any test touches them, and runs window code on an STA thread.
/// </summary>
internal static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "CleanupToolboxTests-" + Guid.NewGuid().ToString("N"));

    public static string DataHome => Path.Combine(Root, "data");

    public static string ConfigHome => Path.Combine(Root, "config");

    static TestEnv()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    public static void Init()
    {
        Directory.CreateDirectory(DataHome);
        Directory.CreateDirectory(ConfigHome);
    }

    /// <summary>A fresh, empty folder under the scratch root.</summary>
    public static string Folder(params string[] parts)
    {
        string path = Path.Combine(new[] { Root }.Concat(parts).ToArray());
        if (Directory.Exists(path)) Directory.Delete(path, true);
        Directory.CreateDirectory(path);
        return path;
    }

    public static void WriteFile(string path, int size)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
    }

    /// <summary>
    /// Mono's WinForms posts await continuations to the first thread that made a control, so every
    /// test's window code runs on one STA thread.
    /// </summary>
    private static readonly BlockingCollection<Action> UiWork = StartUiThread();

    private static BlockingCollection<Action> StartUiThread()
    {
        var work = new BlockingCollection<Action>();
        var thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    public static void RunSta(Action action)
    {
        Exception error = null;
        var done = new ManualResetEventSlim();
        UiWork.Add(() =>
        {
            try { action(); }
            catch (Exception exception) { error = exception; }
            finally { done.Set(); }
        });
        // A modal dialog would block the thread; the test then fails instead of hanging.
        if (!done.Wait(TimeSpan.FromSeconds(90))) throw new TimeoutException("UI thread did not finish");
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    public static void PumpUntil(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException("condition not reached");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Clicks the main window's sidebar entry, as a user switches pages.</summary>
    public static void ClickSidebar(Form form, string entry)
    {
        Control sidebar = Find<Button>(form).Single(button => button.Text == "关于").Parent;
        sidebar.Controls.OfType<Button>().Single(button => button.Text == entry).PerformClick();
    }

    public static T[] Find<T>(Control root) where T : Control
    {
        return root.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Find<T>(child))).OfType<T>().ToArray();
    }
}
