/*
 * Builds a WinForms page that shows a snapshot of system facts in eight tiles, a scrollable list
 * of drives, shortcut buttons that launch Windows maintenance tools, and fixed usage tips. The
 * constructor builds the whole control tree once. RefreshInfo then runs on the Load event, on the
 * refresh button, and from OnActivated while no refresh has finished. Each refresh reads one
 * SystemSnapshot, writes it into tiles looked up by key in _tiles, and passes it to RebuildDisks.
 * RebuildDisks replaces the drive rows and calls LayoutDiskRows to place them. The _loaded flag is
 * set only at the end of a refresh that threw nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;
using CleanupToolbox.SysInfo;

namespace CleanupToolbox.Pages
{
    /// <summary>
    /// The shell calls OnActivated when it shows this page; every other entry into the data path is
    /// internal.
    /// </summary>
    internal sealed class SystemPage : UserControl, IToolPage
    {
        private readonly IShell _shell;
        private Panel _diskRowsPanel;
        private Label _diskHint;
        private Label _diskFooter;
        /// <summary>
        /// Keys are the strings passed to AddTile, and RefreshInfo indexes by the same literals. A
        /// key spelled differently in one place throws KeyNotFoundException, which RefreshInfo's
        /// catch reports as a read failure.
        /// </summary>
        private readonly Dictionary<string, InfoTile> _tiles = new Dictionary<string, InfoTile>();
        private Label _refreshTimeLabel;
        /// <summary>
        /// One ToolTip serves every tile. SetToolTip on the same control replaces its text, so
        /// repeated refreshes do not pile up tips.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip { AutoPopDelay = 8000, InitialDelay = 400 };
        /// <summary>
        /// Stays false until RefreshInfo finishes its try block, so a failed first read is retried
        /// on the next activation.
        /// </summary>
        private bool _loaded;

        public SystemPage(IShell shell)
        {
            _shell = shell;
            Dock = DockStyle.Fill;
            BackColor = Theme.Background;
            Margin = Padding.Empty;
            BuildUi();
            // Load is raised just before the control is first shown, so the snapshot is not read
            // while the page is only being constructed.
            Load += (_, __) => RefreshInfo();
        }

        private void BuildUi()
        {
            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.Background,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = new Padding(16, 14, 16, 12)
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Fixed heights: 84 px for the page header and 196 px for the tile card. The last row
            // takes whatever height is left.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 196F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            var header = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 12) };
            header.Controls.Add(new PageHeader("系统信息", "查看系统版本、处理器、内存与磁盘空间，并提供常用维护工具入口") { Dock = DockStyle.Fill });

            var infoCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 12) };
            var infoHeader = new Panel { Dock = DockStyle.Top, Height = 38, BackColor = Theme.Card };
            var infoTitle = Ui.Text("系统概览", 9.6F, Theme.Text, FontStyle.Bold);
            infoTitle.Location = new Point(20, 11);
            var refreshButton = Ui.Button("刷新信息", ButtonKind.Secondary, 88, 26, 8.4F);
            refreshButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // infoCard has no real width yet at this point; the Resize handlers below move the
            // button once layout gives sizes.
            refreshButton.Location = new Point(infoCard.Width - 108, 6);
            refreshButton.Click += (_, __) => RefreshInfo();
            _refreshTimeLabel = Ui.TextFixed(string.Empty, 8.0F, Theme.TextMuted, ContentAlignment.MiddleRight);
            _refreshTimeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _refreshTimeLabel.Size = new Size(180, 26);
            _refreshTimeLabel.Location = new Point(infoCard.Width - 300, 8);
            infoHeader.Controls.Add(infoTitle);
            infoHeader.Controls.Add(refreshButton);
            infoHeader.Controls.Add(_refreshTimeLabel);
            infoHeader.Resize += (_, __) =>
            {
                // Both positions track the right edge but never go left of the title. Example: a
                // header 700 px wide puts the button at x 592 and the time label at x 400.
                refreshButton.Location = new Point(Math.Max(200, infoHeader.Width - 108), 6);
                _refreshTimeLabel.Location = new Point(Math.Max(220, infoHeader.Width - 300), 8);
            };
            var tileGrid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4,
                RowCount = 2,
                BackColor = Theme.Card,
                Margin = Padding.Empty,
                Padding = new Padding(14, 0, 14, 10)
            };
            // Four equal 25% columns and two 50% rows hold the eight tiles placed by the AddTile
            // calls below.
            for (int i = 0; i < 4; i++) tileGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            for (int i = 0; i < 2; i++) tileGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            AddTile(tileGrid, "os", "操作系统", 0, 0);
            AddTile(tileGrid, "machine", "计算机名", 1, 0);
            AddTile(tileGrid, "cpu", "处理器", 2, 0);
            AddTile(tileGrid, "memory", "内存", 3, 0);
            AddTile(tileGrid, "sysdrive", "系统盘可用空间", 0, 1);
            AddTile(tileGrid, "uptime", "运行时长", 1, 1);
            AddTile(tileGrid, "dotnet", "运行环境", 2, 1);
            AddTile(tileGrid, "app", "软件名称", 3, 1);
            infoCard.Controls.Add(tileGrid);
            // Docking is processed from the last-added control, so the Top header claims its 38 px
            // first and the Fill grid gets only the space below it. The same add order is used for
            // the disk, shortcut and tips cards.
            infoCard.Controls.Add(infoHeader);

            var bottom = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 5,
                RowCount = 1,
                BackColor = Theme.Background,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            // Column widths: the disk card takes the remaining width, then a 12 px gap, a 380 px
            // tools column, another 12 px gap and a 300 px tips column. The gaps are filled by the
            // plain panels added below.
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 12F));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 380F));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 12F));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 300F));

            var diskCard = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };
            var diskHeader = new Panel { Dock = DockStyle.Top, Height = 38, BackColor = Theme.Card };
            var diskTitle = Ui.Text("磁盘空间", 9.6F, Theme.Text, FontStyle.Bold);
            diskTitle.Location = new Point(20, 11);
            _diskHint = Ui.TextFixed(string.Empty, 8.0F, Theme.TextMuted, ContentAlignment.MiddleRight);
            _diskHint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            var openPcButton = Ui.Button("打开此电脑", ButtonKind.Secondary, 88, 26, 8.2F);
            openPcButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            openPcButton.Location = new Point(280, 6);
            openPcButton.Click += (_, __) =>
            {
                // ShellRunner.Open reports failure through its bool return; a false result only
                // shows a warning and the page carries on.
                if (!ShellRunner.Open("explorer.exe"))
                    MessageBox.Show(this, "无法打开资源管理器。", "系统信息", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };
            diskHeader.Controls.Add(diskTitle);
            diskHeader.Controls.Add(_diskHint);
            diskHeader.Controls.Add(openPcButton);
            diskHeader.Resize += (_, __) =>
            {
                openPcButton.Location = new Point(Math.Max(180, diskHeader.Width - 104), 6);
                // The hint ends about 112 px from the right edge, which leaves room for the button
                // placed at width − 104. Example: at width 600 the hint spans x 288 to 488 and the
                // button starts at x 496.
                _diskHint.Size = new Size(200, 20);
                _diskHint.Location = new Point(Math.Max(120, diskHeader.Width - 312), 11);
            };
            _diskRowsPanel = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Card, AutoScroll = true };
            // Re-laying the rows on every resize keeps their width matched to the panel and to the
            // scrollbar's visibility.
            _diskRowsPanel.Resize += (_, __) => LayoutDiskRows();
            _diskFooter = Ui.TextFixed(string.Empty, 8.2F, Theme.TextMuted, ContentAlignment.MiddleLeft);
            _diskFooter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _diskFooter.Size = new Size(420, 20);
            // The y of 400 holds only until diskCard's first Resize, which keeps the footer 30 px
            // above the card's bottom.
            _diskFooter.Location = new Point(20, 400);
            diskCard.Controls.Add(_diskRowsPanel);
            diskCard.Controls.Add(diskHeader);
            diskCard.Controls.Add(_diskFooter);
            // The footer is not docked and sits inside the area the Fill rows panel covers, so it
            // is raised to be drawn on top.
            _diskFooter.BringToFront();
            diskCard.Resize += (_, __) => _diskFooter.Location = new Point(20, diskCard.Height - 30);

            var shortcutCard = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };
            var shortcutHeader = new Panel { Dock = DockStyle.Top, Height = 38, BackColor = Theme.Card };
            var shortcutTitle = Ui.Text("系统工具", 9.6F, Theme.Text, FontStyle.Bold);
            shortcutTitle.Location = new Point(20, 11);
            shortcutHeader.Controls.Add(shortcutTitle);
            var toolGrid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4,
                BackColor = Theme.Card,
                Padding = new Padding(14, 4, 14, 12)
            };
            toolGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            toolGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            for (int i = 0; i < 4; i++) toolGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            AddTool(toolGrid, "磁盘清理", "cleanmgr.exe", 0, 0);
            AddTool(toolGrid, "服务", "services.msc", 1, 0);
            AddTool(toolGrid, "任务管理器", "taskmgr.exe", 0, 1);
            AddTool(toolGrid, "程序与功能", "appwiz.cpl", 1, 1);
            AddTool(toolGrid, "设备管理器", "devmgmt.msc", 0, 2);
            AddTool(toolGrid, "电源选项", "powercfg.cpl", 1, 2);
            AddTool(toolGrid, "系统配置", "msconfig.exe", 0, 3);
            AddTool(toolGrid, "系统信息", "msinfo32.exe", 1, 3);
            shortcutCard.Controls.Add(toolGrid);
            shortcutCard.Controls.Add(shortcutHeader);

            bottom.Controls.Add(diskCard, 0, 0);
            bottom.Controls.Add(new Panel { Dock = DockStyle.Fill, BackColor = Theme.Background }, 1, 0);
            bottom.Controls.Add(shortcutCard, 2, 0);
            bottom.Controls.Add(new Panel { Dock = DockStyle.Fill, BackColor = Theme.Background }, 3, 0);
            bottom.Controls.Add(BuildTipsCard(), 4, 0);

            root.Controls.Add(header, 0, 0);
            root.Controls.Add(infoCard, 0, 1);
            root.Controls.Add(bottom, 0, 2);
            Controls.Add(root);

            // Repeats the header's button formula so the button is also placed when the card
            // resizes.
            infoCard.Resize += (_, __) => refreshButton.Location = new Point(Math.Max(200, infoHeader.Width - 108), 6);
        }

        private void AddTile(TableLayoutPanel grid, string key, string caption, int column, int row)
        {
            var tile = new InfoTile { Caption = caption, Dock = DockStyle.Fill, Margin = new Padding(4, 0, 4, 0) };
            // A duplicate key would replace the stored tile, and the earlier tile would stay in
            // the grid without further updates.
            _tiles[key] = tile;
            grid.Controls.Add(tile, column, row);
        }

        private void AddTool(TableLayoutPanel grid, string text, string target, int column, int row)
        {
            var button = Ui.Button(text, ButtonKind.Secondary, 160, 32, 8.8F);
            button.Dock = DockStyle.Fill;
            button.Margin = new Padding(4, 4, 4, 4);
            // Each call's lambda captures its own target, so every button launches and reports the
            // command it was created with.
            button.Click += (_, __) => { if (!ShellRunner.Open(target)) MessageBox.Show(this, "无法启动：" + target, "系统工具", MessageBoxButtons.OK, MessageBoxIcon.Warning); };
            grid.Controls.Add(button, column, row);
        }

        private CardPanel BuildTipsCard()
        {
            var card = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };
            var header = new Panel { Dock = DockStyle.Top, Height = 38, BackColor = Theme.Card };
            var title = Ui.Text("使用提示", 9.6F, Theme.Text, FontStyle.Bold);
            title.Location = new Point(20, 11);
            header.Controls.Add(title);
            string[] tips =
            {
                "清理前关闭浏览器与 Office，可释放更多缓存。",
                "每个优化项都可单独恢复为 Windows 默认。",
                "修改系统级设置需要以管理员身份运行。",
                "隐私痕迹清除后不可恢复，请谨慎操作。"
            };

            var body = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Card, Padding = new Padding(20, 4, 16, 10) };
            for (int i = 0; i < tips.Length; i++)
            {
                // Labels use absolute positions at a 46 px pitch, y = 8 + 46·i, so the four tips
                // sit at 8, 54, 100 and 146. Each text box is 40 px tall, enough for a wrapped
                // second line.
                var dot = new Label { AutoSize = false, Text = "·", Font = Theme.UiFont(10F, FontStyle.Bold), ForeColor = Theme.Primary, BackColor = Color.Transparent, Location = new Point(20, 8 + i * 46), Size = new Size(12, 20) };
                var text = new Label { AutoSize = false, Text = tips[i], Font = Theme.UiFont(8.4F), ForeColor = Theme.TextSecondary, BackColor = Color.Transparent, Location = new Point(36, 8 + i * 46), Size = new Size(244, 40) };
                body.Controls.Add(dot);
                body.Controls.Add(text);
            }
            card.Controls.Add(body);
            card.Controls.Add(header);
            return card;
        }

        private void RefreshInfo()
        {
            try
            {
                // A single snapshot feeds every tile and the disk list, so all values on screen
                // come from the same read.
                var s = SystemInfoProvider.Get();
                _tiles["os"].Value = s.OsName;
                _tiles["os"].Detail = "版本 " + s.OsVersion + "  ·  内部版本 " + s.OsBuild;
                _tiles["machine"].Value = s.MachineName;
                _tiles["machine"].Detail = "当前用户：" + s.UserName;
                // The name is cut to 18 characters for the tile; the tooltip set below carries the
                // full name.
                _tiles["cpu"].Value = Fmt.Ellipsis(s.CpuName, 18);
                _tiles["cpu"].Detail = s.CpuCores;
                _tiles["memory"].Value = s.MemoryTotal;
                _tiles["memory"].Detail = s.MemoryAvailable;
                _tiles["sysdrive"].Value = s.SystemDriveFree;
                _tiles["sysdrive"].Detail = s.SystemDriveDetail;
                // The value turns the danger colour only above 90% used. A ratio of exactly 0.90
                // keeps the normal colour, while 0.95 switches.
                _tiles["sysdrive"].ValueColor = s.SystemDriveRatio > 0.90 ? Theme.Danger : Theme.Text;
                _tiles["uptime"].Value = s.Uptime;
                _tiles["uptime"].Detail = "自上次启动以来";
                _tiles["dotnet"].Value = Fmt.Ellipsis(s.DotNetVersion, 22);
                _tiles["dotnet"].Detail = "系统自带运行时";
                _tiles["app"].Value = AppInfo.ProductName;
                _tiles["app"].Detail = AppInfo.CopyrightLine;
                _toolTip.SetToolTip(_tiles["cpu"], s.CpuName);
                _toolTip.SetToolTip(_tiles["os"], s.OsName + " " + s.OsVersion);
                RebuildDisks(s);
                // Local time in 24-hour form, for example 14:05:09.
                _refreshTimeLabel.Text = "更新于 " + DateTime.Now.ToString("HH:mm:ss");
                _loaded = true;
                _shell.SetStatus("系统信息已更新");
            }
            catch (Exception ex)
            {
                Logger.Error("读取系统信息失败：" + ex.Message);
                MessageBox.Show(this, "读取系统信息失败：" + Environment.NewLine + ex.Message, "系统信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RebuildDisks(SystemSnapshot snapshot)
        {
            // The children are copied to an array before disposal, because disposing a child
            // removes it from its parent's collection. Iterating the live collection would then
            // skip entries. Clear then empties whatever remains.
            var oldRows = new Control[_diskRowsPanel.Controls.Count];
            _diskRowsPanel.Controls.CopyTo(oldRows, 0);
            foreach (Control c in oldRows) c.Dispose();
            _diskRowsPanel.Controls.Clear();

            foreach (var d in snapshot.Drives)
            {
                string letter = d.Name;
                string label = string.IsNullOrWhiteSpace(d.Label) ? "本地磁盘" : d.Label;
                // Used space is total minus free. Example: 500 GB total and 120 GB free gives "已用
                // 380 GB / 500 GB". The file system name is appended only when it is not blank.
                string detailText = "已用 " + Fmt.Bytes(d.TotalBytes - d.FreeBytes) + " / " + Fmt.Bytes(d.TotalBytes)
                                    + (string.IsNullOrWhiteSpace(d.Format) ? string.Empty : "  ·  " + d.Format);
                var row = new DiskRow(letter, letter + "  " + label, detailText, "可用 " + Fmt.Bytes(d.FreeBytes), d.UsedRatio);
                _diskRowsPanel.Controls.Add(row);
            }
            // The drive count hint appears only for two or more drives; a single drive or none
            // leaves it empty.
            _diskHint.Text = snapshot.Drives.Count > 1 ? string.Format("共 {0} 个磁盘", snapshot.Drives.Count) : string.Empty;

            long total = 0, free = 0;
            // The sums are kept in long so several large drives add up without overflowing. With
            // no drives the footer shows the no-drive message instead of zero totals.
            foreach (var d in snapshot.Drives) { total += d.TotalBytes; free += d.FreeBytes; }
            _diskFooter.Text = snapshot.Drives.Count > 0 ? "全部磁盘：可用 " + Fmt.Bytes(free) + "  ·  总容量 " + Fmt.Bytes(total) : "未检测到固定磁盘";
            // New rows have no bounds yet, so they must be laid out here; a resize alone would not
            // do it until the panel's size changes.
            LayoutDiskRows();
        }

        private void LayoutDiskRows()
        {
            // Rows stack in fixed 58 px slots and lose 18 px of width while the vertical scrollbar
            // shows, so they don't sit under it. Example: a client width of 400 with the bar gives
            // 382, and three drives land at y = 0, 58 and 116, less the scrolled distance. The width
            // never drops below 240.
            int rowWidth = Math.Max(240, _diskRowsPanel.ClientSize.Width - (_diskRowsPanel.VerticalScroll.Visible ? 18 : 0));
            for (int i = 0; i < _diskRowsPanel.Controls.Count; i++)
                _diskRowsPanel.Controls[i].SetBounds(0, _diskRowsPanel.AutoScrollPosition.Y + i * 58, rowWidth, 58);
        }

        public void OnActivated()
        {
            // The first activation reads data only if the Load refresh has not already succeeded.
            // Later activations just reset the status text, and the refresh button is the way to
            // update.
            if (!_loaded) RefreshInfo(); else _shell.SetStatus("系统信息");
        }
    }
}
