/*
 * Checks that tweaks write and remove their registry values, both through the toggle on the tweak
 * page and by calling TweakItem directly.
 */
using System.Linq;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;
using CleanupToolbox.Pages;
using CleanupToolbox.Tweaks;
using Xunit;

namespace CleanupToolbox.Tests;

public class TweakTests
{
    private const string Advanced = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

    /// <summary>
    /// Both values are deleted first, so no earlier run's state leaks into a test.
    /// </summary>
    public TweakTests()
    {
        TestEnv.Init();
        Reg.DeleteValue(Advanced, "HideFileExt");
        Reg.DeleteValue(Advanced, "Hidden");
    }

    private static TweakItem Tweak(string valueName) => TweakCatalog.All().Single(item => item.ValueName == valueName);

    [Fact]
    public void PageRowSwitchedOnAppliesItsTweakAndSwitchedOffRevertsIt()
    {
        TestEnv.RunSta(() =>
        {
            using var form = new MainForm();
            form.Show();
            TweakPage page = TestEnv.Find<TweakPage>(form).Single();
            TestEnv.ClickSidebar(form, "系统优化");
            TweakRow row = TestEnv.Find<TweakRow>(page).Single(candidate => candidate.Item.ValueName == "HideFileExt");
            ToggleSwitch toggle = TestEnv.Find<ToggleSwitch>(row).Single();

            toggle.Checked = true;
            // The row's state is polled while window messages are pumped, so the wait also lets
            // the change finish.
            TestEnv.PumpUntil(() => row.Applied);
            Assert.Equal(0, Reg.ReadValue(Advanced, "HideFileExt"));

            toggle.Checked = false;
            TestEnv.PumpUntil(() => !row.Applied);
            // HideFileExt has no default value, so switching it off deletes the value instead of
            // writing one.
            Assert.False(Reg.ValueExists(Advanced, "HideFileExt"));
        });
    }

    [Fact]
    public void RevertDeletesAValueWhoseDefaultIsAbsenceAndWritesAnyOtherDefault()
    {
        TweakItem extensions = Tweak("HideFileExt");
        extensions.Apply();
        extensions.Revert();
        Assert.False(Reg.ValueExists(Advanced, "HideFileExt"));

        TweakItem hidden = Tweak("Hidden");
        hidden.Apply();
        Assert.True(hidden.IsApplied());
        hidden.Revert();
        // Hidden reverts to its default of 2, which differs from the tuned 1, so IsApplied is
        // false afterwards.
        Assert.Equal(2, Reg.ReadValue(Advanced, "Hidden"));
        Assert.False(hidden.IsApplied());
        Reg.DeleteValue(Advanced, "Hidden");
    }
}
