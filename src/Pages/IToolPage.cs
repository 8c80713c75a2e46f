namespace CleanupToolbox.Pages;

/// <summary>
/// 每个工具页面必须实现的契约。
/// </summary>
internal interface IToolPage
{
    /// <summary>页面被切换到前台时调用，用于按需加载。</summary>
    void OnActivated();
}
