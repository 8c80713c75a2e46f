/*
 * Gathers a one-time picture of the machine and returns it as a SystemSnapshot of display strings
 * plus a drive list. It covers OS name, version and build from the registry, CPU name, memory,
 * uptime, fixed and removable disks, and the installed .NET Framework 4 release. Each registry
 * read has a fallback, so a missing value shows as placeholder text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CleanupToolbox.Core;

namespace CleanupToolbox.SysInfo
{
    /// <summary>Collects a one-shot snapshot of the host.</summary>
    internal static class SystemInfoProvider
    {
        public static SystemSnapshot Get()
        {
            var name = Reg.ReadValue(
                @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                "ProductName") as string ?? "Windows";
            var release = Reg.ReadValue(
                @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                "DisplayVersion") as string ?? string.Empty;
            var build = Reg.ReadValue(
                @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                "CurrentBuild") as string ?? string.Empty;
            // UBR is only used when it reads back as an int; otherwise it is 0. Build 22631 with
            // UBR 3007 becomes 22631.3007 in OsBuild.
            var ubr = Reg.ReadValue(
                @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                "UBR") as int? ?? 0;

            // Without a processor name, the CPU line shows only the OS architecture.
            var cpu = Reg.ReadValue(
                @"HKLM\HARDWARE\DESCRIPTION\System\CentralProcessor\0",
                "ProcessorNameString") as string
                ?? (Environment.Is64BitOperatingSystem ? "x64" : "x86");

            var memory = NativeMethods.Memory();
            var uptime = NativeMethods.Uptime;

            // --- Disks --------------------------------------------------
            var drives = new List<DriveSnapshot>();
            long systemFree = 0;
            long systemTotal = 0;
            // The system drive root comes from the system directory, e.g. C:\Windows\system32
            // gives C:\, with C:\ as the fallback.
            var systemRoot = string.IsNullOrEmpty(Environment.SystemDirectory) ? @"C:\" : Path.GetPathRoot(Environment.SystemDirectory) ?? @"C:\";

            // A failure while enumerating is logged and keeps the drives gathered so far. The
            // system drive then reads as 0 bytes if it was not reached.
            try
            {
                foreach (var d in DriveInfo.GetDrives())
                {
                    if (!d.IsReady) continue;
                    // Skip CD-ROM / ramdisk-style drives; keep fixed + removable.
                    if (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Removable)
                        continue;

                    string? label;
                    string? fmt;
                    // Label and format reads can fail on their own; the drive is still listed,
                    // with empty text for both.
                    try { label = d.VolumeLabel; fmt = d.DriveFormat; }
                    catch { label = string.Empty; fmt = string.Empty; }

                    var snap = new DriveSnapshot(
                        d.Name.TrimEnd('\\'),
                        label,
                        fmt,
                        d.TotalSize,
                        d.AvailableFreeSpace);
                    drives.Add(snap);

                    // Names are compared without the trailing backslash and ignoring case, so c:\
                    // and C:\ both match C:.
                    if (string.Equals(d.Name.TrimEnd('\\'), systemRoot.TrimEnd('\\'),
                                      StringComparison.OrdinalIgnoreCase))
                    {
                        systemFree = snap.FreeBytes;
                        systemTotal = snap.TotalBytes;
                    }
                }
            }
            catch (Exception ex) { Logger.Warn("读取磁盘信息失败：" + ex.Message); }

            // SystemDriveRatio is the used fraction: 500 GB total with 125 GB free gives 0.75. A
            // zero total gives 0 rather than dividing by zero.
            return new SystemSnapshot
            {
                OsName = name,
                OsVersion = string.IsNullOrEmpty(release) ? "未知版本" : release,
                OsBuild = string.IsNullOrEmpty(build) ? "—" : $"{build}.{ubr}",
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                CpuName = cpu.Trim(),
                CpuCores = $"{Environment.ProcessorCount} 个逻辑处理器",
                MemoryTotal = Fmt.Bytes((long)memory.Total),
                MemoryAvailable = Fmt.Bytes((long)memory.Available) + " 可用",
                Uptime = Fmt.Duration(uptime),
                DotNetVersion = RuntimeVersionText(),
                SystemDriveFree = Fmt.Bytes(systemFree) + " 可用",
                SystemDriveDetail = Fmt.Bytes(systemTotal) + " 总容量  ·  已用 " + Fmt.Bytes(systemTotal - systemFree),
                SystemDriveRatio = systemTotal <= 0 ? 0 : 1.0 - (double)systemFree / systemTotal,
                Drives = drives,
            };
        }

        private static string RuntimeVersionText()
        {
            // .NET Framework release numbers.
            var release = Reg.ReadValue(
                @"HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full",
                "Release") as int? ?? 0;

            // Thresholds are checked from highest down, and the first one the release number
            // reaches wins. For example, 528040 up to 533319 reads as 4.8, and a missing value (0)
            // falls through to 4.x.
            var text = release >= 533320 ? "4.8.1" :
                       release >= 528040 ? "4.8" :
                       release >= 461808 ? "4.7.2" :
                       release >= 461308 ? "4.7.1" :
                       release >= 460798 ? "4.7" :
                       release >= 394802 ? "4.6.2" :
                       release >= 394254 ? "4.6.1" :
                       release >= 393295 ? "4.6" :
                       release >= 379893 ? "4.5.2" :
                       release >= 378675 ? "4.5.1" :
                       release >= 378389 ? "4.5" : "4.x";

            return ".NET Framework " + text;
        }
    }
}
