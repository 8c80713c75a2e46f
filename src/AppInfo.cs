namespace CleanupToolbox;

/// <summary>产品元数据：品牌、版权与标题等用户可见的单一来源。</summary>
internal static class AppInfo
{
    /// <summary>产品名称。</summary>
    public const string ProductName = "计算机清理优化工具";

    /// <summary>版权归属的公司名称。</summary>
    public const string CompanyName = "四川莱盛科技有限公司";

    /// <summary>关于窗口与窗口标题。</summary>
    public const string DisplayName = ProductName;

    /// <summary>主窗口侧边栏与页面品牌行。</summary>
    public const string BrandLine = ProductName;

    /// <summary>关于窗口版权行。</summary>
    public const string CopyrightLine = "版权：" + CompanyName;

    /// <summary>本机数据目录名。</summary>
    public const string DataFolder = "CleanupToolbox";
}
