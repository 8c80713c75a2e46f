/*
 * Builds the list of startup entries shown to the user and switches them off and on. Load reads
 * three Run keys (current user, local machine, 32-bit local machine) and both Startup folders,
 * then adds entries remembered in DisabledStartupStore as switched-off ones. Disabling saves a
 * backup record to that store first and only then deletes the registry value or moves the file
 * away. Enabling looks the record up by Id, puts the value or file back, and removes the record.
 * Each direction reports failure as a message string and success as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CleanupToolbox.Core;
using Microsoft.Win32;

namespace CleanupToolbox.Startup
{
    /// <summary>
    /// Enumerates and toggles startup entries. Covers the classic Run keys
    /// and both Startup folders.
    /// </summary>
    internal static class StartupManager
    {
        /// <summary>
        /// Paths carry a hive prefix and are passed as-is to Reg. They are also embedded in every
        /// registry entry's Id, so existing records in the disabled store only match while these
        /// strings stay the same.
        /// </summary>
        private static readonly string LocalMachineRunPath =
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private static readonly string LocalMachineRun32Path =
            @"HKLM\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";

        private const string CurrentUserRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private static readonly string CurrentUserRunPath = @"HKCU\" + CurrentUserRunKey;

        public static IReadOnlyList<StartupEntry> Load()
        {
            var entries = new List<StartupEntry>();

            // Live sources are scanned before disabled records are merged, so a live entry takes
            // precedence over a record with the same Id.
            AddRegistryEntries(entries, CurrentUserRunPath,
                               StartupSource.CurrentUserRun,
                               "注册表 · 当前用户", adminRequired: false);
            AddRegistryEntries(entries, LocalMachineRunPath,
                               StartupSource.LocalMachineRun,
                               "注册表 · 本机", adminRequired: true);
            AddRegistryEntries(entries, LocalMachineRun32Path,
                               StartupSource.LocalMachineRun32,
                               "注册表 · 本机（32 位）", adminRequired: true);

            AddFolderEntries(entries,
                             Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                             StartupSource.UserStartupFolder,
                             "启动文件夹 · 当前用户", adminRequired: false);
            AddFolderEntries(entries,
                             Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
                             StartupSource.CommonStartupFolder,
                             "启动文件夹 · 所有用户", adminRequired: true);

            // Entries we disabled earlier are still listed, just switched off.
            foreach (var record in DisabledStartupStore.Load())
            {
                // A record whose Id matches a live entry, ignoring case, is skipped. Its value or
                // file is back in place, so it is shown once, as enabled.
                if (entries.Any(entry => string.Equals(entry.Id, record.Id,
                                                       StringComparison.OrdinalIgnoreCase)))
                    continue;

                // AdminRequired is recomputed from the stored Source name to match the flags
                // passed to the scans above. For file records, FilePath is the original location,
                // not the backup copy.
                entries.Add(new StartupEntry
                {
                    Id = record.Id,
                    Name = record.Name,
                    Command = record.Command,
                    Location = LocationText(record.Source),
                    AdminRequired = record.Source == nameof(StartupSource.LocalMachineRun)
                                    || record.Source == nameof(StartupSource.LocalMachineRun32)
                                    || record.Source == nameof(StartupSource.CommonStartupFolder),
                    Enabled = false,
                    IsFile = record.IsFile,
                    KeyPath = record.KeyPath,
                    ValueName = record.ValueName,
                    FilePath = record.IsFile ? record.OriginalPath : null,
                });
            }

            // Sort order: enabled entries first, then by location text under the current culture,
            // then by name ignoring case.
            return entries
                .OrderBy(entry => entry.Enabled ? 0 : 1)
                .ThenBy(entry => entry.Location, StringComparer.CurrentCulture)
                .ThenBy(entry => entry.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>Disables an entry. Returns an error message or null.</summary>
        public static string Disable(StartupEntry entry)
        {
            // An already-disabled entry returns null, the same result as a successful disable.
            if (!entry.Enabled) return null;

            return entry.IsFile ? DisableFile(entry) : DisableRegistry(entry);
        }

        /// <summary>Restores a previously disabled entry. Returns an error message or null.</summary>
        public static string Enable(StartupEntry entry)
        {
            // Enable needs the backup record, and the record's IsFile (not the entry's) decides
            // which restore path runs.
            if (entry.Enabled) return null;

            var record = DisabledStartupStore.Find(entry.Id);
            if (record == null)
                return "找不到该项的备份记录，无法恢复。";

            return record.IsFile ? EnableFile(record) : EnableRegistry(record);
        }

        // ------------------------------------------------------------------
        // Registry

        private static void AddRegistryEntries(List<StartupEntry> entries, string keyPath,
                                               StartupSource source, string location,
                                               bool adminRequired)
        {
            // Each value under the key becomes one entry. Its Id is "reg:" + key path + "|" +
            // value name, e.g. reg:HKCU\…\Run|Updater, which the store later matches ignoring
            // case.
            foreach (var name in Reg.ValueNames(keyPath))
            {
                var data = Reg.ReadValue(keyPath, name);
                // String data is used as-is, other non-null data through ToString, and a missing
                // value becomes an empty command.
                var command = data as string ?? data?.ToString() ?? string.Empty;

                entries.Add(new StartupEntry
                {
                    Id = "reg:" + keyPath + "|" + name,
                    Name = name,
                    Command = command,
                    Location = location,
                    Source = source,
                    AdminRequired = adminRequired,
                    IsFile = false,
                    KeyPath = keyPath,
                    ValueName = name,
                });
            }
        }

        private static void AddFolderEntries(List<StartupEntry> entries, string folder,
                                             StartupSource source, string location,
                                             bool adminRequired)
        {
            // A missing folder, or one whose listing throws, adds no entries and raises no error.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;

            string[] files;
            try { files = Directory.GetFiles(folder); }
            catch { return; }

            foreach (var file in files)
            {
                // "desktop.ini" and similar are noise.
                if (Path.GetFileName(file).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Id is "file:" plus the full path. Name drops the extension, so Updater.lnk shows
                // as Updater, while Command keeps the full path.
                entries.Add(new StartupEntry
                {
                    Id = "file:" + file,
                    Name = Path.GetFileNameWithoutExtension(file),
                    Command = file,
                    Location = location,
                    Source = source,
                    AdminRequired = adminRequired,
                    IsFile = true,
                    FilePath = file,
                });
            }
        }

        private static string DisableRegistry(StartupEntry entry)
        {
            if (string.IsNullOrEmpty(entry.KeyPath) || string.IsNullOrEmpty(entry.ValueName))
                return "该启动项无法通过注册表禁用。";

            // Remember enough to put it back exactly as it was.
            var data = Reg.ReadValue(entry.KeyPath, entry.ValueName);
            if (data == null)
                return "注册表值已不存在，请刷新列表。";

            // Only string-typed data is accepted. Anything else is refused before the store or the
            // registry is touched.
            if (!(data is string stringData))
                return "该启动项的数据类型不是字符串，未做修改。";

            // ValueKind keeps the string type read from the registry, falling back to String when
            // it cannot be read, so EnableRegistry writes back the same kind.
            var record = new DisabledStartupRecord
            {
                Id = entry.Id,
                Name = entry.Name,
                Command = entry.Command,
                Source = entry.Source.ToString(),
                IsFile = false,
                KeyPath = entry.KeyPath,
                ValueName = entry.ValueName,
                ValueKind = Reg.ReadValueKind(entry.KeyPath, entry.ValueName)?.ToString() ?? RegistryValueKind.String.ToString(),
                ValueData = stringData,
            };

            // The backup is saved before the value is deleted. If it cannot be saved nothing is
            // changed, so a value is never removed without a record to restore it from.
            if (!DisabledStartupStore.Add(record))
                return "无法写入启动项备份文件（%LOCALAPPDATA%\\CleanupToolbox），为避免无法恢复，本次未做修改。";

            // If the delete fails, the just-added record is dropped again, since the value stayed
            // in place.
            if (!Reg.DeleteValue(entry.KeyPath, entry.ValueName))
            {
                DisabledStartupStore.Remove(record.Id);
                return "删除注册表启动值失败，请以管理员身份重试。";
            }

            return null;
        }

        private static string EnableRegistry(DisabledStartupRecord record)
        {
            if (string.IsNullOrEmpty(record.KeyPath) || string.IsNullOrEmpty(record.ValueName))
                return "备份记录不完整，无法恢复。";

            // If the value exists again it is left untouched and only the stale record is dropped,
            // so nothing is overwritten.
            if (Reg.ValueExists(record.KeyPath, record.ValueName))
            {
                DisabledStartupStore.Remove(record.Id);
                return "启动项已存在，无需恢复（已移除备份记录）。";
            }

            // An empty or unknown ValueKind falls back to String.
            var kind = Enum.TryParse(record.ValueKind, out RegistryValueKind parsed)
                ? parsed
                : RegistryValueKind.String;

            try
            {
                // Null data is written as an empty string.
                Reg.Set(record.KeyPath, record.ValueName, record.ValueData ?? string.Empty, kind);
            }
            catch (Exception ex)
            {
                // On failure the record stays in the store, so enabling can be tried again.
                return "恢复注册表启动项失败：" + ex.Message;
            }

            // The record is removed only after the value has been written back.
            DisabledStartupStore.Remove(record.Id);
            return null;
        }

        // ------------------------------------------------------------------
        // Startup folder files

        private static string DisableFile(StartupEntry entry)
        {
            // The file must still be on disk; a stale list gets a message instead of a move
            // attempt.
            if (string.IsNullOrEmpty(entry.FilePath) || !File.Exists(entry.FilePath))
                return "启动文件已不存在，请刷新列表。";

            // StoredPath is a fresh name in the backup folder: a GUID in N format, an underscore,
            // then the original file name. Two files with the same name therefore do not collide
            // there.
            var record = new DisabledStartupRecord
            {
                Id = entry.Id,
                Name = entry.Name,
                Command = entry.Command,
                Source = entry.Source.ToString(),
                IsFile = true,
                OriginalPath = entry.FilePath,
                StoredPath = DisabledStartupStore.BuildDisabledFilePath(entry.FilePath),
            };

            // As with registry entries, the record is saved before the file moves, and a failed
            // save leaves the file where it is.
            if (!DisabledStartupStore.Add(record))
                return "无法写入启动项备份文件（%LOCALAPPDATA%\\CleanupToolbox），为避免无法恢复，本次未做修改。";

            try
            {
                File.Move(entry.FilePath, record.StoredPath);
            }
            catch (Exception ex)
            {
                // If the move fails, the record is dropped again because the file never left its
                // folder.
                DisabledStartupStore.Remove(record.Id);
                return "移动启动文件失败：" + ex.Message;
            }

            return null;
        }

        private static string EnableFile(DisabledStartupRecord record)
        {
            if (string.IsNullOrEmpty(record.OriginalPath) || string.IsNullOrEmpty(record.StoredPath))
                return "备份记录不完整，无法恢复。";

            // A file already at the original path is not overwritten. The record is dropped, and
            // the backup copy stays in the backup folder.
            if (File.Exists(record.OriginalPath))
            {
                DisabledStartupStore.Remove(record.Id);
                return "原位置已存在同名文件，未覆盖（已移除备份记录）。";
            }

            // A missing backup file leaves the record in place, so the entry stays listed as
            // disabled.
            if (!File.Exists(record.StoredPath))
                return "备份文件已丢失，无法恢复。";

            try
            {
                // Recreates the Startup folder if it no longer exists, so the move has a target.
                Directory.CreateDirectory(Path.GetDirectoryName(record.OriginalPath)!);
                File.Move(record.StoredPath, record.OriginalPath);
            }
            catch (Exception ex)
            {
                // On failure the record is kept, so enabling can be retried.
                return "恢复启动文件失败：" + ex.Message;
            }

            // The record is removed only after the file is back at its original path.
            DisabledStartupStore.Remove(record.Id);
            return null;
        }

        // ------------------------------------------------------------------

        private static string LocationText(string source)
        {
            // Maps the enum name saved in a record back to the same location text Load's scans
            // use. An unparsable or unlisted name falls back to the generic registry label.
            return Enum.TryParse(source, out StartupSource parsed)
                ? parsed switch
                {
                    StartupSource.CurrentUserRun => "注册表 · 当前用户",
                    StartupSource.LocalMachineRun => "注册表 · 本机",
                    StartupSource.LocalMachineRun32 => "注册表 · 本机（32 位）",
                    StartupSource.UserStartupFolder => "启动文件夹 · 当前用户",
                    StartupSource.CommonStartupFolder => "启动文件夹 · 所有用户",
                    _ => "注册表"
                }
                : "注册表";
        }
    }
}
