/*
 * Runs the built program as a child process under mono with --selftest. It checks that the process
 * finishes without crashing and logs a PASS line for each listed check.
 */
using System.Diagnostics;
using System.IO;
using CleanupToolbox.Cleanup;
using Xunit;

namespace CleanupToolbox.Tests;

public class SelfTestModeTests
{
    public SelfTestModeTests() => TestEnv.Init();

    [Fact]
    public void SelftestArgumentWritesTheLogOfEveryCheckThisMachineSupports()
    {
        string temp = TestEnv.Folder("selftest-tmp");
        var start = new ProcessStartInfo("mono", "\"" + typeof(CleanEngine).Assembly.Location + "\" --selftest")
        {
            UseShellExecute = false,
        };
        // TMPDIR redirects the temp folder, which is where the self-test writes the log that is
        // read below.
        start.EnvironmentVariables["TMPDIR"] = temp;
        start.EnvironmentVariables["SystemRoot"] = @"C:\Windows";

        using (Process process = Process.Start(start)!)
        {
            // Waits at most 60 seconds, so a hung self-test fails here instead of blocking the
            // run.
            Assert.True(process.WaitForExit(60000));
            // 2 would be a crash; the locked-file checks fail on this host (see README), giving 1.
            Assert.NotEqual(2, process.ExitCode);
        }

        string log = File.ReadAllText(Path.Combine(temp, "CleanupToolbox-selftest.log"));
        // Each passing check is logged as PASS followed by two spaces and its name.
        foreach (string check in new[]
        {
            "PathResolver wildcard", "Scan counts bytes", "Clean removes nested empty folders",
            "Command line environment variable", "Command line unquoted", "Registry clean keeps MRUList",
            "Startup command restored", "Tweak reverts", "Tweak state restored", "System info memory",
            "System info drives", "Recycle bin query",
        })
            Assert.Contains("PASS  " + check, log);
    }
}
