/*
 * Exercises scanning and cleaning of catalogue items against scratch folders and a private HKCU
 * test key. Each test builds files or registry values, runs CleanEngine.Scan to size them and
 * CleanEngine.Clean to remove them, and then compares the counts and what is left behind.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CleanupToolbox.Cleanup;
using CleanupToolbox.Core;
using Microsoft.Win32;
using Xunit;

namespace CleanupToolbox.Tests;

public class CleaningTests
{
    private const string TestKey = @"HKCU\Software\CleanupToolboxTests\Cleaning";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the test key deleted
    /// and the scratch data folders present.
    /// </summary>
    public CleaningTests()
    {
        TestEnv.Init();
        Reg.DeleteTree(TestKey);
    }

    /// <summary>
    /// Single throws unless exactly one catalogue item has the id, so a renamed or duplicated id
    /// fails the test at once.
    /// </summary>
    private static CleanItem Junk(string id) => CleanCatalog.Junk().Single(item => item.Id == id);

    private static CleanItem Privacy(string id) => CleanCatalog.Privacy().Single(item => item.Id == id);

    /// <summary>A catalogue registry item pointed at the test key, keeping the item's own kept names.</summary>
    private static CleanItem OnTestKey(CleanItem item) =>
        new CleanItem { Id = item.Id, Kind = item.Kind, RegistryKey = TestKey, KeepValueNames = item.KeepValueNames };

    [Fact]
    public void UserTempIsScannedAndCleanedKeepingItsRoot()
    {
        string temp = TestEnv.Folder("data", "Temp");
        TestEnv.WriteFile(Path.Combine(temp, "setup.tmp"), 1000);
        TestEnv.WriteFile(Path.Combine(temp, "sub", "deeper", "extract.tmp"), 2000);
        // Empty folders add no bytes or files to the scan, but the clean still has to remove them
        // while keeping the Temp folder itself.
        Directory.CreateDirectory(Path.Combine(temp, "empty", "leaf"));
        CleanItem item = Junk("user-temp");

        CleanStat stat = CleanEngine.Scan(item, CancellationToken.None);
        // 1000 + 2000 bytes over two files, however deep they sit.
        Assert.Equal((3000L, 2), (stat.Bytes, stat.Files));

        CleanResult result = CleanEngine.Clean(item, CancellationToken.None, null);
        Assert.Equal((3000L, 2, 0), (result.Bytes, result.Deleted, result.Failed));
        Assert.True(Directory.Exists(temp));
        Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
    }

    [Fact]
    public void BrowserCacheMatchesEveryProfileFolder()
    {
        // The item's path reaches every profile folder under User Data, so Default and Profile 1
        // both count, while Bookmarks, outside any Cache folder, does not: 300 + 400 = 700 bytes
        // in two files.
        string userData = TestEnv.Folder("data", "Google", "Chrome", "User Data");
        TestEnv.WriteFile(Path.Combine(userData, "Default", "Cache", "data_0"), 300);
        TestEnv.WriteFile(Path.Combine(userData, "Profile 1", "Cache", "data_1"), 400);
        TestEnv.WriteFile(Path.Combine(userData, "Profile 1", "Bookmarks"), 50);

        CleanStat stat = CleanEngine.Scan(Junk("browser-cache"), CancellationToken.None);

        Assert.Equal((700L, 2), (stat.Bytes, stat.Files));
    }

    [Fact]
    public void RunHistoryValuesGoAndMruListStays()
    {
        Reg.SetString(TestKey, "a", "notepad\\1");
        Reg.SetString(TestKey, "b", "regedit\\1");
        // MRUList is a kept name for this item, so only the two entries a and b are counted and
        // deleted.
        Reg.SetString(TestKey, "MRUList", "ba");
        CleanItem item = OnTestKey(Privacy("run-mru"));

        Assert.Equal(2, CleanEngine.Scan(item, CancellationToken.None).Files);
        Assert.Equal(2, CleanEngine.Clean(item, CancellationToken.None, null).Deleted);
        Assert.Equal(new[] { "MRUList" }, Reg.ValueNames(TestKey));
    }

    [Fact]
    public void RecentDocumentsLeaveTheirSubfoldersAlone()
    {
        string recent = TestEnv.Folder("config", "Microsoft", "Windows", "Recent");
        TestEnv.WriteFile(Path.Combine(recent, "report.lnk"), 10);
        string jumpList = Path.Combine(recent, "AutomaticDestinations", "list.automaticDestinations-ms");
        TestEnv.WriteFile(jumpList, 20);
        CleanItem item = Privacy("recent-docs");

        // Only files directly in Recent count; the jump-list file in a subfolder is neither
        // counted nor deleted.
        Assert.Equal(1, CleanEngine.Scan(item, CancellationToken.None).Files);
        CleanEngine.Clean(item, CancellationToken.None, null);
        Assert.False(File.Exists(Path.Combine(recent, "report.lnk")));
        Assert.True(File.Exists(jumpList));
    }

    [Fact]
    public void RegistryCleanFreesWhatTheScanSized()
    {
        Reg.Set(TestKey, "0", new byte[20], RegistryValueKind.Binary);
        Reg.Set(TestKey, "1", new[] { "ab", "c" }, RegistryValueKind.MultiString);
        Reg.Set(TestKey, "MRUListEx", new byte[4], RegistryValueKind.Binary);
        CleanItem item = OnTestKey(Privacy("search-history"));

        CleanStat stat = CleanEngine.Scan(item, CancellationToken.None);
        CleanResult result = CleanEngine.Clean(item, CancellationToken.None, null);

        // 26 is the size the scan reports for these values; the check is that Clean reports
        // freeing exactly that amount.
        Assert.Equal(26L, stat.Bytes);
        Assert.Equal(stat.Bytes, result.Bytes);
    }

    [Fact]
    public void PathResolverHandlesWildcardsAndBothSeparators()
    {
        string root = TestEnv.Folder("resolver");
        Directory.CreateDirectory(Path.Combine(root, "one", "Cache"));
        // Only the one folder holds Cache, so two drops out of the wildcard match below.
        Directory.CreateDirectory(Path.Combine(root, "two"));
        TestEnv.WriteFile(Path.Combine(root, "thumbcache_32.db"), 1);
        TestEnv.WriteFile(Path.Combine(root, "thumbcache_96.db"), 1);
        TestEnv.WriteFile(Path.Combine(root, "iconcache_16.db"), 1);

        // A middle wildcard yields only the folders that the rest of the path exists in.
        Assert.Equal(new[] { Path.Combine(root, "one", "Cache") }, PathResolver.ExpandAll(root + @"\*\Cache"));
        // The last segment matches files; backslashes and slashes both separate.
        Assert.Equal(2, PathResolver.ExpandAll(root + "/" + @"thumbcache_*.db").Count);
        // A missing fixed segment before the wildcard yields nothing rather than an error.
        Assert.Empty(PathResolver.ExpandAll(root + @"\missing\*\Cache"));
        // A plain path comes back whether or not it exists, in the same form Expand gives.
        string plain = root + @"\not\there";
        Assert.Equal(new[] { PathResolver.Expand(plain) }, PathResolver.ExpandAll(plain));
        Assert.Equal(Path.Combine(root, "not", "there"), PathResolver.Expand(plain));
    }
}
