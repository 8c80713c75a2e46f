namespace CleanupToolbox.Cleanup;

/// <summary>清理项类别。不同类别走不同的扫描/清理路径。</summary>
internal enum CleanKind
{
    /// <summary>文件或目录，按路径递归删除。</summary>
    Files,

    /// <summary>回收站，走 Shell API。</summary>
    RecycleBin,

    /// <summary>剪贴板，走 Win32 API。</summary>
    Clipboard,

    /// <summary>删除注册表键下的全部值，保留键本身。</summary>
    RegistryValues,
}

/// <summary>
/// 一个可选的清理目标。纯数据，不含任何行为。
/// </summary>
internal sealed class CleanItem
{
    /// <summary>稳定的标识。</summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>列表中的显示名称。</summary>
    public string Title { get; init; } = string.Empty;

    /// <summary>一行说明，写清会被删除什么。</summary>
    public string Detail { get; init; } = string.Empty;

    /// <summary>
    /// Any value other than RecycleBin, Clipboard or RegistryValues takes the file path in
    /// CleanEngine. Paths and Recursive apply only there; RegistryKey and KeepValueNames apply only
    /// to RegistryValues.
    /// </summary>
    public CleanKind Kind { get; init; } = CleanKind.Files;

    /// <summary>
    /// 目标路径。含 <c>%TEMP%</c> 等环境变量的路径会被解析为若干个真实目录。
    /// </summary>
    public string[] Paths { get; init; } = [];

    /// <summary>是否递归进入子目录。</summary>
    public bool Recursive { get; init; } = true;

    /// <summary>注册表键路径（<see cref="CleanKind.RegistryValues"/> 专用）。</summary>
    public string? RegistryKey { get; init; }

    /// <summary>清理中要保留的值名。</summary>
    public string[] KeepValueNames { get; init; } = [];

    public bool DefaultSelected { get; init; } = true;

    /// <summary>需要管理员权限才能清理。</summary>
    public bool RequiresAdmin { get; init; }

    /// <summary>执行前需要二次确认的操作。</summary>
    public bool Caution { get; init; }

    public string? CautionText { get; init; }
}
