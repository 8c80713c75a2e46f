/*
 * Builds the page shared by junk cleaning and privacy-trace cleaning: a header, a toolbar, a grid
 * with one CleanRow per CleanItem, and a log view. On the first load or activation it scans every
 * item at once through CleanEngine.Scan and applies each result to its row as soon as that task
 * finishes. On that first scan it also pre-checks rows that found content and are marked
 * DefaultSelected. Cleaning asks for confirmation, then runs CleanEngine.Clean on the checked rows
 * one after another. The _busy flag, set through SetBusy, keeps a scan and a clean from
 * overlapping, and UpdateSummary recomputes the toolbar totals after every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CleanupToolbox.Cleanup;
using CleanupToolbox.Controls;
using CleanupToolbox.Core;

namespace CleanupToolbox.Pages
{
    /// <summary>垃圾清理 / 隐私痕迹清理共用页面。</summary>
    internal sealed class CleanerPage : UserControl, IToolPage
    {
        private readonly IShell _shell;
        private readonly IReadOnlyList<CleanItem> _items;
        private readonly string _actionText;
        /// <summary>
        /// Switches the footer text, the dialog titles and the status text between the privacy
        /// variant and the junk variant.
        /// </summary>
        private readonly bool _privacy;
        /// <summary>
        /// Only a preference: ColumnCount still falls back to one column when the list panel is
        /// narrower than 860 px.
        /// </summary>
        private readonly int _requestedColumns;

        private TableLayoutPanel _root;
        private CardPanel _toolbarCard;
        private CardPanel _listCard;
        private Panel _listPanel;
        private LogView _log;
        private ModernButton _scanButton;
        private ModernButton _cleanButton;
        private ModernButton _selectAllButton;
        private ModernButton _selectNoneButton;
        private Label _summaryLabel;
        private Label _sizeLabel;
        private Label _listTitle;
        private Label _progressLabel;
        private Label _footerLabel;
        private SlimProgressBar _progress;

        /// <summary>
        /// Replaced at the start of each scan or clean; Dispose cancels whichever source was
        /// created last.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Kept in the same order as _items, and LayoutGrid places each row by its index in this
        /// list.
        /// </summary>
        private readonly List<CleanRow> _rows = new List<CleanRow>();
        /// <summary>
        /// True while a scan or clean runs; both async operations return at once if it is already
        /// set.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Becomes true only after a scan finishes without cancellation or error. It gates
        /// first-scan pre-selection and the automatic scan on load or activation.
        /// </summary>
        private bool _hasScanned;

        public CleanerPage(IShell shell, IReadOnlyList<CleanItem> items, string title, string subtitle,
            string actionText, bool privacy, int columns = 2)
        {
            _shell = shell;
            _items = items;
            _actionText = actionText;
            _privacy = privacy;
            _requestedColumns = columns;
            Dock = DockStyle.Fill;
            BackColor = Theme.Background;
            Margin = Padding.Empty;

            // BuildUi must run first because it creates _listPanel and _footerLabel, which
            // BuildRows and LayoutGrid use.
            BuildUi(title, subtitle);
            BuildRows();
            LayoutGrid();

            Load += (_, _) =>
            {
                // The task is discarded because ScanAsync catches its own exceptions; OnActivated
                // applies the same not-yet-scanned check.
                if (!_hasScanned) _ = ScanAsync();
            };
        }

        private void BuildUi(string title, string subtitle)
        {
            _root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.Background,
                ColumnCount = 1,
                RowCount = 4,
                Margin = Padding.Empty,
                Padding = new Padding(16, 14, 16, 12)
            };
            _root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            // Header, toolbar and log have fixed heights, and the list row takes whatever height
            // remains.
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84f));   // 页头
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 74f));   // 工具栏
            _root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));   // 列表
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 118f));  // 日志

            // ---- 页头 ----
            var header = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 12) };
            var pageHeader = new PageHeader(title, subtitle) { Dock = DockStyle.Fill };
            header.Controls.Add(pageHeader);

            // ---- 操作工具栏 ----
            _toolbarCard = new CardPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, 10) };

            _scanButton = Ui.Button("开始扫描", ButtonKind.Secondary, 96, 32, 9.2f);
            // This goes through the same ScanAsync as the automatic scan, so its _busy check
            // ignores clicks while work is running.
            _scanButton.Click += async (_, _) => await ScanAsync();

            _selectAllButton = Ui.Button("全选", ButtonKind.Secondary, 68, 32, 8.8f);
            _selectAllButton.Click += (_, _) => SetAllChecked(true);

            _selectNoneButton = Ui.Button("全不选", ButtonKind.Secondary, 68, 32, 8.8f);
            _selectNoneButton.Click += (_, _) => SetAllChecked(false);

            _cleanButton = Ui.Button(_actionText, ButtonKind.Primary, 124, 32, 9.2f);
            _cleanButton.Click += async (_, _) => await CleanAsync();

            _summaryLabel = Ui.TextFixed("已选择 0 项", 9.2f, Theme.Text, ContentAlignment.MiddleRight, FontStyle.Bold);
            _sizeLabel = Ui.TextFixed("扫描后可清理内容", 8.2f, Theme.TextSecondary, ContentAlignment.MiddleRight);

            _toolbarCard.Controls.Add(_scanButton);
            _toolbarCard.Controls.Add(_selectAllButton);
            _toolbarCard.Controls.Add(_selectNoneButton);
            _toolbarCard.Controls.Add(_cleanButton);
            _toolbarCard.Controls.Add(_summaryLabel);
            _toolbarCard.Controls.Add(_sizeLabel);
            // The toolbar has no layout engine, so positions are recomputed on every resize and
            // once now for the initial size.
            _toolbarCard.Resize += (_, _) => LayoutToolbar();
            LayoutToolbar();

            // ---- 清理项目列表 ----
            _listCard = new CardPanel { Dock = DockStyle.Fill, Margin = Padding.Empty };
            var listHeader = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Theme.Card };
            _listTitle = Ui.Text("清理项目", 9.6f, Theme.Text, FontStyle.Bold);
            _listTitle.Location = new Point(20, 12);
            _progressLabel = Ui.TextFixed(string.Empty, 8.2f, Theme.TextSecondary, ContentAlignment.MiddleRight);
            _progressLabel.Size = new Size(150, 20);
            _progress = new SlimProgressBar { Width = 130, Height = 6, Visible = false };
            listHeader.Controls.Add(_listTitle);
            listHeader.Controls.Add(_progressLabel);
            listHeader.Controls.Add(_progress);
            listHeader.Resize += (_, _) =>
            {
                // Keeps the bar 20 px from the header's right edge. The 150 px label sits 156 px
                // to its left, which leaves a 6 px gap.
                _progress.Location = new Point(listHeader.Width - 20 - _progress.Width, 17);
                _progressLabel.Location = new Point(_progress.Left - 156, 8);
            };

            // Scrolling is off; LayoutGrid fits the rows to the panel's visible height and reruns
            // on every resize.
            _listPanel = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Card, AutoScroll = false };
            _listPanel.Resize += (_, _) => LayoutGrid();

            _footerLabel = Ui.Text(
                _privacy
                    ? "以上项目清除后不可恢复；系统使用过程中会重新产生新的记录。"
                    : "以上为常见垃圾位置，删除不会影响已安装程序与个人文件；正在使用的文件会自动跳过。", 8.1f, Theme.TextMuted);
            _footerLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _footerLabel.Location = new Point(20, 0);
            // The Fill panel is added before the Top header, so the header takes its 40 px strip
            // first and the list fills the rest.
            _listCard.Controls.Add(_listPanel);
            _listCard.Controls.Add(listHeader);
            _listCard.Controls.Add(_footerLabel);
            // The footer overlaps the bottom of the list panel, so it is raised above it to stay
            // visible.
            _footerLabel.BringToFront();
            // Keeps the footer 26 px above the card's bottom edge as the card resizes.
            _listCard.Resize += (_, _) => { _footerLabel.Location = new Point(20, _listCard.Height - 26); };

            // ---- 日志 ----
            _log = new LogView { Dock = DockStyle.Fill, Margin = new Padding(0, 10, 0, 0) };

            _root.Controls.Add(header, 0, 0);
            _root.Controls.Add(_toolbarCard, 0, 1);
            _root.Controls.Add(_listCard, 0, 2);
            _root.Controls.Add(_log, 0, 3);
            Controls.Add(_root);
        }

        private void LayoutToolbar()
        {
            _scanButton.Location = new Point(18, 16);
            _selectAllButton.Location = new Point(_scanButton.Right + 8, 16);
            _selectNoneButton.Location = new Point(_selectAllButton.Right + 8, 16);
            // Right-aligns the clean button 18 px from the edge, but never left of x=300, so it
            // cannot cover the three left buttons. For example, a 500 px card gives
            // 500-18-124=358, while a 400 px card would give 258 and is clamped to 300.
            _cleanButton.Location = new Point(Math.Max(300, _toolbarCard.Width - 18 - _cleanButton.Width), 16);

            // Both labels end 16 px left of the clean button and are 300 px wide, stacked at y=9
            // and y=31.
            int rightAnchor = _cleanButton.Left - 16;
            _summaryLabel.Size = new Size(300, 20);
            _summaryLabel.Location = new Point(rightAnchor - 300, 9);
            _sizeLabel.Size = new Size(300, 18);
            _sizeLabel.Location = new Point(rightAnchor - 300, 31);
        }

        private void BuildRows()
        {
            foreach (var item in _items)
            {
                var row = new CleanRow(item);
                row.CheckedChanged += (_, _) => UpdateSummary();
                // Tooltip priority: caution text when the item is cautionary and has one,
                // otherwise the admin notice for admin-only items, otherwise the item's Detail.
                string tip = item.Caution && item.CautionText != null
                    ? item.CautionText
                    : (item.RequiresAdmin ? "需要管理员权限才能完整清理该位置" : item.Detail);
                // Each row gets its own ToolTip, which is disposed together with the row.
                var tooltip = new ToolTip { AutoPopDelay = 8000, InitialDelay = 400 };
                tooltip.SetToolTip(row, tip);
                row.Disposed += (_, _) => tooltip.Dispose();
                _rows.Add(row);
                _listPanel.Controls.Add(row);
            }
        }

        /// <summary>
        /// Two columns only when at least two are requested and the panel is at least 860 px wide;
        /// every other case gives one column.
        /// </summary>
        private int ColumnCount => (_requestedColumns >= 2 && _listPanel.Width >= 860) ? 2 : 1;

        private void LayoutGrid()
        {
            // Skips layout before rows exist or while the panel has no width, so the width
            // arithmetic never works on an empty or zero-width list.
            if (_rows.Count == 0 || _listPanel.Width <= 0) return;
            int cols = ColumnCount;
            const int pad = 12; const int gap = 10;
            // Splits the width minus side padding and gaps between columns: a 900 px panel with 2
            // columns gives (900-24-10)/2 = 433 px per row.
            int width = (_listPanel.Width - pad * 2 - gap * (cols - 1)) / cols;

            int rowsPerCol = (int)Math.Ceiling(_rows.Count / (double)cols);
            int usable = _listPanel.Height - 46;
            // Cell pitch is clamped to 50–70 px. For example, 10 rows in 2 columns need 5 per
            // column; a 400 px panel leaves 354, so 354/5=70 and the height is min(56,68)=56. A
            // 200 px panel gives 154/5=30, clamped to 50, so the height is 48.
            int cell = Math.Min(70, Math.Max(50, usable / Math.Max(1, rowsPerCol)));
            int height = Math.Min(56, cell - 2);

            for (int i = 0; i < _rows.Count; i++)
            {
                // Rows fill left to right, then top to bottom: with 2 columns, index 3 lands in
                // column 1 of row 1.
                int c = i % cols;
                int r = i / cols;
                int x = pad + c * (width + gap);
                int y = 4 + r * cell;
                // A 200 px minimum width keeps rows usable even when the computed width is
                // smaller.
                _rows[i].SetBounds(x, y, Math.Max(200, width), height);
            }
            // The footer is repositioned here too, because a grid relayout can happen without the
            // card itself resizing.
            _footerLabel.Location = new Point(20, _listCard.Height - 26);
        }

        private void SetAllChecked(bool value)
        {
            foreach (var row in _rows) row.Checked = value;
            // Refreshes the toolbar once all rows have been set.
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            // Guards against calls from async continuations that resume after the page has been
            // disposed.
            if (IsDisposed) return;
            var selected = _rows.Where(r => r.Checked).ToList();
            // Uses the byte counts from the last scan, so the estimate is only as current as that
            // scan.
            long bytes = selected.Sum(r => r.Bytes);
            _summaryLabel.Text = $"已选择 {selected.Count} 项";
            // Having nothing selected is reported differently from a selection that has zero bytes
            // to free.
            if (selected.Count == 0)
                _sizeLabel.Text = "请选择要清理的项目";
            else
                _sizeLabel.Text = bytes > 0 ? "预计释放 " + Fmt.Bytes(bytes) : "所选项目无可释放空间";

            _cleanButton.Enabled = !_busy && selected.Count > 0;

            // Hides the progress indicators only when idle, after a completed scan, and once every
            // row holds a stat.
            if (!_busy && _hasScanned && _rows.All(row => row.HasStat))
            {
                _progressLabel.Text = string.Empty;
                _progress.Visible = false;
            }
        }

        private void SetBusy(bool busy)
        {
            if (IsDisposed) return;
            _busy = busy;
            _scanButton.Enabled = !busy;
            _selectAllButton.Enabled = !busy;
            _selectNoneButton.Enabled = !busy;
            _cleanButton.Enabled = !busy && _rows.Any(r => r.Checked);
            // Rows are disabled too, so check states cannot change while an operation iterates
            // over them.
            foreach (var row in _rows) row.Enabled = !busy;
        }

        // ---------- 扫描（逐项异步，可取消） ----------
        private async Task ScanAsync()
        {
            if (_busy) return;
            SetBusy(true);
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            _log.Append(LogLevel.Info, "开始扫描清理位置…");
            _shell.SetStatus("正在扫描垃圾文件…");
            _progress.Visible = true;
            _progress.Maximum = Math.Max(1, _rows.Count);
            _progress.Value = 0;
            _progressLabel.Text = $"扫描 0/{_rows.Count}";

            // Every row shows its scanning state before any task starts, so rows still waiting are
            // visibly pending.
            foreach (var row in _rows) row.SetScanning(true);
            int completed = 0;
            UpdateSummary();

            try
            {
                // 并发扫描：每项一个后台任务，某项卡住不会阻塞其它项
                var tasks = _rows.Select(row => Task.Run(() =>
                {
                    CleanStat stat;
                    try
                    {
                        stat = CleanEngine.Scan(row.Item, token);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(row.Item.Title + " 扫描失败：" + ex.Message);
                        stat = CleanStat.Empty;
                    }
                    return new ScanOutcome(row, stat);
                }, token)).ToList();

                while (tasks.Count > 0)
                {
                    // Results are handled in completion order. Each await resumes on the UI
                    // thread, so row and progress updates happen there.
                    var finished = await Task.WhenAny(tasks);
                    tasks.Remove(finished);
                    // Awaiting an already-finished task rethrows its cancellation, which ends the
                    // loop in the outer catch.
                    var outcome = await finished; // 已完成：不会再阻塞

                    var row = outcome.Row;
                    var stat = outcome.Stat;
                    completed++;
                    // Admin-only items show the needs-admin state when the process is not
                    // elevated.
                    bool needsAdmin = row.Item.RequiresAdmin && !AdminHelper.IsAdmin;
                    row.SetStat(stat, needsAdmin);
                    // Pre-selection applies only to the first scan, so later rescans keep the
                    // user's own check choices.
                    if (!_hasScanned && stat.HasContent && row.Item.DefaultSelected && !needsAdmin)
                        row.Checked = true; // 首次扫描：预选发现内容的项目

                    _progress.Value = completed;
                    _progressLabel.Text = $"扫描 {completed}/{_rows.Count}";
                }

                _hasScanned = true;
                long totalBytes = _rows.Sum(r => r.Bytes);
                int totalFiles = _rows.Sum(r => r.Files);
                // A scan counts as empty only when both the byte total and the file total are
                // zero.
                if (totalBytes <= 0 && totalFiles <= 0)
                {
                    _log.Append(LogLevel.Success, "扫描完成：未发现可清理的内容。");
                    _shell.SetStatus("扫描完成，未发现可清理内容");
                }
                else
                {
                    _log.Append(LogLevel.Success, $"扫描完成：发现 {Fmt.Bytes(totalBytes)} 可清理内容，" +
                        $"共 {totalFiles:N0} 个文件/记录。");
                    _shell.SetStatus("扫描完成，可清理 " + Fmt.Bytes(totalBytes));
                }
                _progress.Visible = false;
                // Any cancellation or error skips this, leaving _hasScanned false so the next
                // activation scans again.
                _progressLabel.Text = string.Empty;
            }
            catch (OperationCanceledException)
            {
                _log.Append(LogLevel.Warning, "扫描已取消。");
            }
            catch (Exception ex)
            {
                Logger.Error("扫描失败：" + ex.Message);
                _log.Append(LogLevel.Error, "扫描失败：" + ex.Message);
            }
            finally
            {
                SetBusy(false);
                UpdateSummary();
            }
        }

        // ---------- 清理（尊重取消令牌） ----------
        private async Task CleanAsync()
        {
            if (_busy) return;
            var selected = _rows.Where(r => r.Checked).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show(this, "请先勾选需要清理的项目。", "清理提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            bool anyAdmin = selected.Any(r => r.Item.RequiresAdmin && !AdminHelper.IsAdmin);
            long estimated = selected.Sum(r => r.Bytes);
            // Lists at most 8 titles; with 11 selected, the dialog shows 8 lines plus a final line
            // giving the total of 11.
            string list = string.Join(Environment.NewLine, selected.Take(8).Select(r => "  · " + r.Item.Title));
            if (selected.Count > 8) list += Environment.NewLine + $"  · 等共 {selected.Count} 项";

            var confirm = "即将永久删除以下内容，删除后无法恢复：" + Environment.NewLine + Environment.NewLine +
                list + Environment.NewLine + Environment.NewLine +
                "预计释放：" + Fmt.Bytes(estimated) + Environment.NewLine +
                "正在使用中的文件会自动跳过。" +
                (anyAdmin ? Environment.NewLine + Environment.NewLine + "提示：部分项目需要管理员权限，未以管理员运行时将被跳过。" : string.Empty);
            // The default button is No (Button2), so pressing Enter does not start a permanent
            // delete.
            var result = MessageBox.Show(FindForm(), confirm, _privacy ? "确认清除痕迹" : "确认清理",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;

            SetBusy(true);
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            _log.Append(LogLevel.Info, $"开始清理 {selected.Count} 个项目…");
            _shell.SetStatus("正在清理…");
            _progress.Visible = true;
            // This is at least 1, because an empty selection returned earlier.
            _progress.Maximum = selected.Count;
            _progress.Value = 0;

            long freed = 0; int deleted = 0; int failed = 0; int completed = 0;
            int skippedForAdmin = 0;
            try
            {
                // Items are cleaned one after another in row order; cancellation is only checked
                // between items.
                foreach (var row in selected)
                {
                    token.ThrowIfCancellationRequested();

                    // Unelevated admin-only items count toward progress and skippedForAdmin, but
                    // not toward failed.
                    if (row.Item.RequiresAdmin && !AdminHelper.IsAdmin)
                    {
                        skippedForAdmin++;
                        _log.Append(LogLevel.Warning, row.Item.Title + "：已跳过（需要管理员权限）");
                        completed++;
                        _progress.Value = completed;
                        continue;
                    }

                    _progressLabel.Text = $"清理 {completed + 1}/{selected.Count}";
                    var item = row.Item;
                    var res = await Task.Run(() => CleanEngine.Clean(item, token, null), token);
                    freed += res.Bytes;
                    deleted += res.Deleted;
                    failed += res.Failed;
                    completed++;
                    _progress.Value = completed;

                    // After partial failures the item is rescanned, so the row shows what remains;
                    // otherwise the row is reset to empty. Either way it is unchecked.
                    if (res.Failed > 0)
                    {
                        var stat = await Task.Run(() => CleanEngine.Scan(item, token), token);
                        row.SetStat(stat, false);
                        row.Checked = false;
                    }
                    else
                    {
                        row.SetStat(CleanStat.Empty, false);
                        row.Checked = false;
                    }

                    // 每一行都给清晰的结果：做了什么、怎么做的
                    if (res.Completed)
                        _log.Append(LogLevel.Success, $"{item.Title}：释放 {Fmt.Bytes(res.Bytes)}，清理 {res.Deleted:N0} 项");
                    else
                        _log.Append(LogLevel.Warning, item.Title + "：未能完成清理");
                    if (res.Failed > 0)
                    {
                        _log.Append(LogLevel.Warning, $"{item.Title}：{res.Failed:N0} 项被占用或权限不足，已跳过");

                        // 给出针对具体项目的可操作建议
                        if (item.Id == "thumb-cache")
                            _log.Append(LogLevel.Info, "缩略图缓存正被资源管理器占用：可到“系统优化”页点击“重启资源管理器”后再清理。");
                        else if (item.Id == "crash-dumps")
                            _log.Append(LogLevel.Info, "部分转储文件由 Windows 错误报告服务占用，重启电脑后可以再次清理。");
                    }
                }

                Logger.Success($"清理完成：释放 {Fmt.Bytes(freed)}，删除 {deleted} 项，跳过 {failed} 项");
                _log.Append(LogLevel.Success,
                    $"清理完成：共释放 {Fmt.Bytes(freed)}，删除 {deleted:N0} 项" +
                    (failed > 0 ? $"，{failed:N0} 项被跳过" : string.Empty) + "。");
                _shell.SetStatus("清理完成，释放 " + Fmt.Bytes(freed));

                // 结论性提示框：包含实际释放的空间
                string summary = "释放空间：" + Fmt.Bytes(freed) + Environment.NewLine +
                                 $"清理项目：{deleted:N0} 个" +
                                 (failed > 0 ? Environment.NewLine + $"已跳过：{failed:N0} 个（正在使用或权限不足）" : string.Empty) +
                                 (skippedForAdmin > 0 ? Environment.NewLine + $"需管理员：{skippedForAdmin} 个项目未处理" : string.Empty);
                // 若因拒绝访问基本无法清理，补充操作建议
                if (failed > 0 && freed == 0)
                {
                    summary += Environment.NewLine + Environment.NewLine +
                        "若已以管理员身份运行仍提示拒绝访问，请检查火绒/360 等安全软件是否拦截了本程序，或把 EXE 从 D:\\wwwroot 等网站目录复制到桌面/其他文件夹后再运行。";
                    _log.Append(LogLevel.Warning,
                        "本次没有释放空间：若已以管理员身份运行仍提示拒绝访问，请检查火绒/360 等安全软件是否拦截了本程序，或把 EXE 从 D:\\wwwroot 等网站目录复制到桌面/其他文件夹后再运行。");
                }
                // The final dialog reports the totals gathered across all processed items.
                MessageBox.Show(FindForm(), "清理完成" + Environment.NewLine + Environment.NewLine + summary, _privacy ? "清除完成" : "清理完成",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (OperationCanceledException)
            {
                _log.Append(LogLevel.Warning, "清理已取消。");
            }
            catch (Exception ex)
            {
                Logger.Error("清理失败：" + ex.Message);
                _log.Append(LogLevel.Error, "清理失败：" + ex.Message);
                // Unexpected errors are shown to the user with the message passed through
                // Hints.WithPermissionHint.
                MessageBox.Show(FindForm(), "清理过程中出现错误：" + Environment.NewLine +
                    Hints.WithPermissionHint(ex.Message), "清理失败",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success, cancellation or error alike, so the page always returns to
                // an idle state.
                _progress.Visible = false;
                _progressLabel.Text = string.Empty;
                SetBusy(false);
                UpdateSummary();
            }
        }

        public void OnActivated()
        {
            _shell.SetStatus(_privacy ? "隐私痕迹清理" : "垃圾清理");
            // Starts the first scan when the page is shown, unless one has already completed or
            // work is running.
            if (!_hasScanned && !_busy) _ = ScanAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels any running scan or clean so background tasks stop when the page goes
                // away; exceptions from Cancel or Dispose are ignored.
                try { _cts?.Cancel(); _cts?.Dispose(); }
                catch { }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pairs each finished scan result with its row, so the WhenAny loop knows which row to
        /// update.
        /// </summary>
        private sealed class ScanOutcome
        {
            public ScanOutcome(CleanRow row, CleanStat stat) { Row = row; Stat = stat; }
            public CleanRow Row { get; }
            public CleanStat Stat { get; }
        }
    }
}
