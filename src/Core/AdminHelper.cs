using System.Security.Principal;

namespace CleanupToolbox.Core;

internal static class AdminHelper
{
    /// <summary>进程是否以管理员身份（提升权限）运行。</summary>
    public static bool IsAdmin { get; } = CheckAdmin();

    /// <summary>
    /// Runs once, when the class is first used. Any failure to read the identity counts as not
    /// elevated.
    /// </summary>
    private static bool CheckAdmin()
    {
        try
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }
}
