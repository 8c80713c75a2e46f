/*
 * Holds one reading of system facts as ready-to-show strings plus numeric used-space ratios. Every
 * property is init-only, so a snapshot is filled once through an object initializer and afterwards
 * only read. Each drive's used share is worked out on demand from its byte counts; for example,
 * 100 total and 25 free give 1 − 0.25 = 0.75.
 */
using System.Collections.Generic;

namespace CleanupToolbox.SysInfo;

/// <summary>一次读取的系统信息，已格式化为界面文本。</summary>
internal sealed class SystemSnapshot
{
    public string OsName { get; init; } = string.Empty;
    public string OsVersion { get; init; } = string.Empty;
    public string OsBuild { get; init; } = string.Empty;
    public string MachineName { get; init; } = string.Empty;
    public string UserName { get; init; } = string.Empty;
    public string CpuName { get; init; } = string.Empty;
    public string CpuCores { get; init; } = string.Empty;
    public string MemoryTotal { get; init; } = string.Empty;
    public string MemoryAvailable { get; init; } = string.Empty;
    public string Uptime { get; init; } = string.Empty;
    public string DotNetVersion { get; init; } = string.Empty;
    public string SystemDriveFree { get; init; } = string.Empty;
    public string SystemDriveDetail { get; init; } = string.Empty;

    /// <summary>Used share of the system drive, 0..1.</summary>
    public double SystemDriveRatio { get; init; }

    /// <summary>
    /// Starts as an empty array, so a snapshot built without drives gives an empty list instead of
    /// null.
    /// </summary>
    public IReadOnlyList<DriveSnapshot> Drives { get; init; } = new DriveSnapshot[0];
}

/// <summary>一个逻辑磁盘的容量。</summary>
internal readonly record struct DriveSnapshot(string Name, string Label, string Format, long TotalBytes, long FreeBytes)
{
    /// <summary>Used share of the drive; a zero total gives 0.</summary>
    public double UsedRatio => TotalBytes <= 0 ? 0 : 1.0 - (double)FreeBytes / TotalBytes;
}
