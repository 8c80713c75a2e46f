using System;
using Microsoft.Win32;

namespace CleanupToolbox.Core;

/// <summary>
/// 以 <c>HKCU\…</c> / <c>HKLM\…</c> 形式的路径读写注册表。HKLM 走 64 位视图，WOW6432Node 保持为独立的键。
/// </summary>
internal static class Reg
{
    /// <summary>A missing key reads as no values.</summary>
    public static string[] ValueNames(string path)
    {
        // OpenSubKey yields null for a missing key, which falls through to the empty array.
        using (RegistryKey key = Open(path, false))
            return key?.GetValueNames() ?? new string[0];
    }

    /// <summary>Returns the stored data unexpanded, or null when the key or value is missing.</summary>
    public static object ReadValue(string path, string name)
    {
        // Unexpanded means a REG_EXPAND_SZ value comes back with its %VAR% references intact, so
        // rewriting it keeps them.
        using (RegistryKey key = Open(path, false))
            return key?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
    }

    public static RegistryValueKind? ReadValueKind(string path, string name)
    {
        using (RegistryKey key = Open(path, false))
        {
            // GetValueKind throws for a missing value, so existence is checked first.
            if (key?.GetValue(name) == null) return null;
            return key.GetValueKind(name);
        }
    }

    public static bool ValueExists(string path, string name)
    {
        return ReadValue(path, name) != null;
    }

    /// <summary>Returns false when the value could not be deleted; a missing key has nothing to delete.</summary>
    public static bool DeleteValue(string path, string name)
    {
        try
        {
            using (RegistryKey key = Open(path, true))
            {
                // Passing false makes a missing value succeed. A missing key (null) skips the
                // delete and also returns true.
                key?.DeleteValue(name, false);
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Creates the key when needed. Denied access comes through as UnauthorizedAccessException.</summary>
    public static void Set(string path, string name, object value, RegistryValueKind kind)
    {
        Split(path, out RegistryKey root, out string subKey);
        // CreateSubKey opens the key writable and creates any missing parent keys. Only the base
        // key is disposed here; the subkey has its own using.
        using (root)
        using (RegistryKey key = root.CreateSubKey(subKey))
            key.SetValue(name, value, kind);
    }

    public static void SetString(string path, string name, string value)
    {
        Set(path, name, value, RegistryValueKind.String);
    }

    public static void SetDword(string path, string name, int value)
    {
        Set(path, name, value, RegistryValueKind.DWord);
    }

    public static void DeleteTree(string path)
    {
        Split(path, out RegistryKey root, out string subKey);
        using (root)
            root.DeleteSubKeyTree(subKey, false);
    }

    private static RegistryKey Open(string path, bool writable)
    {
        Split(path, out RegistryKey root, out string subKey);
        // The returned subkey keeps its own handle, so disposing the base key does not close it.
        // The caller disposes it.
        using (root)
            return root.OpenSubKey(subKey, writable);
    }

    private static void Split(string path, out RegistryKey root, out string subKey)
    {
        // "HKCU\Software\X" splits into hive "HKCU" and subkey "Software\X". A path without a
        // backslash gives an empty subkey, meaning the hive itself.
        int slash = path.IndexOf('\\');
        string hive = slash < 0 ? path : path.Substring(0, slash);
        subKey = slash < 0 ? string.Empty : path.Substring(slash + 1);
        if (hive.Equals("HKCU", StringComparison.OrdinalIgnoreCase))
            root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
        else if (hive.Equals("HKLM", StringComparison.OrdinalIgnoreCase))
            root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        else
            throw new ArgumentException("不支持的注册表根键：" + hive, nameof(path));
    }
}
