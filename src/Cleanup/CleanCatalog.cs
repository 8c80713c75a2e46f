/*
 * Builds the two fixed catalogs of cleanup items, junk and privacy, as arrays of CleanItem filled
 * from object initialisers. The folder paths are resolved from environment variables and known
 * folders at the moment each list is built. Some paths carry a * in a directory segment or file
 * name, so one entry can stand for many profiles or cache files. Items of kind RecycleBin and
 * Clipboard carry no Paths. Items of kind RegistryValues name an HKCU key instead of paths.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CleanupToolbox.Cleanup
{
    /// <summary>清理项目目录</summary>
    internal static class CleanCatalog
    {
        /// <summary>
        /// Falls back to C:\Windows when the SystemRoot variable is not set; it is read again on
        /// every access, not cached.
        /// </summary>
        private static string SystemRoot { get { return Environment.GetEnvironmentVariable("SystemRoot") ?? @"C:\Windows"; } }
        /// <summary>
        /// Holds a bare drive such as "C:" with no trailing separator. The Windows.old entry
        /// therefore appends "\" before Path.Combine: "C:\" and "Windows.old" give C:\Windows.old,
        /// while "C:" alone would give the drive-relative C:Windows.old.
        /// </summary>
        private static string SystemDrive { get { return Environment.GetEnvironmentVariable("SystemDrive") ?? "C:"; } }
        /// <summary>
        /// Each known-folder property calls Environment.GetFolderPath on every access, so every
        /// call of Junk or Privacy builds its paths from scratch.
        /// </summary>
        private static string UserProfile { get { return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); } }
        private static string LocalAppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); } }
        private static string RoamingAppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }
        private static string ProgramData { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); } }

        /// <summary>垃圾文件清理项目</summary>
        public static IReadOnlyList<CleanItem> Junk()
        {
            // Every call returns a new array with new CleanItem objects, so a caller may change
            // Selected-style flags on its copy without affecting later calls.
            return new CleanItem[]
            {
                new CleanItem {
                    // Entries that touch SystemRoot or ProgramData set RequiresAdmin, while the
                    // LocalAppData-only entries do not. DefaultSelected is false for system-logs,
                    // windows-old and delivery-optimization, and windows-old alone also sets
                    // Caution with a warning text.
                    Id ="user-temp", Title="用户临时文件",
                    Detail="当前账户临时目录中的安装缓存、解压残留与程序临时数据",
                    Paths=new []{ Path.Combine(LocalAppData, "Temp") }, DefaultSelected=true },
                new CleanItem {
                    Id ="win-temp", Title="Windows 临时文件",
                    Detail="系统服务与安装程序在 Windows\\Temp 中留下的临时文件",
                    Paths=new []{ Path.Combine(SystemRoot, "Temp") },
                    RequiresAdmin=true, DefaultSelected=true },
                new CleanItem {
                    Id ="update-cache", Title="系统更新缓存",
                    Detail="已下载的系统更新安装包，清理后不会影响系统运行与已安装的更新",
                    Paths=new []{ Path.Combine(SystemRoot, @"SoftwareDistribution\Download") },
                    RequiresAdmin=true, DefaultSelected=true },
                new CleanItem {
                    Id ="browser-cache", Title="浏览器缓存",
                    Detail="Chrome / Edge / Firefox 的网页缓存与代码缓存，清理后首次打开网页会稍慢",
                    Paths=new []{
                        Path.Combine(LocalAppData, @"Google\Chrome\User Data\*\Cache"),
                        Path.Combine(LocalAppData, @"Google\Chrome\User Data\*\Code Cache"),
                        Path.Combine(LocalAppData, @"Google\Chrome\User Data\*\GPUCache"),
                        Path.Combine(LocalAppData, @"Microsoft\Edge\User Data\*\Cache"),
                        Path.Combine(LocalAppData, @"Microsoft\Edge\User Data\*\Code Cache"),
                        Path.Combine(LocalAppData, @"Microsoft\Edge\User Data\*\GPUCache"),
                        Path.Combine(LocalAppData, @"Mozilla\Firefox\Profiles\*\cache2")
                    }, DefaultSelected=true },
                new CleanItem {
                    Id ="thumb-cache", Title="缩略图与图标缓存",
                    Detail="资源管理器生成的缩略图数据库，清理后会自动重建；部分文件被占用时需重启资源管理器",
                    Paths=new []{
                        Path.Combine(LocalAppData, @"Microsoft\Windows\Explorer\thumbcache_*.db"),
                        Path.Combine(LocalAppData, @"Microsoft\Windows\Explorer\iconcache_*.db"),
                        Path.Combine(LocalAppData, @"IconCache.db")
                    }, DefaultSelected=true },
                new CleanItem {
                    Id ="crash-dumps", Title="崩溃转储与错误报告",
                    Detail="程序崩溃时生成的 dmp 转储文件与 Windows 错误报告队列",
                    Paths=new []{
                        Path.Combine(LocalAppData, "CrashDumps"),
                        Path.Combine(SystemRoot, "Minidump"),
                        Path.Combine(SystemRoot, "LiveKernelReports"),
                        Path.Combine(ProgramData, @"Microsoft\Windows\WER")
                    }, RequiresAdmin=true, DefaultSelected=true },
                new CleanItem {
                    Id ="system-logs", Title="系统日志文件",
                    Detail="Windows 组件与安装过程产生的日志（不影响事件查看器中的记录）",
                    Paths=new []{ Path.Combine(SystemRoot, "Logs") },
                    RequiresAdmin=true, DefaultSelected=false },
                new CleanItem {
                    Id="recycle-bin", Title="回收站", Kind=CleanKind.RecycleBin,
                    Detail="清空回收站中的所有文件，删除后无法恢复", DefaultSelected=true },
                new CleanItem {
                    Id="windows-old", Title="旧系统安装文件",
                    Detail="升级系统后保留的 Windows.old，通常占用数 GB",
                    Paths=new []{ Path.Combine(SystemDrive + @"\", "Windows.old") },
                    RequiresAdmin=true, Caution=true, CautionText="删除后无法回滚到升级前的系统版本",
                    DefaultSelected=false },
                new CleanItem {
                    Id ="delivery-optimization", Title="传递优化缓存",
                    Detail="Windows 更新与应用商店的分发缓存，删除后仍会自动按需下载",
                    Paths=new []{ Path.Combine(SystemRoot,
                        @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache") },
                    RequiresAdmin=true, DefaultSelected=false }
            };
        }

        /// <summary>隐私痕迹清理项目</summary>
        public static IReadOnlyList<CleanItem> Privacy()
        {
            // recent-docs is the only entry that sets Recursive=false. Its AutomaticDestinations
            // and CustomDestinations subfolders are listed separately under jump-lists, so the two
            // selections stay apart. For the registry entries, KeepValueNames sets apart MRUList
            // in RunMRU and MRUListEx in WordWheelQuery, while TypedPaths names none.
            return new CleanItem[]
            {
                new CleanItem {
                    Id="recent-docs", Title="最近使用的文件",
                    Detail="开始菜单、快速访问与文件对话框中的最近打开记录",
                    Paths=new []{ Path.Combine(RoamingAppData, @"Microsoft\Windows\Recent") },
                    Recursive=false, DefaultSelected=true },
                new CleanItem {
                    Id="jump-lists", Title="跳转列表",
                    Detail="任务栏图标右键菜单中记录的最近访问目标",
                    Paths=new []{
                        Path.Combine(RoamingAppData, @"Microsoft\Windows\Recent\AutomaticDestinations"),
                        Path.Combine(RoamingAppData, @"Microsoft\Windows\Recent\CustomDestinations")
                    }, DefaultSelected=true },
                new CleanItem {
                    Id="run-mru", Title="运行窗口历史", Kind=CleanKind.RegistryValues,
                    Detail="Win+R 运行对话框中输入过的命令记录",
                    RegistryKey=@"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU",
                    KeepValueNames=new []{ "MRUList" }, DefaultSelected=true },
                new CleanItem {
                    Id="typed-paths", Title="资源管理器地址栏历史", Kind=CleanKind.RegistryValues,
                    Detail="在资源管理器地址栏中输入过的路径记录",
                    RegistryKey=@"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\TypedPaths",
                    DefaultSelected=true },
                new CleanItem {
                    Id="search-history", Title="搜索框历史记录", Kind=CleanKind.RegistryValues,
                    Detail="资源管理器搜索框中输入过的关键词",
                    RegistryKey=@"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\WordWheelQuery",
                    KeepValueNames=new []{ "MRUListEx" }, DefaultSelected=true },
                new CleanItem {
                    Id="clipboard", Title="剪贴板内容", Kind=CleanKind.Clipboard,
                    Detail="清除当前复制到剪贴板的文字、图片或文件列表", DefaultSelected=false },
                new CleanItem {
                    Id="inet-cache", Title="网页临时文件",
                    Detail="系统组件与 IE 内核程序使用的 Internet 临时文件",
                    Paths=new []{ Path.Combine(LocalAppData, @"Microsoft\Windows\INetCache") },
                    DefaultSelected=true }
            };
        }
    }
}
