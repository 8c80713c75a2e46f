/*
 * Checks sidebar navigation in the main window: clicking each entry leaves exactly one page
 * visible and starts the status label with that entry's name.
 */
using System.Linq;
using System.Windows.Forms;
using CleanupToolbox.Pages;
using Xunit;

namespace CleanupToolbox.Tests;

public class MainWindowTests
{
    public MainWindowTests() => TestEnv.Init();

    [Fact]
    public void EachSidebarEntryShowsItsPageAndItsStatusReachesTheStatusLine()
    {
        TestEnv.RunSta(() =>
        {
            using var form = new MainForm();
            form.Show();
            Label status = (Label)form.Controls.Find("status", true).Single();
            Assert.Equal(AppInfo.DisplayName, form.Text);

            string[] entries = { "垃圾清理", "隐私痕迹清理", "启动项管理", "系统优化", "系统信息" };
            // Pages are taken in control-tree order, which has to match the sidebar order because
            // pages[i] is compared with entry i.
            IToolPage[] pages = TestEnv.Find<UserControl>(form).OfType<IToolPage>().ToArray();
            Assert.Equal(entries.Length, pages.Length);
            for (int i = 0; i < entries.Length; i++)
            {
                TestEnv.ClickSidebar(form, entries[i]);
                Assert.StartsWith(entries[i], status.Text);
                Control shown = (Control)pages.Single(page => ((Control)page).Visible);
                Assert.Same(pages[i], shown);
            }
        });
    }
}
