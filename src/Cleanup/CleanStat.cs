/*
 * These records carry a scan's estimate and a clean's outcome. HasContent needs positive bytes or
 * files, and each Empty means nothing found but completed.
 */
namespace CleanupToolbox.Cleanup;

/// <summary>一次扫描得到的可回收量。</summary>
internal readonly record struct CleanStat(long Bytes, int Files, bool Accessible, int Skipped)
{
    /// <summary>条目存在可清理内容。</summary>
    public bool HasContent => Bytes > 0 || Files > 0;

    public static CleanStat Empty => new(0, 0, true, 0);
}

/// <summary>一次清理实际节省的空间。</summary>
internal readonly record struct CleanResult(long Bytes, int Deleted, int Failed, bool Completed)
{
    public static CleanResult Empty => new(0, 0, 0, true);
}
