/*
 * Opens the main window, switches to the system page and checks that its tiles hold machine
 * readings: a formatted memory size, the product name and at least one disk row.
 */
using System.Linq;
using CleanupToolbox.Controls;
using CleanupToolbox.Pages;
using Xunit;

namespace CleanupToolbox.Tests;

public class SystemInfoTests
{
    public SystemInfoTests() => TestEnv.Init();

    [Fact]
    public void SystemPageInTheMainWindowFillsItsTilesFromTheMachine()
    {
        TestEnv.RunSta(() =>
        {
            using var form = new MainForm();
            form.Show();
            SystemPage page = TestEnv.Find<SystemPage>(form).Single();
            TestEnv.ClickSidebar(form, "系统信息");

            InfoTile[] tiles = TestEnv.Find<InfoTile>(page);
            InfoTile memory = tiles.Single(tile => tile.Caption == "内存");
            // A whole number or one with a single decimal, a space, then B with an optional K, M,
            // G or T prefix.
            Assert.Matches(@"^\d+(\.\d)? [KMGT]?B$", memory.Value);
            Assert.EndsWith("可用", memory.Detail);
            Assert.Equal(AppInfo.ProductName, tiles.Single(tile => tile.Caption == "软件名称").Value);
            Assert.NotEmpty(TestEnv.Find<DiskRow>(page));
        });
    }
}
