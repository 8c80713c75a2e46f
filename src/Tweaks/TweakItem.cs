using CleanupToolbox.Core;

namespace CleanupToolbox.Tweaks;

/// <summary>
/// One system tweak: a single DWORD registry value. Apply writes the tuned value; Revert restores
/// the Windows default, deleting the value where the default is its absence.
/// </summary>
internal sealed class TweakItem
{
    public string Title { get; init; } = string.Empty;

    public string Detail { get; init; } = string.Empty;

    /// <summary>一句话说明何时生效。</summary>
    public string Effect { get; init; } = string.Empty;

    public bool RequiresRestart { get; init; }

    /// <summary>System-level (HKLM) settings need an administrator.</summary>
    public bool RequiresAdmin { get; init; }

    public string KeyPath { get; init; } = string.Empty;

    public string ValueName { get; init; } = string.Empty;

    public int TunedValue { get; init; }

    /// <summary>The Windows default; null when the default is the value's absence.</summary>
    public int? DefaultValue { get; init; }

    public bool IsApplied()
    {
        return Reg.ReadValue(KeyPath, ValueName) is int current && current == TunedValue;
    }

    public void Apply()
    {
        Reg.SetDword(KeyPath, ValueName, TunedValue);
    }

    public void Revert()
    {
        if (DefaultValue is int value) Reg.SetDword(KeyPath, ValueName, value);
        else Reg.DeleteValue(KeyPath, ValueName);
    }
}
