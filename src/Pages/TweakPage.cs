using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;
using CleanupToolbox.Tweaks;

namespace CleanupToolbox.Pages
{
    /// <summary>
    /// System tweaks: one switch per registry setting, each restorable to the Windows default on its
    /// own.
    /// </summary>
    internal sealed class TweakPage : UserControl, IToolPage
    {
        private readonly IShell _shell;
        private readonly List<TweakRow> _rows = new List<TweakRow>();
        private Panel _listPanel;
        private LogView _log;
        private bool _busy;

        public TweakPage(IShell shell)
        {
            _shell = shell;
            Dock = DockStyle.Fill;
            BackColor = Theme.Background;
            Margin = Padding.Empty;

            BuildUi();
            foreach (TweakItem item in TweakCatalog.All())
            {
                TweakRow row = new TweakRow(item);
                // The async handler awaits ToggleAsync, which catches the Apply/Revert failures
                // itself.
                row.ToggleRequested += async (_, __) => await ToggleAsync(row);
                _rows.Add(row);
                _listPanel.Controls.Add(row);
            }
            // States are read when the page first loads, and again on each refresh click.
            Load += (_, __) => RefreshStates();
        }

        private void BuildUi()
        {
            TableLayoutPanel root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.Background,
                ColumnCount = 1,
                RowCount = 4,
                Margin = Padding.Empty,
                Padding = new Padding(16, 14, 16, 12)
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // The header and toolbar have fixed heights (84, 74), the log is 118 high, and the
            // item list takes the rest.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 74F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 118F));

            CardPanel headerCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 12) };
            headerCard.Controls.Add(new PageHeader("系统优化", "调整常用的系统与资源管理器设置，每一项都可以单独恢复为 Windows 默认") { Dock = DockStyle.Fill });

            CardPanel toolbarCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 10) };
            ModernButton refreshButton = Ui.Button("刷新状态", ButtonKind.Secondary, 96, 32, 9.2F);
            refreshButton.Location = new Point(18, 16);
            refreshButton.Click += (_, __) => RefreshStates();
            ModernButton restartButton = Ui.Button("重启资源管理器", ButtonKind.Secondary, 132, 32, 9.2F);
            restartButton.Location = new Point(refreshButton.Right + 8, 16);
            restartButton.Click += (_, __) => RestartExplorer();
            toolbarCard.Controls.Add(refreshButton);
            toolbarCard.Controls.Add(restartButton);

            CardPanel listCard = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };
            Panel listHeader = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Theme.Card };
            Label listTitle = Ui.Text("优化项目", 9.6F, Theme.Text, FontStyle.Bold);
            listTitle.Location = new Point(20, 12);
            listHeader.Controls.Add(listTitle);
            _listPanel = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Card, AutoScroll = true };
            // Rows are placed by hand, not docked, so each resize of the list recomputes their
            // bounds.
            _listPanel.Resize += (_, __) => LayoutRows();
            // The header is added last, so it is docked first and the list fills the rest.
            listCard.Controls.Add(_listPanel);
            listCard.Controls.Add(listHeader);

            _log = new LogView { Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 0) };

            root.Controls.Add(headerCard, 0, 0);
            root.Controls.Add(toolbarCard, 0, 1);
            root.Controls.Add(listCard, 0, 2);
            root.Controls.Add(_log, 0, 3);
            Controls.Add(root);
        }

        /// <summary>
        /// True for an item that needs elevation this process does not have.
        /// </summary>
        private static bool AdminUnavailable(TweakItem item) => item.RequiresAdmin && !AdminHelper.IsAdmin;

        private void RefreshStates()
        {
            foreach (TweakRow row in _rows)
                row.SetState(row.Item.IsApplied(), AdminUnavailable(row.Item));
            _log.Append(LogLevel.Info, "已读取 " + _rows.Count + " 个优化项的当前状态。");
        }

        private async Task ToggleAsync(TweakRow row)
        {
            TweakItem item = row.Item;
            // Only one change runs at a time. A toggle during another one is undone rather than
            // queued.
            if (_busy)
            {
                // The switch may already show the new position; put it back to the real state.
                row.SetState(row.Applied, AdminUnavailable(item));
                return;
            }
            if (AdminUnavailable(item))
            {
                MessageBox.Show(this, "该优化项修改系统级设置（HKLM），需要以管理员身份运行本程序后才能修改。", "需要管理员权限", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _busy = true;
            row.SetBusy(true);
            // The switch's position when clicked is the requested target: on means apply, off
            // means revert.
            bool apply = row.SwitchChecked;
            string action = apply ? "应用" : "恢复默认";
            _shell.SetStatus("正在" + action + "：" + item.Title);
            try
            {
                // The registry work runs off the UI thread. The await resumes on the UI thread, so
                // the log and status updates below run there.
                await Task.Run(() => { if (apply) item.Apply(); else item.Revert(); });
                _log.Append(LogLevel.Success, "已" + action + "“" + item.Title + "”" + (item.RequiresRestart ? "，重启后生效。" : "。"));
                _shell.SetStatus("已" + action + "：" + item.Title);
            }
            catch (Exception exception)
            {
                _log.Append(LogLevel.Error, action + "“" + item.Title + "”失败：" + exception.Message);
                _shell.SetStatus(action + "失败：" + item.Title);
            }
            finally
            {
                // The row shows what the registry now holds, whether or not the change went through.
                row.SetState(item.IsApplied(), AdminUnavailable(item));
                row.SetBusy(false);
                // The busy flag is cleared last, after the row is refreshed, so another toggle
                // cannot start against a stale row.
                _busy = false;
            }
        }

        private void RestartExplorer()
        {
            foreach (Process process in Process.GetProcessesByName("explorer"))
            {
                using (process)
                {
                    // Each process gets up to 5 seconds to exit. A process that cannot be ended is
                    // logged, and the rest are still tried.
                    try { process.Kill(); process.WaitForExit(5000); }
                    catch (Exception exception) { _log.Append(LogLevel.Warning, "结束资源管理器进程失败：" + exception.Message); }
                }
            }

            // Explorer is started again even if some of the kills failed.
            if (ShellRunner.Open("explorer.exe"))
            {
                _log.Append(LogLevel.Success, "资源管理器已重新启动。");
                _shell.SetStatus("资源管理器已重新启动");
            }
            else
            {
                _log.Append(LogLevel.Error, "无法启动资源管理器。");
                _shell.SetStatus("无法启动资源管理器");
            }
        }

        private void LayoutRows()
        {
            // 18px is left for the vertical scrollbar when it shows, and rows are never narrower
            // than 300px.
            int width = Math.Max(300, _listPanel.ClientSize.Width - (_listPanel.VerticalScroll.Visible ? 18 : 0));
            for (int index = 0; index < _rows.Count; index++)
                _rows[index].SetBounds(0, _listPanel.AutoScrollPosition.Y + index * 64, width, 64);
        }

        public void OnActivated()
        {
            _shell.SetStatus("系统优化");
        }
    }
}
