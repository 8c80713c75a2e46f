using System.Diagnostics;
using System.IO;

namespace CleanupToolbox.Core;

/// <summary>像 Windows 外壳那样打开程序、管理单元、控制面板项与文件夹。</summary>
internal static class ShellRunner
{
    /// <summary>Starts a program, .msc or .cpl through the shell; false when it could not be started.</summary>
    public static bool Open(string target)
    {
        return Start(new ProcessStartInfo(target) { UseShellExecute = true });
    }

    /// <summary>Shows a file selected in Explorer, or opens a folder; false when the path is neither.</summary>
    public static bool OpenFolder(string path)
    {
        string arguments;
        if (File.Exists(path)) arguments = "/select,\"" + path + "\"";
        else if (Directory.Exists(path)) arguments = "\"" + path + "\"";
        else return false;

        return Start(new ProcessStartInfo("explorer.exe", arguments) { UseShellExecute = true });
    }

    private static bool Start(ProcessStartInfo info)
    {
        try
        {
            using (Process.Start(info))
                return true;
        }
        catch
        {
            return false;
        }
    }
}
