using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace CleanupToolbox.Core;

/// <summary>把操作记录追加到本机数据目录下的日志文件。</summary>
internal static class Logger
{
    /// <summary>
    /// One lock serialises appends from the UI and worker threads, so lines are not interleaved and
    /// writes do not collide on the file.
    /// </summary>
    private static readonly object SyncRoot = new object();

    /// <summary>The full log; the pages' log panels keep only recent lines.</summary>
    public static string LogFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppInfo.DataFolder, "CleanupToolbox.log");

    public static void Warn(string message) => Write(LogLevel.Warning, message);

    public static void Error(string message) => Write(LogLevel.Error, message);

    public static void Success(string message) => Write(LogLevel.Success, message);

    public static string LevelText(LogLevel level)
    {
        // Any unlisted level, Info included, shows as the info text.
        return level switch
        {
            LogLevel.Success => "成功",
            LogLevel.Warning => "警告",
            LogLevel.Error => "错误",
            _ => "信息",
        };
    }

    public static Color LevelColor(LogLevel level)
    {
        // Any unlisted level, Info included, gets the accent colour.
        return level switch
        {
            LogLevel.Success => Theme.Success,
            LogLevel.Warning => Theme.Warning,
            LogLevel.Error => Theme.Danger,
            _ => Theme.Primary,
        };
    }

    private static void Write(LogLevel level, string message)
    {
        // Each line is the local time in brackets, the level text, two spaces, then the message.
        string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}  {2}{3}", DateTime.Now, LevelText(level), message, Environment.NewLine);
        // Logging never breaks the operation it describes, so write failures are dropped.
        try
        {
            lock (SyncRoot)
            {
                // The folder is recreated on each write, so logging resumes even if the data
                // folder is deleted while running. CreateDirectory does nothing when the folder
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
                File.AppendAllText(LogFilePath, line, Encoding.UTF8);
            }
        }
        catch
        {
        }
    }
}
