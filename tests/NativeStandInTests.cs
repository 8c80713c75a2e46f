/*
 * Checks the recycle-bin and clipboard items on a host where the bin is the per-user Trash folder
 * under the data home and the clipboard is the window system's selection.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CleanupToolbox.Cleanup;
using Xunit;

namespace CleanupToolbox.Tests;

public class NativeStandInTests
{
    public NativeStandInTests() => TestEnv.Init();

    [Fact]
    public void RecycleBinItemCountsTheTrashAndEmptiesIt()
    {
        string trash = TestEnv.Folder("data", "Trash");
        TestEnv.WriteFile(Path.Combine(trash, "files", "old.doc"), 500);
        TestEnv.WriteFile(Path.Combine(trash, "files", "album", "photo.jpg"), 700);
        // The .trashinfo files describe the trashed entries. They add nothing to the size or file
        // count, but they must be emptied along with the files.
        TestEnv.WriteFile(Path.Combine(trash, "info", "old.doc.trashinfo"), 40);
        TestEnv.WriteFile(Path.Combine(trash, "info", "album.trashinfo"), 40);
        CleanItem item = CleanCatalog.Junk().Single(entry => entry.Id == "recycle-bin");

        CleanStat stat = CleanEngine.Scan(item, CancellationToken.None);
        // 500 + 700 bytes in the two trashed files.
        Assert.Equal((1200L, 2), (stat.Bytes, stat.Files));

        CleanResult result = CleanEngine.Clean(item, CancellationToken.None, null);
        Assert.Equal((1200L, 2, true), (result.Bytes, result.Deleted, result.Completed));
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(trash, "files")));
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(trash, "info")));
    }

    [Fact]
    public void ClipboardItemFindsCopiedTextAndClearsIt()
    {
        CleanItem item = CleanCatalog.Privacy().Single(entry => entry.Id == "clipboard");
        // DoEvents flushes the window system's queue, so the new selection owner is visible.
        TestEnv.RunSta(() => { Clipboard.SetText("copied startup command"); Application.DoEvents(); });

        // One copied text counts as one item; after Clean, a fresh scan must find nothing.
        Assert.Equal(1, CleanEngine.Scan(item, CancellationToken.None).Files);
        Assert.Equal(1, CleanEngine.Clean(item, CancellationToken.None, null).Deleted);
        Assert.False(CleanEngine.Scan(item, CancellationToken.None).HasContent);
    }
}
