using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CleanupToolbox.Core;

namespace CleanupToolbox.Startup
{
    /// <summary>
    /// Remembers startup entries the tool switched off so they can be switched
    /// back on later.
    ///
    /// Registry values are kept as text in a small data file and written back
    /// on restore. Startup-folder files cannot be disabled any other way, so
    /// they get moved into a backup folder.
    /// Both live under %LOCALAPPDATA%, never next to the executable.
    /// </summary>
    internal sealed class DisabledStartupRecord
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Command { get; set; } = string.Empty;

        public string Source { get; set; } = nameof(StartupSource.CurrentUserRun);

        public bool IsFile { get; set; }

        /// <summary>Registry case: key path and value name.</summary>
        public string KeyPath { get; set; }

        public string ValueName { get; set; }

        public string ValueKind { get; set; }

        public string ValueData { get; set; }

        /// <summary>Folder case: where the file sat and where we moved it.</summary>
        public string OriginalPath { get; set; }

        public string StoredPath { get; set; }
    }

    /// <summary>
    /// The store file holds one record per line with 11 tab-separated fields, each escaped so tabs
    /// or line breaks in values cannot break the layout. Add and Remove reread the whole file and
    /// rewrite it.
    /// </summary>
    internal static class DisabledStartupStore
    {
        /// <summary>
        /// Each single read or write of the store file runs under this lock.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private static readonly string DataDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                         AppInfo.DataFolder);

        private static readonly string StorePath = Path.Combine(DataDirectory, "disabled-startup.dat");

        public static string DisabledFilesDirectory =>
            Path.Combine(DataDirectory, "DisabledStartup");

        public static List<DisabledStartupRecord> Load(bool nullOnError = false)
        {
            lock (SyncRoot)
            {
                var records = new List<DisabledStartupRecord>();

                try
                {
                    if (!File.Exists(StorePath))
                        return records;

                    foreach (var line in File.ReadAllLines(StorePath))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        var parts = line.Split('\t');
                        // Lines with fewer than 11 fields are skipped, and extra fields are
                        // ignored.
                        if (parts.Length < 11) continue;

                        records.Add(new DisabledStartupRecord
                        {
                            Id = Decode(parts[0]) ?? string.Empty,
                            Name = Decode(parts[1]) ?? string.Empty,
                            Command = Decode(parts[2]) ?? string.Empty,
                            Source = Decode(parts[3]) ?? nameof(StartupSource.CurrentUserRun),
                            IsFile = parts[4] == "1",
                            KeyPath = Decode(parts[5]),
                            ValueName = Decode(parts[6]),
                            ValueKind = Decode(parts[7]),
                            ValueData = Decode(parts[8]),
                            OriginalPath = Decode(parts[9]),
                            StoredPath = Decode(parts[10]),
                        });
                    }

                    return records;
                }
                catch (Exception ex)
                {
                    // Records parsed before the error are still returned, so a failed read shows
                    // up as fewer records, not as an exception. Add and Remove ask for null
                    // instead, so they never save a partial list over the other records.
                    Logger.Warn("读取已禁用启动项失败：" + ex.Message);
                    return nullOnError ? null : records;
                }
            }
        }

        public static bool Save(List<DisabledStartupRecord> records)
        {
            lock (SyncRoot)
            {
                try
                {
                    Directory.CreateDirectory(DataDirectory);

                    var lines = new List<string>(records.Count);
                    foreach (var record in records)
                    {
                        lines.Add(string.Join("\t", new[]
                        {
                            Encode(record.Id),
                            Encode(record.Name),
                            Encode(record.Command),
                            Encode(record.Source),
                            record.IsFile ? "1" : "0",
                            Encode(record.KeyPath),
                            Encode(record.ValueName),
                            Encode(record.ValueKind),
                            Encode(record.ValueData),
                            Encode(record.OriginalPath),
                            Encode(record.StoredPath),
                        }));
                    }

                    // The file is rewritten in full each time; an empty list leaves an empty file.
                    File.WriteAllLines(StorePath, lines, Encoding.UTF8);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Warn("保存已禁用启动项失败：" + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Null and empty both encode to an empty field, and Decode turns that back into null. Load
        /// restores non-null defaults where they are needed. For example "a\tb" is stored as
        /// "a%09b".
        /// </summary>
        private static string Encode(string value) =>
            string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);

        private static string Decode(string value) =>
            string.IsNullOrEmpty(value) ? null : Uri.UnescapeDataString(value);

        public static DisabledStartupRecord Find(string id)
        {
            return Load().FirstOrDefault(record => string.Equals(record.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public static bool Add(DisabledStartupRecord record)
        {
            var records = Load(nullOnError: true);
            if (records == null) return false;
            // Any record with the same Id is replaced, so each Id has at most one record.
            records.RemoveAll(existing => string.Equals(existing.Id, record.Id, StringComparison.OrdinalIgnoreCase));
            records.Add(record);
            return Save(records);
        }

        public static bool Remove(string id)
        {
            var records = Load(nullOnError: true);
            if (records == null) return false;
            records.RemoveAll(existing => string.Equals(existing.Id, id, StringComparison.OrdinalIgnoreCase));
            return Save(records);
        }

        public static string BuildDisabledFilePath(string originalPath)
        {
            // The folder is created here so the later File.Move has a target.
            Directory.CreateDirectory(DisabledFilesDirectory);

            // The GUID prefix keeps equal file names from both Startup folders apart, e.g. "<32
            // hex digits>_App.lnk".
            var name = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(originalPath);
            return Path.Combine(DisabledFilesDirectory, name);
        }
    }

    internal sealed class StartupEntry
    {
        /// <summary>Stable across reloads: registry key|value, or file path.</summary>
        public string Id { get; init; } = string.Empty;

        public string Name { get; init; } = string.Empty;

        public string Command { get; init; } = string.Empty;

        public string Location { get; init; } = string.Empty;

        public StartupSource Source { get; init; }

        /// <summary>True when the entry lives somewhere that needs elevation to change.</summary>
        public bool AdminRequired { get; init; }

        /// <summary>
        /// Toggling is file-based (startup folders) rather than a registry value.
        /// </summary>
        public bool IsFile { get; init; }

        /// <summary>Registry entries: the Run key path and value name.</summary>
        public string KeyPath { get; init; }

        public string ValueName { get; init; }

        /// <summary>Startup-folder entries: the real file path on disk.</summary>
        public string FilePath { get; init; }

        /// <summary>
        /// Only entries rebuilt from backup records are created as disabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// File entries can always be toggled. Registry entries need both a key path and a value
        /// name.
        /// </summary>
        public bool CanToggle => IsFile
            || !string.IsNullOrEmpty(KeyPath) && !string.IsNullOrEmpty(ValueName);
    }
}
