/*
 * Tests the startup manager against real values under the current user's Run key: listing entries,
 * disabling them into the backup store and enabling them back. It also covers the store's failure
 * and escaping behaviour, the startup page's scrolling, and extracting the executable from a
 * command line.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;
using CleanupToolbox.Startup;
using Microsoft.Win32;
using Xunit;

namespace CleanupToolbox.Tests;

public class StartupTests
{
    private const string Run = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Name = "CleanupToolboxTestEntry";
    private const string Command = @"%ProgramFiles%\Tool\tool.exe --tray";

    /// <summary>
    /// Removes the test value and every record left in the disabled-startup store, so each test
    /// starts from an empty store.
    /// </summary>
    public StartupTests()
    {
        TestEnv.Init();
        Reg.DeleteValue(Run, Name);
        foreach (DisabledStartupRecord record in DisabledStartupStore.Load())
            DisabledStartupStore.Remove(record.Id);
    }

    /// <summary>
    /// SingleOrDefault gives the default when no entry has the test name and throws if several do.
    /// </summary>
    private static StartupEntry Listed() => StartupManager.Load().SingleOrDefault(entry => entry.Name == Name);

    [Fact]
    public void RunKeyEntryIsListedDisabledAndEnabledAgainExactly()
    {
        // Stored as ExpandString, so the round trip below also proves that the value kind survives
        // disable and enable.
        Reg.Set(Run, Name, Command, RegistryValueKind.ExpandString);
        StartupEntry entry = Listed();
        Assert.True(entry.Enabled);

        // Disable and Enable return null on success and a message otherwise.
        Assert.Null(StartupManager.Disable(entry));
        Assert.False(Reg.ValueExists(Run, Name));
        StartupEntry disabled = Listed();
        Assert.False(disabled.Enabled);
        // A disabled entry is still listed, from its store record, under the same Id.
        Assert.Equal(entry.Id, disabled.Id);
        Assert.NotNull(DisabledStartupStore.Find(entry.Id));

        Assert.Null(StartupManager.Enable(disabled));
        Assert.Equal(Command, Reg.ReadValue(Run, Name));
        Assert.Equal(RegistryValueKind.ExpandString, Reg.ReadValueKind(Run, Name));
        Assert.Null(DisabledStartupStore.Find(entry.Id));
        Reg.DeleteValue(Run, Name);
    }

    [Fact]
    public void EnablingWhenTheValueIsBackDropsTheRecordWithAnAlreadyExistsMessage()
    {
        Reg.SetString(Run, Name, Command);
        StartupEntry entry = Listed();
        StartupManager.Disable(entry);
        StartupEntry disabled = Listed();
        // The value is recreated with other data before enabling, so the backup must not overwrite
        // it.
        Reg.SetString(Run, Name, "other.exe");

        string message = StartupManager.Enable(disabled);

        Assert.Contains("已存在", message);
        Assert.Null(DisabledStartupStore.Find(entry.Id));
        Assert.Equal("other.exe", Reg.ReadValue(Run, Name));
        Reg.DeleteValue(Run, Name);
    }

    [Fact]
    public void DisablingWhileTheStoreCannotBeReadChangesNothingAndKeepsEarlierRecords()
    {
        // Adding a record first makes sure the store file exists for the FileMode.Open below.
        DisabledStartupStore.Add(new DisabledStartupRecord { Id = "reg:test|earlier", Name = "earlier" });
        Reg.SetString(Run, Name, Command);
        string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CleanupToolbox", "disabled-startup.dat");

        string message;
        // Another program has the file open and lets others write it but not read it.
        using (new FileStream(store, FileMode.Open, FileAccess.Read, FileShare.Write))
            message = StartupManager.Disable(Listed());

        Assert.Contains("无法写入启动项备份文件", message);
        // The registry value stays when the backup cannot be written, and the earlier record is
        // not lost.
        Assert.Equal(Command, Reg.ReadValue(Run, Name));
        Assert.NotNull(DisabledStartupStore.Find("reg:test|earlier"));
        Reg.DeleteValue(Run, Name);
    }

    [Fact]
    public void ScrolledListKeepsItsRowsInPlaceWhenTheWindowIsResized()
    {
        for (int i = 0; i < 30; i++) Reg.SetString(Run, Name + i, "tool" + i + ".exe");
        try
        {
            TestEnv.RunSta(() =>
            {
                using var form = new MainForm();
                form.Show();
                TestEnv.ClickSidebar(form, "启动项管理");
                Panel list = TestEnv.Find<StartupRow>(form).First().Parent as Panel;
                list.AutoScrollPosition = new Point(0, 640);
                int top = list.AutoScrollPosition.Y;
                // AutoScrollPosition reports a negative offset once the list is scrolled, so rows
                // above the view have a negative Top.
                Assert.True(top < 0);

                form.Height -= 40;

                StartupRow[] rows = list.Controls.OfType<StartupRow>().ToArray();
                Assert.Equal(top, rows[0].Top);
                // Rows sit 64 pixels apart, so after the resize row 1 must still be one row below
                // row 0 at the same scroll offset.
                Assert.Equal(top + 64, rows[1].Top);
            });
        }
        finally
        {
            for (int i = 0; i < 30; i++) Reg.DeleteValue(Run, Name + i);
        }
    }

    [Fact]
    public void StoreKeepsTabsAndLineBreaksInACommand()
    {
        // A tab, CR LF and percent signs must all round-trip through the store unchanged.
        const string command = "tool.exe\t--a\r\n--b %20 100%";
        Assert.True(DisabledStartupStore.Add(new DisabledStartupRecord { Id = "reg:test|tabs", Name = "tabs", Command = command, ValueData = command }));

        DisabledStartupRecord loaded = DisabledStartupStore.Find("reg:test|tabs");

        Assert.Equal(command, loaded.Command);
        Assert.Equal(command, loaded.ValueData);
        Assert.Null(loaded.KeyPath);
    }

    [Fact]
    public void ExecutableIsTakenFromTheCommandLine()
    {
        Environment.SetEnvironmentVariable("CleanupToolboxTestRoot", @"C:\Tools");
        Assert.Equal(@"C:\Program Files\App\app.exe", CommandLineHelper.ExtractExecutable("\"C:\\Program Files\\App\\app.exe\" /min"));
        // Unquoted, the path runs through its spaces up to the .exe, and the arguments are
        // dropped.
        Assert.Equal(@"C:\Program Files\App\app.exe", CommandLineHelper.ExtractExecutable(@"C:\Program Files\App\app.exe /min -x"));
        Assert.Equal(@"C:\Tools\a.exe", CommandLineHelper.ExtractExecutable(@"%CleanupToolboxTestRoot%\a.exe"));
        Assert.Equal("cmd.exe", CommandLineHelper.ExtractExecutable("cmd.exe"));
        // Without an extension, the first space-delimited word is taken.
        Assert.Equal("rundll32", CommandLineHelper.ExtractExecutable("rundll32 shell32.dll,Control_RunDLL"));
        // Whitespace only gives null.
        Assert.Null(CommandLineHelper.ExtractExecutable("  "));
    }
}
