using System;

namespace CleanupToolbox.Core;

internal static class Hints
{
    /// <summary>Adds advice to run as administrator when the message tells of denied access.</summary>
    public static string WithPermissionHint(string message)
    {
        bool denied = message.IndexOf("拒绝", StringComparison.Ordinal) >= 0
            || message.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0
            || message.IndexOf("unauthorized", StringComparison.OrdinalIgnoreCase) >= 0;
        return denied
            ? message + Environment.NewLine + Environment.NewLine + "请右键本程序，选择“以管理员身份运行”后重试。"
            : message;
    }
}
