namespace CleanupToolbox.Controls;

/// <summary>按钮样式。</summary>
internal enum ButtonKind
{
    /// <summary>主操作按钮。</summary>
    Primary,

    /// <summary>次要操作按钮。</summary>
    Secondary,
}
