/*
 * Runs an in-process smoke test of the cleanup, registry, startup, tweak and system-info features.
 * Each check appends one PASS, FAIL or SKIP line to a shared list, and that list is written to a
 * log file at the end. Run creates a scratch folder and calls each test through RunTest, so an
 * exception in one test is recorded and the rest still run. It then deletes the folder and returns
 * 0 when no check failed or 1 otherwise. Lines and _failures are static and never reset, so a
 * second Run in the same process would carry over earlier results. Tests that write to HKCU remove
 * their values again in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CleanupToolbox.Cleanup;
using CleanupToolbox.Core;
using CleanupToolbox.Startup;
using CleanupToolbox.SysInfo;
using CleanupToolbox.Tweaks;

namespace CleanupToolbox
{
    internal static class SelfTest
    {
        /// <summary>
        /// Log lines in the order the checks ran; WriteLog joins them after a single header line.
        /// </summary>
        private static readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Count of failed checks; Run maps zero to exit code 0 and any other count to 1.
        /// </summary>
        private static int _failures;

        public static int Run()
        {
            // If an exception escapes on any thread, the lines gathered so far are still written
            // out and the process ends with exit code 2, distinct from the 0 and 1 that Run
            // returns.
            AppDomain.CurrentDomain.UnhandledException += delegate
            {
                WriteLog();
                Environment.Exit(2);
            };

            // A GUID-suffixed folder under the temp path keeps each run's files apart. If the temp
            // path is not writable, the application's base directory is used instead, and a
            // failure there propagates out of Run.
            string root = Path.Combine(Path.GetTempPath(), "CleanupToolboxSelfTest-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(root);
            }
            catch (UnauthorizedAccessException)
            {
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selftest-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(root);
            }

            // Tests run in this fixed order; the two file tests share the scratch root, while the
            // rest act on the registry and the system directly.
            RunTest("path resolver", () => TestPathResolver(root));
            RunTest("file cleanup", () => TestFileCleanup(root));
            RunTest("command line parsing", TestCommandLineParsing);
            RunTest("registry cleanup", TestRegistryCleanup);
            RunTest("startup manager", TestStartupManager);
            RunTest("tweak round trip", TestTweakRoundTrip);
            RunTest("system info", TestSystemInfo);
            RunTest("recycle bin query", TestRecycleBinQuery);

            // Errors while deleting the scratch folder are ignored, so a leftover file cannot
            // change the result.
            try { Directory.Delete(root, true); } catch { }

            Lines.Add(_failures == 0 ? "RESULT: PASS" : string.Format("RESULT: FAIL ({0})", _failures));
            WriteLog();
            return _failures == 0 ? 0 : 1;
        }

        /// <summary>
        /// An UnauthorizedAccessException becomes a SKIP line saying the process is barred from
        /// writing the registry, and it does not count as a failure; any other exception counts as
        /// one failure named after the test.
        /// </summary>
        private static void RunTest(string name, Action test)
        {
            try
            {
                test();
            }
            catch (UnauthorizedAccessException exception)
            {
                Lines.Add("SKIP  " + name + "  (当前进程被限制写注册表，需在普通用户环境中验证：" + exception.Message + ")");
            }
            catch (Exception exception)
            {
                Fail(name, exception.GetType().Name + ": " + exception.Message);
            }
        }

        private static void TestPathResolver(string root)
        {
            string wildcardRoot = Path.Combine(root, "wildcard");
            Directory.CreateDirectory(Path.Combine(wildcardRoot, "one", "Cache"));
            Directory.CreateDirectory(Path.Combine(wildcardRoot, "two", "Cache"));
            File.WriteAllText(Path.Combine(wildcardRoot, "one", "Cache", "a.bin"), "x");
            File.WriteAllText(Path.Combine(wildcardRoot, "two", "Cache", "b.bin"), "y");

            // Two sibling folders that each hold a Cache subfolder mean the '*' segment should
            // expand to exactly two existing directories.
            IReadOnlyList<string> matches = PathResolver.ExpandAll(Path.Combine(wildcardRoot, "*", "Cache"));
            Pass("PathResolver wildcard", matches.Count == 2 && matches.All(Directory.Exists), string.Format("found {0} folders", matches.Count));

            // This check only requires every match to exist, so a machine with zero thumbcache
            // files still passes.
            IReadOnlyList<string> thumbCache = PathResolver.ExpandAll(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Windows", "Explorer", "thumbcache_*.db"));
            Pass("PathResolver file wildcard", thumbCache.All(File.Exists), string.Format("{0} thumbcache files", thumbCache.Count));
        }

        private static void TestFileCleanup(string root)
        {
            string folder = Path.Combine(root, "files");
            string empty = Path.Combine(folder, "sub");
            string nested = Path.Combine(folder, "deep", "empty", "leaf");
            Directory.CreateDirectory(empty);
            Directory.CreateDirectory(nested);
            // The sizes add up to 1000 + 2000 + 3000 + 500 = 6500 bytes in four files, with c.bin
            // one level down in sub.
            WriteSizedFile(Path.Combine(folder, "a.bin"), 1000);
            WriteSizedFile(Path.Combine(folder, "b.bin"), 2000);
            WriteSizedFile(Path.Combine(empty, "c.bin"), 3000);
            WriteSizedFile(Path.Combine(folder, "locked.bin"), 500);

            CleanItem item = new CleanItem { Id = "selftest-files", Title = "selftest files", Detail = string.Empty, Paths = new[] { folder } };
            CleanStat before = CleanEngine.Scan(item, CancellationToken.None);
            Pass("Scan counts bytes", before.Bytes == 6500, string.Format("bytes={0}", before.Bytes));
            Pass("Scan counts files", before.Files == 4, string.Format("files={0}", before.Files));

            // Opening locked.bin with FileShare.None holds it while Clean runs. The expected
            // result is three deletions freeing 6500 - 500 = 6000 bytes and at least one failure.
            // sub, emptied by the clean, and the deep/empty/leaf chain, empty from the start,
            // should both go, while the root folder stays.
            using (new FileStream(Path.Combine(folder, "locked.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                CleanResult result = CleanEngine.Clean(item, CancellationToken.None, null);
                Pass("Clean deletes unlocked files", result.Deleted == 3, string.Format("deleted={0}", result.Deleted));
                Pass("Clean reports freed bytes", result.Bytes == 6000, string.Format("bytes={0}", result.Bytes));
                Pass("Clean skips locked file", result.Failed >= 1, string.Format("failed={0}", result.Failed));
                Pass("Clean keeps root folder", Directory.Exists(folder));
                Pass("Clean removes empty subfolder", !Directory.Exists(empty));
                Pass("Clean removes nested empty folders", !Directory.Exists(Path.Combine(folder, "deep")));
                Pass("Locked file survives", File.Exists(Path.Combine(folder, "locked.bin")));
            }
        }

        private static void TestCommandLineParsing()
        {
            Pass("Command line quoted", CommandLineHelper.ExtractExecutable("\"C:\\Windows\\System32\\notepad.exe\" --foo") == "C:\\Windows\\System32\\notepad.exe", CommandLineHelper.ExtractExecutable("\"C:\\Windows\\System32\\notepad.exe\" --foo"));
            Pass("Command line unquoted", CommandLineHelper.ExtractExecutable("C:\\Windows\\System32\\notepad.exe --foo") == "C:\\Windows\\System32\\notepad.exe", CommandLineHelper.ExtractExecutable("C:\\Windows\\System32\\notepad.exe --foo"));
            Pass("Command line environment variable", CommandLineHelper.ExtractExecutable("%SystemRoot%\\System32\\notepad.exe") == "C:\\Windows\\System32\\notepad.exe", CommandLineHelper.ExtractExecutable("%SystemRoot%\\System32\\notepad.exe"));
            Pass("Command line single token", CommandLineHelper.ExtractExecutable("cmd.exe") != null);
        }

        private static void TestRegistryCleanup()
        {
            // Deleting the key first clears values left by an interrupted earlier run, so the
            // counts below start from exactly three values.
            Reg.DeleteTree(@"HKCU\Software\CleanupToolboxSelfTest");
            Reg.SetString(@"HKCU\Software\CleanupToolboxSelfTest", "first", "1");
            Reg.SetString(@"HKCU\Software\CleanupToolboxSelfTest", "second", "2");
            Reg.SetString(@"HKCU\Software\CleanupToolboxSelfTest", "MRUList", "ab");

            // KeepValueNames excludes MRUList, so only first and second should be counted and
            // deleted.
            CleanItem item = new CleanItem
            {
                Id = "selftest-registry",
                Title = "selftest registry",
                Detail = string.Empty,
                Kind = CleanKind.RegistryValues,
                RegistryKey = @"HKCU\Software\CleanupToolboxSelfTest",
                KeepValueNames = new[] { "MRUList" }
            };

            CleanStat before = CleanEngine.Scan(item, CancellationToken.None);
            Pass("Registry scan counts values", before.Files == 2, string.Format("values={0}", before.Files));
            CleanResult result = CleanEngine.Clean(item, CancellationToken.None, null);
            Pass("Registry clean deletes values", result.Deleted == 2, string.Format("deleted={0}", result.Deleted));
            Pass("Registry clean keeps MRUList", Reg.ValueExists(@"HKCU\Software\CleanupToolboxSelfTest", "MRUList"));
            Pass("Registry clean leaves no entries", !Reg.ValueExists(@"HKCU\Software\CleanupToolboxSelfTest", "first") && !Reg.ValueExists(@"HKCU\Software\CleanupToolboxSelfTest", "second"));
            Reg.DeleteTree(@"HKCU\Software\CleanupToolboxSelfTest");
        }

        private static void TestStartupManager()
        {
            const string run = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run";
            const string valueName = "CleanupToolboxSelfTest";
            // This exact quoted command string is compared verbatim after the disable and enable
            // round trip.
            Reg.SetString(run, valueName, "\"C:\\Windows\\System32\\cmd.exe\" /c echo selftest");
            try
            {
                StartupEntry entry = StartupManager.Load().FirstOrDefault(item => item.Name == valueName && item.Enabled);
                Pass("Startup item discovered", entry != null);
                // Without a discovered entry the later steps have nothing to act on; the finally
                // block still removes the value.
                if (entry == null) return;

                string disableError = StartupManager.Disable(entry);
                Pass("Startup disable succeeds", disableError == null, disableError ?? "ok");
                Pass("Startup value removed", !Reg.ValueExists(run, valueName));

                // The disabled entry is matched by the same Id, which checks that disabling keeps
                // the entry's identity after its value leaves the Run key.
                StartupEntry disabled = StartupManager.Load().FirstOrDefault(item => item.Id == entry.Id && !item.Enabled);
                Pass("Disabled item listed", disabled != null);
                if (disabled != null)
                {
                    string enableError = StartupManager.Enable(disabled);
                    Pass("Startup enable succeeds", enableError == null, enableError ?? "ok");
                    string restored = Reg.ReadValue(run, valueName) as string;
                    Pass("Startup command restored", restored != null && restored == "\"C:\\Windows\\System32\\cmd.exe\" /c echo selftest");
                }
            }
            finally
            {
                Reg.DeleteValue(run, valueName);
                // Records in DisabledStartupStore with this name are removed as well, so a failed
                // Enable leaves no stale disabled entry.
                foreach (DisabledStartupRecord record in DisabledStartupStore.Load().Where(record => record.Name == valueName))
                    DisabledStartupStore.Remove(record.Id);
            }
        }

        private static void TestTweakRoundTrip()
        {
            // The tweak is found by a substring of its Title, the label for showing file
            // extensions. If no catalogue item matches, one failure is recorded and the registry
            // is not touched.
            TweakItem probe = TweakCatalog.All().FirstOrDefault(item => item.Title.IndexOf("显示文件扩展名", StringComparison.Ordinal) >= 0);
            if (probe == null) { Fail("tweak catalogue", "显示文件扩展名 not found"); return; }

            const string key = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
            // The raw HideFileExt value, or null when it is absent, is saved so the registry can
            // be put back even if Apply or Revert throws.
            object original = Reg.ReadValue(key, "HideFileExt");
            bool wasApplied = probe.IsApplied();
            try
            {
                probe.Apply();
                Pass("Tweak applies", probe.IsApplied());
                probe.Revert();
                object restored = Reg.ReadValue(key, "HideFileExt");
                // object.Equals compares the boxed values, so an int restored with the same number
                // passes, and absent before and after (both null) also passes.
                Pass("Tweak reverts", object.Equals(original, restored), string.Format("original={0} restored={1}", original ?? "null", restored ?? "null"));
            }
            finally
            {
                try
                {
                    // An int original is written back as a DWORD, and any other original,
                    // including null, leads to deleting the value. An access-denied error during
                    // this restore is swallowed.
                    if (original is int) Reg.SetDword(key, "HideFileExt", (int)original);
                    else Reg.DeleteValue(key, "HideFileExt");
                }
                catch (UnauthorizedAccessException) { }
            }
            // This runs after the finally block, so it confirms that restoring HideFileExt also
            // brings IsApplied back to its starting state.
            Pass("Tweak state restored", probe.IsApplied() == wasApplied);
        }

        private static void TestSystemInfo()
        {
            SystemSnapshot snapshot = SystemInfoProvider.Get();
            Pass("System info OS name", !string.IsNullOrWhiteSpace(snapshot.OsName), snapshot.OsName);
            Pass("System info memory", !string.IsNullOrWhiteSpace(snapshot.MemoryTotal), snapshot.MemoryTotal);
            Pass("System info drives", snapshot.Drives.Count > 0, string.Format("{0} drives", snapshot.Drives.Count));
        }

        private static void TestRecycleBinQuery()
        {
            RecycleBinInfo info = NativeMethods.QueryRecycleBin();
            // Only non-negative size and item counts are required, so an empty recycle bin passes.
            Pass("Recycle bin query", info.Size >= 0 && info.Items >= 0, string.Format("{0} bytes / {1} items", info.Size, info.Items));
        }

        private static void WriteSizedFile(string path, int size)
        {
            // SetLength gives the file exactly size bytes without writing any content.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                stream.SetLength(size);
        }

        private static void Pass(string name, bool ok, string detail = null)
        {
            // The optional detail is appended in parentheses on both outcomes; a false check goes
            // through Fail so it is counted.
            if (ok) { Lines.Add("PASS  " + name + (detail == null ? string.Empty : "  (" + detail + ")")); return; }
            Fail(name, detail);
        }

        private static void Fail(string name, string detail)
        {
            _failures++;
            Lines.Add("FAIL  " + name + (detail == null ? string.Empty : "  (" + detail + ")"));
        }

        private static void WriteLog()
        {
            // The log starts with a local timestamp and the AdminHelper.IsAdmin value, followed by
            // one line per check.
            string text = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] 管理员={1}{2}", DateTime.Now, AdminHelper.IsAdmin, Environment.NewLine) + string.Join(Environment.NewLine, Lines) + Environment.NewLine;
            // The temp folder is tried first, and the base directory only if that write throws; a
            // failure there too is ignored.
            try { File.WriteAllText(Path.Combine(Path.GetTempPath(), "CleanupToolbox-selftest.log"), text, Encoding.UTF8); return; } catch { }
            try { File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CleanupToolbox-selftest.log"), text, Encoding.UTF8); } catch { }
        }
    }
}
