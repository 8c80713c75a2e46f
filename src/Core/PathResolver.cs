using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CleanupToolbox.Core;

/// <summary>把清理目录中的路径解析为本机真实存在的路径。</summary>
internal static class PathResolver
{
    private static readonly char[] Separators = { '\\', '/' };
    private static readonly char[] Wildcards = { '*', '?' };

    /// <summary>
    /// Expands environment variables and turns both separators into the platform's own, so the
    /// catalogue's backslash paths also resolve under Mono on Linux.
    /// </summary>
    public static string Expand(string path)
    {
        string expanded = Environment.ExpandEnvironmentVariables(path ?? string.Empty);
        return string.Join(Path.DirectorySeparatorChar.ToString(), expanded.Split(Separators));
    }

    /// <summary>
    /// A plain path comes back as it is. A pattern yields only what exists: a wildcard in a middle
    /// segment matches folders, in the last segment files or folders.
    /// </summary>
    public static IReadOnlyList<string> ExpandAll(string path)
    {
        string expanded = Expand(path);
        if (expanded.IndexOfAny(Wildcards) < 0)
            return new[] { expanded };

        // The root ("C:\", "/" or "\\server\share\") is kept whole, so a drive never becomes
        // drive-relative.
        string root = Path.GetPathRoot(expanded) ?? string.Empty;
        string[] segments = expanded.Substring(root.Length).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<string> current = new[] { root };

        for (int i = 0; i < segments.Length; i++)
        {
            string segment = segments[i];
            bool last = i == segments.Length - 1;
            current = segment.IndexOfAny(Wildcards) < 0
                ? current.Select(parent => Path.Combine(parent, segment))
                : current.SelectMany(parent => Match(parent, segment, last)).ToList();
        }

        return current.Where(item => File.Exists(item) || Directory.Exists(item)).ToList();
    }

    private static string[] Match(string parent, string pattern, bool last)
    {
        try
        {
            if (!Directory.Exists(parent)) return new string[0];
            return last ? Directory.GetFileSystemEntries(parent, pattern) : Directory.GetDirectories(parent, pattern);
        }
        catch
        {
            // An unreadable folder simply matches nothing.
            return new string[0];
        }
    }
}
