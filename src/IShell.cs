namespace CleanupToolbox;

/// <summary>
/// 页面与主窗口之间的最小契约。页面不引用具体窗口类型。
/// </summary>
internal interface IShell
{
    /// <summary>在状态栏显示一行短文本。</summary>
    void SetStatus(string text);
}

/// <summary>日志中条目的严重程度。</summary>
internal enum LogLevel
{
    /// <summary>普通过程信息，用于展开操作步骤。</summary>
    Info,

    /// <summary>操作成功并产生了预期效果。</summary>
    Success,

    /// <summary>操作已执行但结果未达预期（例如部分文件被占用）。</summary>
    Warning,

    /// <summary>操作失败或异常。</summary>
    Error,
}
