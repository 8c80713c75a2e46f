/*
 * Supplies the fixed set of system tweaks, each bound to one registry DWORD that TweakItem reads,
 * writes or deletes. Callers list them all or pick entries by ValueName.
 */
using System.Collections.Generic;

namespace CleanupToolbox.Tweaks;

/// <summary>系统优化项目目录</summary>
internal static class TweakCatalog
{
    private const string ExplorerAdvanced = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

    public static IReadOnlyList<TweakItem> All()
    {
        // A new array is built on every call, so each caller gets its own item instances. Only the
        // Hidden entry sets DefaultValue, so reverting any other entry deletes its value rather
        // than writing one.
        return new[]
        {
            new TweakItem {
                Title = "显示文件扩展名", Detail = "在资源管理器中显示 .exe、.txt 等文件扩展名，便于识别伪装文件",
                Effect = "刷新窗口后生效", KeyPath = ExplorerAdvanced, ValueName = "HideFileExt", TunedValue = 0 },
            new TweakItem {
                Title = "显示隐藏的文件和文件夹", Detail = "在资源管理器中显示带隐藏属性的文件与文件夹",
                Effect = "刷新窗口后生效", KeyPath = ExplorerAdvanced, ValueName = "Hidden", TunedValue = 1, DefaultValue = 2 },
            new TweakItem {
                Title = "取消启动程序延迟", Detail = "登录后立即运行启动项，而不是等待系统空闲",
                RequiresRestart = true, KeyPath = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\Serialize",
                ValueName = "StartupDelayInMSec", TunedValue = 0 },
            new TweakItem {
                Title = "关闭 Windows 错误报告", Detail = "程序崩溃时不再收集与上传错误报告，减少转储文件",
                Effect = "立即生效", RequiresAdmin = true,
                KeyPath = @"HKLM\SOFTWARE\Microsoft\Windows\Windows Error Reporting", ValueName = "Disabled", TunedValue = 1 },
        };
    }
}
