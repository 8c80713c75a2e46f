/*
 * Estimates and performs cleanup for one CleanItem by dispatching on its kind to the recycle bin,
 * clipboard, registry-value or file routines. Scan only measures and returns a CleanStat. Clean
 * deletes and returns a CleanResult, and the file routine also reports running totals through the
 * progress callback. Both sides share IsKept and ValueSize, so a registry scan predicts the same
 * values and sizes that cleaning removes. Cancellation surfaces as an exception from the token,
 * while errors on single files and folders are counted rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CleanupToolbox.Core;

namespace CleanupToolbox.Cleanup;

/// <summary>按清理项类别执行扫描与清理。</summary>
internal static class CleanEngine
{
    public static CleanStat Scan(CleanItem item, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Every kind other than the three special ones, including Files, goes through the
        // path-based routine.
        return item.Kind switch
        {
            CleanKind.RecycleBin => ScanRecycleBin(),
            CleanKind.Clipboard => ScanClipboard(),
            CleanKind.RegistryValues => ScanRegistry(item, token),
            _ => ScanFiles(item, token),
        };
    }

    private static CleanStat ScanRecycleBin()
    {
        RecycleBinInfo info = NativeMethods.QueryRecycleBin();
        // The item count is clamped to int.MaxValue before the cast, so a larger count cannot wrap
        // into a negative number.
        return new CleanStat(info.Size, (int)Math.Min(int.MaxValue, info.Items), true, 0);
    }

    private static CleanStat ScanClipboard()
    {
        if (!NativeMethods.ClipboardHasContent())
            return CleanStat.Empty;

        // Clipboard content has no measured size, so it is reported as one item of zero bytes.
        return new CleanStat(0, 1, true, 0);
    }

    private static CleanStat ScanFiles(CleanItem item, CancellationToken token)
    {
        long bytes = 0;
        int files = 0;
        int skipped = 0;
        // Becomes true once any listed file is sized or any listed directory exists, so an item
        // whose paths are all missing reports as not accessible.
        bool accessible = false;

        foreach (string raw in item.Paths)
        {
            foreach (string path in PathResolver.ExpandAll(raw))
            {
                token.ThrowIfCancellationRequested();

                if (File.Exists(path))
                {
                    try
                    {
                        bytes += new FileInfo(path).Length;
                        files++;
                        accessible = true;
                    }
                    catch
                    {
                        // A file that exists but cannot be sized is counted as skipped instead of
                        // failing the whole scan.
                        skipped++;
                    }
                    continue;
                }

                if (!Directory.Exists(path))
                    continue;

                accessible = true;
                foreach (string file in EnumerateFilesSafe(path, item.Recursive, token))
                {
                    try
                    {
                        bytes += new FileInfo(file).Length;
                        files++;
                    }
                    catch
                    {
                        skipped++;
                    }
                }
            }
        }

        return new CleanStat(bytes, files, accessible, skipped);
    }

    /// <summary>逐层列出文件；无法访问的目录直接跳过，不进入重解析点。</summary>
    private static IEnumerable<string> EnumerateFilesSafe(string root, bool recursive, CancellationToken token)
    {
        // An explicit stack gives a depth-first walk whose depth is not limited by the call stack.
        var pending = new Stack<string>();
        pending.Push(root);

        while (pending.Count > 0)
        {
            string directory = pending.Pop();

            string[] files;
            try
            {
                files = Directory.GetFiles(directory);
            }
            catch
            {
                // An unreadable directory is dropped together with its subfolders, and it adds
                // nothing to the skipped count.
                continue;
            }

            foreach (string file in files)
            {
                token.ThrowIfCancellationRequested();
                yield return file;
            }

            if (!recursive)
                continue;

            string[] subdirectories;
            try
            {
                subdirectories = Directory.GetDirectories(directory);
            }
            catch
            {
                continue;
            }

            foreach (string subdirectory in subdirectories)
            {
                try
                {
                    // Reparse points such as junctions and symbolic links are never pushed, so the
                    // walk stays inside the real tree and cannot loop back on itself.
                    if ((File.GetAttributes(subdirectory) & FileAttributes.ReparsePoint) != 0)
                        continue;
                }
                catch
                {
                    continue;
                }

                pending.Push(subdirectory);
            }
        }
    }

    private static CleanStat ScanRegistry(CleanItem item, CancellationToken token)
    {
        if (item.RegistryKey == null)
            return CleanStat.Empty;

        long bytes = 0;
        int count = 0;

        foreach (string name in Reg.ValueNames(item.RegistryKey))
        {
            token.ThrowIfCancellationRequested();
            // Kept names are excluded here exactly as CleanRegistry excludes them, so the count
            // matches what cleaning would remove.
            if (IsKept(item, name))
                continue;

            count++;
            bytes += ValueSize(Reg.ReadValue(item.RegistryKey, name));
        }

        return new CleanStat(bytes, count, true, 0);
    }

    private static long ValueSize(object? value)
    {
        // This is a rough estimate. A string counts two bytes per character, so "abc" gives 6. A
        // multi-string sums its lines, binary data uses its byte length, and any other type,
        // including null, counts as 8.
        return value switch
        {
            string text => text.Length * 2L,
            string[] lines => lines.Sum(line => line.Length * 2L),
            byte[] data => data.Length,
            _ => 8L,
        };
    }

    public static CleanResult Clean(CleanItem item, CancellationToken token, Action<long, int>? progress)
    {
        token.ThrowIfCancellationRequested();
        return item.Kind switch
        {
            CleanKind.RecycleBin => CleanRecycleBin(),
            CleanKind.Clipboard => CleanClipboard(),
            CleanKind.RegistryValues => CleanRegistry(item, token),
            _ => CleanFiles(item, token, progress),
        };
    }

    private static CleanResult CleanRecycleBin()
    {
        RecycleBinInfo info = NativeMethods.QueryRecycleBin();
        int items = (int)Math.Min(int.MaxValue, info.Items);
        // An already empty bin is treated as emptied even if the call fails. For example, 0 items
        // and a failed call still give Completed true.
        bool emptied = NativeMethods.EmptyRecycleBin() || items == 0;
        return new CleanResult(emptied ? info.Size : 0, emptied ? items : 0, emptied ? 0 : 1, emptied);
    }

    private static CleanResult CleanClipboard()
    {
        bool cleared = NativeMethods.ClearClipboard();
        return new CleanResult(0, cleared ? 1 : 0, cleared ? 0 : 1, cleared);
    }

    private static CleanResult CleanRegistry(CleanItem item, CancellationToken token)
    {
        if (item.RegistryKey == null)
            return CleanResult.Empty;

        long bytes = 0;
        int deleted = 0;
        int failed = 0;

        foreach (string name in Reg.ValueNames(item.RegistryKey))
        {
            token.ThrowIfCancellationRequested();
            if (IsKept(item, name))
                continue;

            // The size is read before deletion because the value cannot be measured afterwards,
            // and it is credited only if the delete succeeds.
            long size = ValueSize(Reg.ReadValue(item.RegistryKey, name));

            if (Reg.DeleteValue(item.RegistryKey, name))
            {
                bytes += size;
                deleted++;
            }
            else
            {
                failed++;
            }
        }

        return new CleanResult(bytes, deleted, failed, true);
    }

    private static CleanResult CleanFiles(CleanItem item, CancellationToken token, Action<long, int>? progress)
    {
        long bytes = 0;
        int deleted = 0;
        int failed = 0;
        var pending = new Stack<string>();
        // Every directory walked is recorded here so the empty-folder pass can try each one after
        // its files are gone.
        var visited = new List<string>();

        foreach (string raw in item.Paths)
        {
            foreach (string path in PathResolver.ExpandAll(raw))
            {
                token.ThrowIfCancellationRequested();

                if (File.Exists(path))
                {
                    if (TryDeleteFile(path, ref bytes, ref failed))
                        deleted++;
                }
                else if (Directory.Exists(path))
                {
                    // Directories are only queued at this point, so every directly named file is
                    // deleted before any folder is walked.
                    pending.Push(path);
                }
            }
        }

        while (pending.Count > 0)
        {
            token.ThrowIfCancellationRequested();
            string directory = pending.Pop();
            visited.Add(directory);

            string[] files;
            try
            {
                files = Directory.GetFiles(directory);
            }
            catch
            {
                // Unlike the scan, an unreadable directory counts as a failure here.
                failed++;
                continue;
            }

            foreach (string file in files)
            {
                token.ThrowIfCancellationRequested();
                if (TryDeleteFile(file, ref bytes, ref failed))
                    deleted++;

                // This fires whenever the deleted count is a multiple of 64, zero included, so
                // large folders report between the per-folder reports.
                if (deleted % 64 == 0)
                    progress?.Invoke(bytes, deleted);
            }

            if (item.Recursive)
            {
                try
                {
                    foreach (string subdirectory in Directory.GetDirectories(directory))
                    {
                        var info = new DirectoryInfo(subdirectory);
                        // Linked subfolders are never entered, so deletion cannot reach content
                        // outside the item's own tree.
                        if ((info.Attributes & FileAttributes.ReparsePoint) == 0)
                            pending.Push(subdirectory);
                    }
                }
                catch
                {
                    failed++;
                }
            }

            progress?.Invoke(bytes, deleted);
        }

        // 先删最深的目录；只删空目录，且保留清理项自身的根目录。
        visited.Sort((first, second) => second.Length.CompareTo(first.Length));
        // Longest first: C:\T\a\b (8 chars) comes before C:\T\a (6), so children go before
        // parents.
        // Wildcard paths are matched against the disk once here, not once per visited folder.
        List<string> roots = item.Paths.SelectMany(PathResolver.ExpandAll).ToList();
        foreach (string directory in visited)
        {
            token.ThrowIfCancellationRequested();
            // The item's own root folders are emptied but kept.
            if (IsCatalogueRoot(roots, directory))
                continue;

            try
            {
                // Only empty folders are deleted, and the delete is not recursive. A folder still
                // holding locked or skipped files stays, and errors are ignored.
                if (!Directory.EnumerateFileSystemEntries(directory).Any())
                    Directory.Delete(directory, false);
            }
            catch
            {
            }
        }

        return new CleanResult(bytes, deleted, failed, true);
    }

    /// <summary>
    /// Matches ignoring case and trailing backslashes, e.g. C:\Temp\ equals c:\temp. Roots are
    /// the item's expanded paths, so a wildcard path counts every folder it matches.
    /// </summary>
    private static bool IsCatalogueRoot(List<string> roots, string directory)
    {
        return roots.Any(root => string.Equals(
            root.TrimEnd('\\'),
            directory.TrimEnd('\\'),
            StringComparison.OrdinalIgnoreCase));
    }

    private static bool TryDeleteFile(string path, ref long bytes, ref int failed)
    {
        try
        {
            var info = new FileInfo(path);
            // Links are left alone and return false without counting a failure, so they appear in
            // neither total.
            if ((info.Attributes & FileAttributes.ReparsePoint) != 0)
                return false;

            // File.Delete refuses read-only files, so the attribute is cleared first.
            if ((info.Attributes & FileAttributes.ReadOnly) != 0)
                info.Attributes &= ~FileAttributes.ReadOnly;

            // The length is taken before deletion and added only after File.Delete returns, so
            // bytes reflect only files actually removed.
            long length = info.Length;
            File.Delete(path);
            bytes += length;
            return true;
        }
        catch
        {
            failed++;
            return false;
        }
    }

    private static bool IsKept(CleanItem item, string name)
    {
        // Value names compare case-insensitively, matching how the registry treats them.
        return item.KeepValueNames.Any(keep => string.Equals(keep, name, StringComparison.OrdinalIgnoreCase));
    }
}
