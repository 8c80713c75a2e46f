using System;
using System.Runtime.InteropServices;

namespace CleanupToolbox.Core;

/// <summary>回收站中的总字节数与项目数。</summary>
internal readonly record struct RecycleBinInfo(long Size, long Items);

/// <summary>物理内存总量与可用量（字节）。</summary>
internal readonly record struct MemoryInfo(ulong Total, ulong Available);

/// <summary>
/// Shell / Win32 calls. The clipboard goes through user32 rather than WinForms' Clipboard class,
/// because CleanEngine calls it from worker threads.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// These three flags are combined in EmptyRecycleBin for a fully silent empty.
    /// </summary>
    private const int SHERB_NOCONFIRMATION = 0x1;
    private const int SHERB_NOPROGRESSUI = 0x2;
    private const int SHERB_NOSOUND = 0x4;

    /// <summary>
    /// Sequential layout keeps the field order the shell call reads. cbSize must hold the
    /// marshalled size before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SHQUERYRBINFO
    {
        public int cbSize;
        public long i64Size;
        public long i64NumItems;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
    {
        public int dwLength;
        public int dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHQueryRecycleBinW(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHEmptyRecycleBinW(IntPtr hwnd, string pszRootPath, int dwFlags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll")]
    private static extern int CountClipboardFormats();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool CloseClipboard();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

    [DllImport("kernel32.dll")]
    private static extern ulong GetTickCount64();

    /// <summary>All drives' recycle bins together; a failed query reads as empty.</summary>
    public static RecycleBinInfo QueryRecycleBin()
    {
        // The call rejects the struct unless cbSize matches the marshalled size.
        var info = new SHQUERYRBINFO { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO)) };
        // A null root path covers every drive's recycle bin. Any nonzero result is a failure and
        // reads as 0 bytes, 0 items.
        return SHQueryRecycleBinW(null, ref info) == 0 ? new RecycleBinInfo(info.i64Size, info.i64NumItems) : new RecycleBinInfo(0, 0);
    }

    /// <summary>Empties every recycle bin without confirmation, progress UI or sound.</summary>
    public static bool EmptyRecycleBin()
    {
        // A null root path empties the bins on every drive. A zero result is success.
        return SHEmptyRecycleBinW(IntPtr.Zero, null, SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND) == 0;
    }

    public static bool ClipboardHasContent()
    {
        // Opening fails while another window holds the clipboard. That reads as no content, and
        // ClearClipboard reports false.
        if (!OpenClipboard(IntPtr.Zero)) return false;
        // The clipboard is always closed again, even if the count throws, so other programs are
        // not locked out of it.
        try { return CountClipboardFormats() > 0; }
        finally { CloseClipboard(); }
    }

    public static bool ClearClipboard()
    {
        if (!OpenClipboard(IntPtr.Zero)) return false;
        try { return EmptyClipboard(); }
        finally { CloseClipboard(); }
    }

    public static MemoryInfo Memory()
    {
        // dwLength must be set to the marshalled size, or the call fails.
        var status = new MEMORYSTATUSEX { dwLength = Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
        // On failure both figures are 0, so callers must allow a zero total.
        return GlobalMemoryStatusEx(ref status) ? new MemoryInfo(status.ullTotalPhys, status.ullAvailPhys) : new MemoryInfo(0, 0);
    }

    /// <summary>Time since the system started.</summary>
    public static TimeSpan Uptime => TimeSpan.FromMilliseconds(GetTickCount64());
}
