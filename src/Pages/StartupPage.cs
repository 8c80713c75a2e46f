/*
 * Lists the startup entries returned by StartupManager.Load and lets each one be disabled or
 * enabled again, with a combo box that filters the list. Reload reads every entry into
 * _allEntries, then ApplyFilter rebuilds one StartupRow per matching entry, and LayoutRows stacks
 * those rows by hand. ToggleAsync runs the enable or disable call on a worker thread and then
 * calls Reload to rebuild the list. One _busy flag, set and cleared on the UI thread, keeps Reload
 * and ToggleAsync from overlapping. The first read happens on the Load event, not in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;
using CleanupToolbox.Startup;

namespace CleanupToolbox.Pages
{
    /// <summary>
    /// Startup item manager: lists startup entries and lets them be disabled
    /// or enabled again.
    /// </summary>
    internal sealed class StartupPage : UserControl, IToolPage
    {
        private readonly IShell _shell;

        private CardPanel _listCard;
        private Panel _listPanel;
        private Label _emptyLabel;
        private Label _countLabel;
        private Label _adminLabel;
        private ModernButton _refreshButton;
        private FlatComboBox _filterBox;
        private LogView _log;

        /// <summary>
        /// Rows currently shown in _listPanel. The page owns them, and ApplyFilter disposes and
        /// replaces every one of them on each call.
        /// </summary>
        private readonly List<StartupRow> _rows = new List<StartupRow>();
        private readonly ToolTip _toolTip = new ToolTip { AutoPopDelay = 10000, InitialDelay = 400 };
        /// <summary>
        /// Last full result of StartupManager.Load. Changing the filter reads from this list and
        /// does not reload. It starts empty, so a filter applied before the first load shows the
        /// empty label.
        /// </summary>
        private IReadOnlyList<StartupEntry> _allEntries = new StartupEntry[0];
        /// <summary>
        /// True while a load or toggle is running. Both Reload and ToggleAsync return at once when
        /// it is set.
        /// </summary>
        private bool _busy;

        public StartupPage(IShell shell)
        {
            _shell = shell;
            Dock = DockStyle.Fill;
            BackColor = Theme.Background;
            Margin = Padding.Empty;

            BuildUi();
            Load += (_, __) => Reload();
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
            // Row heights: header 84 px, toolbar 74 px, the list takes whatever is left, and the
            // log gets 118 px.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 74F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 118F));

            // Header
            CardPanel headerCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 12) };
            headerCard.Controls.Add(new PageHeader("启动项管理", "查看随系统启动的程序与文件夹，禁用后随时可以恢复") { Dock = DockStyle.Fill });

            // Toolbar
            CardPanel toolbarCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 10) };
            _refreshButton = Ui.Button("刷新列表", ButtonKind.Secondary, 96, 32, 9.2F);
            _refreshButton.Location = new Point(18, 16);
            _refreshButton.Click += (_, __) => Reload();

            _filterBox = new FlatComboBox { Width = 150, Location = new Point(126, 16) };
            // The order matters: indexes 0 to 3 match the cases of the switch in ApplyFilter.
            _filterBox.Items.AddRange(new object[] { "全部启动项", "注册表启动项", "启动文件夹", "已禁用" });
            _filterBox.SelectedIndex = 0;
            _filterBox.SelectedIndexChanged += (_, __) => ApplyFilter();

            _countLabel = Ui.TextFixed("共 0 项", 8.8F, Theme.TextSecondary, ContentAlignment.MiddleRight);

            toolbarCard.Controls.Add(_refreshButton);
            toolbarCard.Controls.Add(_filterBox);
            toolbarCard.Controls.Add(_countLabel);
            toolbarCard.Resize += (_, __) =>
            {
                _countLabel.Size = new Size(320, 20);
                // Keeps the 320 px label 18 px from the right edge (338 = 320 + 18). It never
                // moves left of x = 300, which keeps it clear of the combo box, whose right edge
                // is at 126 + 150 = 276.
                _countLabel.Location = new Point(Math.Max(300, toolbarCard.Width - 338), 20);
            };

            // List
            _listCard = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };

            Panel listHeader = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Theme.Card };
            Label listTitle = Ui.Text("启动项列表", 9.6F, Theme.Text, FontStyle.Bold);
            listTitle.Location = new Point(20, 12);
            _adminLabel = Ui.TextFixed(string.Empty, 8.2F, Theme.Warning, ContentAlignment.MiddleRight);
            _adminLabel.Size = new Size(420, 20);
            _adminLabel.Location = new Point(400, 12);
            _adminLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            listHeader.Controls.Add(listTitle);
            listHeader.Controls.Add(_adminLabel);
            // Same rule as the count label: 440 = 420 px width + 20 px margin, never left of x =
            // 220.
            listHeader.Resize += (_, __) => _adminLabel.Location = new Point(Math.Max(220, listHeader.Width - 440), 12);

            _listPanel = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Card, AutoScroll = true };
            // Rows are placed by absolute bounds, not by docking, so every resize has to recompute
            // their width.
            _listPanel.Resize += (_, __) => LayoutRows();

            _emptyLabel = Ui.TextFixed("没有找到符合条件的启动项。", 9.2F, Theme.TextMuted, ContentAlignment.MiddleCenter);
            _emptyLabel.Dock = DockStyle.Fill;
            _emptyLabel.Visible = false;

            // listHeader is added last, so docking gives it the top strip first. _emptyLabel and
            // _listPanel then both fill the remaining area, and ApplyFilter brings the label to
            // the front.
            _listCard.Controls.Add(_emptyLabel);
            _listCard.Controls.Add(_listPanel);
            _listCard.Controls.Add(listHeader);

            _log = new LogView { Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 0) };

            root.Controls.Add(headerCard, 0, 0);
            root.Controls.Add(toolbarCard, 0, 1);
            root.Controls.Add(_listCard, 0, 2);
            root.Controls.Add(_log, 0, 3);
            Controls.Add(root);
        }

        // =====================================================================
        // Data
        // =====================================================================
        private void Reload()
        {
            // Also stops a Refresh click or a menu refresh from rebuilding rows while a toggle is
            // still running.
            if (_busy)
            {
                return;
            }
            _busy = true;
            try
            {
                IReadOnlyList<StartupEntry> entries = StartupManager.Load();
                _allEntries = entries;
                ApplyFilter();

                int enabledCount = entries.Count(entry => entry.Enabled);
                _log.Append(LogLevel.Info, string.Format("已读取 {0} 个启动项，其中 {1} 个已启用。", entries.Count, enabledCount));
                _adminLabel.Text = AdminHelper.IsAdmin ? string.Empty : "未以管理员身份运行，系统级（HKLM）启动项只能查看";
                _shell.SetStatus(string.Format("启动项：{0} 个，已启用 {1} 个", entries.Count, enabledCount));
            }
            catch (Exception exception)
            {
                // On failure, _allEntries and the rows keep their previous contents, and the
                // status and admin label are not updated.
                _log.Append(LogLevel.Error, "读取启动项失败：" + exception.Message);
            }
            finally
            {
                _busy = false;
            }
        }

        private void ApplyFilter()
        {
            // Disposing a row also disposes its context menu, through the Disposed handler
            // attached below.
            foreach (StartupRow row in _rows)
            {
                row.Dispose();
            }
            _rows.Clear();
            _listPanel.Controls.Clear();

            // SelectedIndex is -1 when nothing is selected, and that case is treated as 0, meaning
            // all entries.
            int filter = Math.Max(0, _filterBox.SelectedIndex);
            IEnumerable<StartupEntry> source;
            switch (filter)
            {
                case 1: source = _allEntries.Where(entry => !entry.IsFile); break;
                case 2: source = _allEntries.Where(entry => entry.IsFile); break;
                case 3: source = _allEntries.Where(entry => !entry.Enabled); break;
                default: source = _allEntries; break;
            }

            foreach (StartupEntry entry in source)
            {
                StartupRow row = new StartupRow(entry);
                // The handler captures this row, so ToggleAsync acts on the entry that the row was
                // built from.
                row.ToggleRequested += async (_, __) => await ToggleAsync(row);
                // Passes true when the entry needs admin rights and the process lacks them, so the
                // row can show itself as read-only.
                row.RefreshState(entry.AdminRequired && !AdminHelper.IsAdmin);

                _toolTip.SetToolTip(row, entry.Command + Environment.NewLine + "位置：" + entry.Location + Environment.NewLine + "双击打开文件所在位置，右键可复制命令");
                row.DoubleClick += (_, __) => OpenEntryLocation(entry);
                row.ContextMenuStrip = BuildContextMenu(row);
                // Each row gets its own menu instance, so the menu is released together with the
                // row.
                row.Disposed += (_, __) => row.ContextMenuStrip?.Dispose();

                _rows.Add(row);
                _listPanel.Controls.Add(row);
            }

            _emptyLabel.Visible = _rows.Count == 0;
            _emptyLabel.BringToFront();
            LayoutRows();

            // The totals count all loaded entries, not the filtered set. For example, with 10
            // entries and 7 enabled, the "disabled" filter still shows 10 and 7.
            int enabledTotal = _allEntries.Count(entry => entry.Enabled);
            _countLabel.Text = string.Format("共 {0} 项 · 已启用 {1} 项", _allEntries.Count, enabledTotal);
        }

        private ContextMenuStrip BuildContextMenu(StartupRow row)
        {
            ContextMenuStrip menu = new ContextMenuStrip { Font = Theme.UiFont(9F) };
            ToolStripMenuItem openLocation = new ToolStripMenuItem("打开文件所在位置");
            // Reads row.Entry when clicked, not when the menu is built.
            openLocation.Click += (_, __) => OpenEntryLocation(row.Entry);
            ToolStripMenuItem copyCommand = new ToolStripMenuItem("复制启动命令");
            copyCommand.Click += (_, __) =>
            {
                // Clipboard.SetText can throw, for example when another process holds the
                // clipboard; any exception is swallowed so a failed copy does nothing.
                try { Clipboard.SetText(row.Entry.Command); } catch { }
            };
            ToolStripMenuItem refresh = new ToolStripMenuItem("刷新列表");
            refresh.Click += (_, __) => Reload();
            menu.Items.Add(openLocation);
            menu.Items.Add(copyCommand);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(refresh);
            return menu;
        }

        private void OpenEntryLocation(StartupEntry entry)
        {
            // Uses the entry's file path, then the executable parsed from the command, then the
            // raw command as a last resort.
            string target = entry.FilePath ?? CommandLineHelper.ExtractExecutable(entry.Command) ?? entry.Command;
            if (ShellRunner.OpenFolder(target))
            {
                return;
            }
            // Reached only when ShellRunner.OpenFolder returns false for every fallback target.
            MessageBox.Show(this, "无法定位该启动项对应的文件。" + Environment.NewLine + Environment.NewLine + entry.Command, "启动项", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // =====================================================================
        // Toggle
        // =====================================================================
        private async Task ToggleAsync(StartupRow row)
        {
            // A click during another operation is dropped without a message.
            if (_busy)
            {
                return;
            }
            StartupEntry entry = row.Entry;

            // Checked before _busy is set, so showing this warning never blocks other actions.
            if (entry.AdminRequired && !AdminHelper.IsAdmin)
            {
                MessageBox.Show(this, "该启动项位于系统级位置（HKLM 或所有用户的启动文件夹），需要以管理员身份运行本程序后才能修改。", "需要管理员权限", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _busy = true;
            row.SetBusy(true);
            // The action comes from the state before the toggle: an enabled entry is disabled,
            // anything else is enabled.
            string action = entry.Enabled ? "禁用" : "启用";
            _shell.SetStatus("正在" + action + "：" + entry.Name);

            try
            {
                // Runs off the UI thread. A null result means success; any other value is the
                // error text to show.
                string error = await Task.Run(() => entry.Enabled ? StartupManager.Disable(entry) : StartupManager.Enable(entry));
                if (error != null)
                {
                    // An error containing either of these two phrases is logged as information,
                    // not as a failure, and the list is reloaded to show the current state.
                    if (error.IndexOf("已存在", StringComparison.Ordinal) >= 0 || error.IndexOf("无需恢复", StringComparison.Ordinal) >= 0)
                    {
                        _log.Append(LogLevel.Info, "“" + entry.Name + "”：" + error);
                        // _busy must be cleared before Reload, because Reload returns at once
                        // while it is still set.
                        row.SetBusy(false);
                        _busy = false;
                        Reload();
                        return;
                    }
                    _log.Append(LogLevel.Error, action + "“" + entry.Name + "”失败：" + error);
                    // A real failure leaves the list as it is, and the finally block clears the
                    // busy state.
                    MessageBox.Show(this, Hints.WithPermissionHint(error), action + "失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Same order as the informational case: clear the busy state first, then reload.
                _log.Append(LogLevel.Success, "已" + action + "启动项“" + entry.Name + "”。");
                _shell.SetStatus("已" + action + "：" + entry.Name);
                row.SetBusy(false);
                _busy = false;
                Reload();
            }
            catch (Exception exception)
            {
                _log.Append(LogLevel.Error, action + "“" + entry.Name + "”失败：" + exception.Message);
            }
            finally
            {
                // Reload runs ApplyFilter, which disposes every row, including this one, so the
                // row may already be gone here.
                if (!row.IsDisposed)
                {
                    row.SetBusy(false);
                }
                _busy = false;
            }
        }

        // =====================================================================
        // Layout
        // =====================================================================
        private void LayoutRows()
        {
            if (_rows.Count == 0)
            {
                return;
            }
            // Leaves 18 px for the vertical scrollbar when it is showing, and never makes rows
            // narrower than 300 px.
            int width = Math.Max(300, _listPanel.ClientSize.Width - (_listPanel.VerticalScroll.Visible ? 18 : 0));
            for (int index = 0; index < _rows.Count; index++)
            {
                // Rows have a fixed height of 64 px, so row 3 starts at y = 192, moved up by how far
                // the list is scrolled (AutoScrollPosition.Y is zero or negative).
                _rows[index].SetBounds(0, _listPanel.AutoScrollPosition.Y + index * 64, width, 64);
            }
        }

        /// <summary>
        /// Only updates the status text; the list keeps the data from the last Reload.
        /// </summary>
        public void OnActivated()
        {
            _shell.SetStatus("启动项管理");
        }
    }
}
