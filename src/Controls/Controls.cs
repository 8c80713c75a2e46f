/*
 * Owner-drawn WinForms controls for the cleanup tool's interface: a toggle switch, a flat
 * drop-down list, a log panel, a page header card, and row controls for a cleanup item and a
 * startup entry. The controls draw themselves in OnPaint with double buffering. Most clear to the
 * parent's background before drawing a rounded card or hover highlight through Theme helpers, so
 * the corners blend with whatever hosts them. The switch and the cleanup row keep their own
 * checked state and raise CheckedChanged when it changes. The startup row never changes its Entry;
 * it only raises ToggleRequested, and its button text follows Entry.Enabled when RefreshState is
 * called.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CleanupToolbox.Cleanup;
using CleanupToolbox.Core;
using CleanupToolbox.Startup;

namespace CleanupToolbox.Controls
{
    /// <summary>
    /// Pill-shaped on/off switch that toggles on a left click or on Enter or Space. OnPaint derives
    /// the knob position and track colour from _checked, _hovered and Enabled.
    /// </summary>
    internal sealed class ToggleSwitch : Control
    {
        private bool _checked;
        /// <summary>
        /// Set by mouse enter and leave. It only changes the track colour, never the state.
        /// </summary>
        private bool _hovered;

        /// <summary>
        /// Raised only from the Checked setter, after the repaint is queued, and only when the
        /// value actually changes.
        /// </summary>
        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Assigning the current value returns early, so handlers never see a change that
                // did not happen.
                if (_checked == value) return;
                _checked = value;
                Invalidate();
                if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the state and repaints without raising CheckedChanged. This lets code sync the
        /// switch without re-running its own change handlers.
        /// </summary>
        public void SetCheckedSilently(bool value)
        {
            if (_checked == value) return;
            _checked = value;
            Invalidate();
        }

        public ToggleSwitch()
        {
            // UserPaint with double buffering lets OnPaint draw every pixel without flicker.
            // ResizeRedraw is needed because the track and knob geometry scale with Width and
            // Height.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // At this default size OnPaint computes a knob diameter of 18 and a track corner
            // radius of 11.
            Size = new Size(44, 24);
            Cursor = Cursors.Hand;
            TabStop = true;
            BackColor = Theme.Card;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // The cursor follows Enabled so a disabled switch stops looking clickable. The repaint
            // switches to the greyed colours.
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hovered = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hovered = false;
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Focus changes repaint so the focus rectangle in OnPaint appears or disappears.
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Toggles on release only while the pointer is still inside the control, so pressing
            // and then dragging off does nothing.
            if (Enabled && e.Button == MouseButtons.Left && ClientRectangle.Contains(e.Location))
                Checked = !Checked;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!Enabled) return;
            // Enter and Space both toggle, and the key is marked handled.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                Checked = !Checked;
                e.Handled = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clearing with the parent's colour makes the corners outside the rounded track match
            // the host.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            // The track is inset 1px on every side. Radius h/2 gives fully round ends: at 24px
            // height, h = 22 and the radius is 11.
            float w = Width - 2f, h = Height - 2f;
            using (GraphicsPath track = Theme.RoundedRectangle(new RectangleF(1f, 1f, w, h), h / 2f))
            using (SolidBrush tb = new SolidBrush(!Enabled ? Color.FromArgb(232, 236, 243)
                : (_checked ? (_hovered ? Theme.PrimaryHover : Theme.Primary)
                : (_hovered ? Color.FromArgb(200, 208, 221) : Color.FromArgb(205, 214, 226)))))
                g.FillPath(tb, track);
            // The knob leaves a 3px margin top and bottom. At 44x24 its diameter is 18, placed at
            // x = 3 when off and 44 - 18 - 3 = 23 when on.
            float knobD = Height - 6f;
            float kx = _checked ? (Width - knobD - 3f) : 3f;
            RectangleF knob = new RectangleF(kx, 3f, knobD, knobD);
            using (SolidBrush kb = new SolidBrush(Enabled ? Color.White : Color.FromArgb(246, 248, 252)))
                g.FillEllipse(kb, knob);
            // The focus rectangle is drawn only when focused and Windows is showing keyboard cues.
            if (Focused && ShowFocusCues)
            {
                Rectangle fr = Rectangle.Inflate(ClientRectangle, -3, -3);
                ControlPaint.DrawFocusRectangle(g, fr);
            }
        }
    }

    /// <summary>
    /// Non-editable drop-down list that draws its own items. The selected item gets the Selection
    /// background and main text colour; the others are white with secondary text.
    /// </summary>
    internal sealed class FlatComboBox : ComboBox
    {
        public FlatComboBox()
        {
            // OwnerDrawFixed makes WinForms call OnDrawItem for every item at the fixed
            // ItemHeight.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.Flat;
            this.Font = Theme.UiFont(9.2f);
            this.BackColor = Color.White;
            this.ForeColor = Theme.Text;
            ItemHeight = 22;
            DropDownHeight = 260;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // A negative index means there is no item to draw, so nothing is painted.
            if (e.Index < 0) return;
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            using (SolidBrush b = new SolidBrush(selected ? Theme.Selection : Color.White))
                e.Graphics.FillRectangle(b, e.Bounds);
            // GetItemText applies the list's display formatting. A null result falls back to empty
            // text.
            string text = this.GetItemText(Items[e.Index]) ?? string.Empty;
            // Text starts 8px in and is 12px narrower than the item, leaving 4px on the right.
            // Text that is too long ends in an ellipsis.
            TextRenderer.DrawText(e.Graphics, text, this.Font,
                new Rectangle(e.Bounds.X + 8, e.Bounds.Y, e.Bounds.Width - 12, e.Bounds.Height),
                selected ? Theme.Text : Theme.TextSecondary,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// Rounded card with a title, a clear button and a read-only rich text box. Append writes a
    /// timestamped, colour-coded line and trims the box to roughly its last 400 lines.
    /// </summary>
    internal sealed class LogView : Panel
    {
        private readonly RichTextBox _box;
        private readonly ModernButton _clearButton;
        private readonly Label _title;
        private readonly ToolTip _toolTip = new ToolTip();

        public LogView()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Card;
            Height = 108;
            Padding = Padding.Empty;
            _title = new Label
            {
                AutoSize = true, Text = "操作日志", Font = Theme.UiFont(9.4f, FontStyle.Bold),
                ForeColor = Theme.Text, BackColor = Color.Transparent, Location = new Point(16, 10)
            };
            _clearButton = new ModernButton
            {
                Text = "清空", Width = 52, Height = 22, Font = Theme.UiFont(8.2f, FontStyle.Bold),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // The button only empties the on-screen box through Clear; the log file is not touched
            // here.
            _clearButton.Click += delegate { Clear(); };
            _box = new RichTextBox
            {
                BorderStyle = BorderStyle.None, BackColor = Theme.Card, ForeColor = Theme.TextSecondary,
                Font = Theme.UiFont(8.6f), ReadOnly = true, DetectUrls = false,
                ScrollBars = RichTextBoxScrollBars.Vertical, WordWrap = false, ShortcutsEnabled = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(_title);
            Controls.Add(_clearButton);
            Controls.Add(_box);
            // Both tooltips show the log file path from Logger.
            _toolTip.SetToolTip(_title, "完整日志保存在 " + Logger.LogFilePath);
            _toolTip.SetToolTip(_box, "完整日志保存在 " + Logger.LogFilePath);
            // Children are positioned by hand in LayoutChildren whenever the panel is resized.
            Resize += delegate { LayoutChildren(); };
        }

        /// <summary>
        /// Writes three coloured runs in order: the time, the level label, then the message with a
        /// newline. Error messages use the danger colour.
        /// </summary>
        public void Append(LogLevel level, string message)
        {
            // Once the panel is disposed, calls do nothing instead of touching the disposed text
            // box.
            if (this.IsDisposed) return;
            AppendText(string.Format("{0:HH:mm:ss}  ", DateTime.Now), Theme.TextMuted);
            AppendText(Logger.LevelText(level) + "  ", Logger.LevelColor(level));
            AppendText(message + Environment.NewLine, level == LogLevel.Error ? Theme.Danger : Theme.TextSecondary);
            if (_box.Lines.Length > 400)
            {
                int remove = _box.GetFirstCharIndexFromLine(_box.Lines.Length - 400);
                if (remove > 0)
                {
                    // Deletion is done by selecting the leading range and replacing it with empty
                    // text.
                    _box.Select(0, remove);
                    _box.SelectedText = string.Empty;
                }
            }
            // The caret moves to the end and scrolls there, so the newest line stays visible after
            // trimming.
            _box.SelectionStart = _box.TextLength;
            _box.ScrollToCaret();
        }

        /// <summary>
        /// Collapses the selection at the end so the colour applies only to the inserted run. The
        /// default colour is then restored so later text does not inherit it.
        /// </summary>
        public void AppendText(string text, Color color)
        {
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
            _box.SelectionColor = color;
            _box.AppendText(text);
            _box.SelectionColor = _box.ForeColor;
        }

        public void Clear()
        {
            _box.Clear();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears to the parent colour, then draws a 12px-radius card. The half-pixel offset
            // keeps the 1px antialiased border on pixel centres.
            g.Clear(this.Parent != null ? this.Parent.BackColor : Theme.Background);
            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1f, Height - 1f), 12f))
            using (SolidBrush fill = new SolidBrush(Theme.Card))
            using (Pen border = new Pen(Theme.Border, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(border, path);
                // Separator under the title at y = 34. LayoutChildren starts the text box just
                // below it, at y = 42.
                using (Pen line = new Pen(Theme.Border, 1f))
                    g.DrawLine(line, 16, 34, Width - 16, 34);
            }
        }

        private void LayoutChildren()
        {
            // The clear button is right-aligned with a 16px margin but never left of x = 16. The
            // box fills the space below the separator with 16px side margins and a 12px bottom
            // margin (42 + 12 = 54), clamped to at least 40x20.
            _clearButton.Location = new Point(Math.Max(16, Width - _clearButton.Width - 16), 6);
            _box.SetBounds(16, 42, Math.Max(40, Width - 32), Math.Max(20, Height - 54));
        }
    }

    internal sealed class PageHeader : Control
    {
        private readonly string _title;
        private readonly string _subtitle;

        public PageHeader(string title, string subtitle)
        {
            _title = title;
            _subtitle = subtitle;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = 72;
            BackColor = Theme.Card;
            TabStop = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Background);
            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1f, Height - 1f), 12f))
            using (SolidBrush fill = new SolidBrush(Theme.Card))
            using (Pen border = new Pen(Theme.Border, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(border, path);
            }
            // The 40px logo is vertically centred: at the default 72px height it sits at y = 16.
            int icon = 40;
            int iconY = (Height - icon) / 2;
            Rectangle iconRect = new Rectangle(20, iconY, icon, icon);
            using (GraphicsPath iconPath = Theme.RoundedRectangle(iconRect, 9f))
            {
                // The graphics state is saved and restored so the rounded clip and interpolation
                // settings do not affect the text drawn afterwards.
                GraphicsState state = g.Save();
                g.SetClip(iconPath);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(LogoAssets.Logo, iconRect);
                g.Restore(state);
            }
            // Text starts 14px right of the logo, at x = 74.
            int textX = 20 + icon + 14;
            TextRenderer.DrawText(g, _title, Theme.UiFont(13.5f, FontStyle.Bold), new Rectangle(textX, 14, Math.Max(120, Width - textX - 220), 26), Theme.Text, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, _subtitle, Theme.UiFont(8.8f), new Rectangle(textX, 41, Math.Max(120, Width - textX - 280), 20), Theme.TextSecondary, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, AppInfo.CopyrightLine, Theme.UiFont(8.4f), new Rectangle(Width - 250, 28, 230, 20), Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
        }
    }

    /// <summary>
    /// Focusable row for one cleanup item. It shows a custom checkbox, the title with an optional
    /// tag, a detail line, and the item's scan result in a right-hand column.
    /// </summary>
    internal sealed class CleanRow : Control
    {
        private bool _checked;
        private bool _hover;
        private bool _hasStat;
        /// <summary>
        /// _hasStat, _scanning, _bytes, _files and _adminUnavailable change only through SetStat
        /// and SetScanning, and they drive the right-hand text.
        /// </summary>
        private bool _scanning;
        private long _bytes;
        private int _files;
        private bool _adminUnavailable;

        public event EventHandler CheckedChanged;
        public CleanItem Item { get; private set; }
        public long Bytes { get { return _bytes; } }
        public int Files { get { return _files; } }
        public bool HasStat { get { return _hasStat; } }

        public CleanRow(CleanItem item)
        {
            Item = item;
            // The Selectable style lets the row take focus, so Space can toggle it and the focus
            // rectangle can show.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = 58;
            BackColor = Theme.Card;
            Cursor = Cursors.Hand;
            TabStop = true;
            Text = item.Title;
            AccessibleName = item.Title;
            // Text, AccessibleName and the CheckButton role present the row to accessibility tools
            // as a checkbox named after the item.
            AccessibleRole = AccessibleRole.CheckButton;
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                Invalidate();
                if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores a finished scan result and ends the scanning state. adminUnavailable replaces the
        /// count with the admin-required message, drawn in the warning colour.
        /// </summary>
        public void SetStat(CleanStat stat, bool adminUnavailable)
        {
            _bytes = stat.Bytes;
            _files = stat.Files;
            _hasStat = true;
            _scanning = false;
            _adminUnavailable = adminUnavailable;
            Invalidate();
        }

        /// <summary>
        /// Starting a scan discards the previous result. Passing false leaves _hasStat as it is, so
        /// without a later SetStat the row shows the not-scanned text.
        /// </summary>
        public void SetScanning(bool scanning)
        {
            _scanning = scanning;
            if (scanning) _hasStat = false;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = false;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // A left click released inside the row toggles it and takes focus. Unlike
            // ToggleSwitch, there is no Enabled check.
            if (e.Button == MouseButtons.Left && ClientRectangle.Contains(e.Location))
            {
                Checked = !Checked;
                Focus();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only Space toggles here; Enter is not handled.
            if (e.KeyCode == Keys.Space)
            {
                Checked = !Checked;
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Wheel input goes to ScrollHelper so scrolling continues while the pointer is over
            // the row.
            ScrollHelper.ForwardWheel(this, e.Delta);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(this.Parent != null ? this.Parent.BackColor : Theme.Card);
            if (_hover)
            {
                // The hover highlight is a rounded fill inset 2px from the edges.
                using (GraphicsPath rounded = Theme.RoundedRectangle(new RectangleF(2f, 2f, Width - 4f, Height - 4f), 8f))
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(247, 249, 253)))
                    g.FillPath(fill, rounded);
            }
            int boxX = 18;
            int boxSize = 18;
            // The 18px checkbox sits at x = 18, vertically centred: at the default 58px height, y
            // = 20.
            int boxY = (Height - boxSize) / 2;
            Rectangle box = new Rectangle(boxX, boxY, boxSize, boxSize);
            using (GraphicsPath boxPath = Theme.RoundedRectangle(box, 5f))
            {
                if (_checked)
                {
                    using (SolidBrush fill = new SolidBrush(Theme.Primary))
                    {
                        g.FillPath(fill, boxPath);
                        using (Pen check = new Pen(Color.White, 2f)
                        {
                            StartCap = LineCap.Round,
                            EndCap = LineCap.Round,
                            LineJoin = LineJoin.Round
                        })
                        {
                            // The check mark is a three-point polyline in box coordinates, drawn
                            // white over the primary-coloured fill.
                            g.DrawLines(check, new[]
                            {
                                new PointF(box.X + 4.5f, box.Y + 9.2f),
                                new PointF(box.X + 7.6f, box.Y + 12.4f),
                                new PointF(box.X + 13.4f, box.Y + 5.6f)
                            });
                        }
                    }
                }
                else
                {
                    using (SolidBrush fill = new SolidBrush(Color.White))
                    using (Pen border = new Pen(Theme.BorderStrong, 1.4f))
                    {
                        g.FillPath(fill, boxPath);
                        g.DrawPath(border, boxPath);
                    }
                }
            }
            int titleX = 48;
            int statWidth = 168;
            // The right 168px is reserved for the stats column, and the title gets at least 80px.
            // For example, at 600px width, titleW = 600 - 48 - 168 - 20 = 364.
            int titleW = Math.Max(80, Width - titleX - statWidth - 20);
            // The title sits at y = 8 for rows at least 52px tall, otherwise at y = 4. The detail
            // line is always 23px below it.
            int titleY = Height >= 52 ? 8 : 4;
            int detailY = titleY + 23;
            Font bold = Theme.UiFont(10f, FontStyle.Bold);
            Font small = Theme.UiFont(8.3f, FontStyle.Regular);
            int badgeX = titleX;
            Size titleSize = TextRenderer.MeasureText(Item.Title, bold);
            // The badge starts 10px after the drawn title, whose width is capped at titleW because
            // longer titles are ellipsised.
            badgeX += Math.Min(titleW, titleSize.Width) + 10;
            TextRenderer.DrawText(g, Item.Title, bold, new Rectangle(titleX, titleY, titleW, 22), Theme.Text, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            string tag = Item.RequiresAdmin ? "需管理员" : (Item.Caution ? "谨慎" : null);
            // A tag appears only for items that need admin or are marked caution, and only when
            // the title leaves more than 62px spare for the 56px badge.
            if (tag != null && titleSize.Width < titleW - 62)
            {
                Color tagColor = Item.Caution ? Theme.Danger : Theme.Warning;
                RectangleF tagRect = new RectangleF(badgeX, titleY + 3, 56, 17);
                using (GraphicsPath tagPath = Theme.RoundedRectangle(tagRect, 4f))
                using (SolidBrush fill = new SolidBrush(Item.Caution ? Theme.DangerSoft : Theme.WarningSoft))
                {
                    g.FillPath(fill, tagPath);
                    TextRenderer.DrawText(g, tag, Theme.UiFont(7.6f), Rectangle.Round(tagRect), tagColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
                }
            }
            TextRenderer.DrawText(g, Item.Detail, small, new Rectangle(titleX, detailY, Width - titleX - statWidth - 8, 18), Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            string sizeText;
            string countText;
            // Status text, in priority order: scanning, then not yet scanned, then a result with
            // nothing to clean, otherwise the formatted size and count.
            if (_scanning)
            {
                sizeText = "扫描中…";
                countText = string.Empty;
            }
            else if (!_hasStat)
            {
                sizeText = "—";
                countText = "未扫描";
            }
            else if (_bytes <= 0 && _files <= 0)
            {
                sizeText = "0 B";
                countText = "无需清理";
            }
            else
            {
                sizeText = FmtBytes(_bytes);
                countText = CountText();
            }
            // The size is drawn in the main text colour only when a result exists and has bytes or
            // files; otherwise it is muted.
            Color sizeColor = (_hasStat && (_bytes > 0 || _files > 0)) ? Theme.Text : Theme.TextMuted;
            TextRenderer.DrawText(g, sizeText, Theme.UiFont(9.6f, FontStyle.Bold), new Rectangle(Width - statWidth - 4, titleY, statWidth, 22), sizeColor, TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, countText, Theme.UiFont(8.1f), new Rectangle(Width - statWidth - 4, detailY, statWidth, 18), _adminUnavailable ? Theme.Warning : Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            using (Pen line = new Pen(Color.FromArgb(240, 243, 248), 1f))
                g.DrawLine(line, titleX, Height - 1, Width - 18, Height - 1);
            if (Focused && ShowFocusCues)
            {
                // The focus rectangle is inset 14px horizontally and sits just above the bottom
                // separator line.
                Rectangle fr = new Rectangle(14, 3, Width - 28, Height - 8);
                ControlPaint.DrawFocusRectangle(g, fr);
            }
        }

        private string FmtBytes(long bytes) { return Fmt.Bytes(bytes); }

        /// <summary>
        /// The admin-required message overrides any count. Registry values are counted as records,
        /// the clipboard always reads as one item, and all other kinds show a file count using N0
        /// grouping.
        /// </summary>
        private string CountText()
        {
            if (_adminUnavailable)
                return "需要管理员权限";
            switch (Item.Kind)
            {
                case CleanKind.RegistryValues:
                    return string.Format("{0:N0} 条记录", _files);
                case CleanKind.Clipboard:
                    return "1 项内容";
                case CleanKind.RecycleBin:
                    return string.Format("{0:N0} 个文件", _files);
                default:
                    return string.Format("{0:N0} 个文件", _files);
            }
        }
    }

    /// <summary>
    /// Row for one startup entry with a status dot, name, command, state text, location, and an
    /// enable/disable button. The button only raises ToggleRequested.
    /// </summary>
    internal sealed class StartupRow : Control
    {
        private readonly ModernButton _button;
        private bool _hover;

        public event EventHandler ToggleRequested;
        public StartupEntry Entry { get; private set; }

        public StartupRow(StartupEntry entry)
        {
            Entry = entry;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = 64;
            BackColor = Theme.Card;
            Cursor = Cursors.Default;
            Text = entry.Name;
            AccessibleName = entry.Name;
            _button = new ModernButton
            {
                Text = entry.Enabled ? "禁用" : "启用", Width = 68, Height = 28,
                Font = Theme.UiFont(8.6f, FontStyle.Bold), Kind = ButtonKind.Secondary
            };
            // The row does not change Entry itself; the handler of ToggleRequested does the work.
            _button.Click += delegate { if (ToggleRequested != null) ToggleRequested(this, EventArgs.Empty); };
            Controls.Add(_button);
            // The button is repositioned on every resize by LayoutButton.
            Resize += delegate { LayoutButton(); };
        }

        /// <summary>
        /// Disables the button while an operation runs. RefreshState later sets Enabled again from
        /// the admin rule.
        /// </summary>
        public void SetBusy(bool busy)
        {
            _button.Enabled = !busy;
        }

        /// <summary>
        /// Re-reads Entry.Enabled for the button label. Without admin rights the button stays
        /// enabled only for entries that are enabled, so the only action left is disabling.
        /// </summary>
        public void RefreshState(bool adminUnavailable)
        {
            _button.Text = Entry.Enabled ? "禁用" : "启用";
            _button.Enabled = !adminUnavailable || Entry.Enabled;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = false;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollHelper.ForwardWheel(this, e.Delta);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(this.Parent != null ? this.Parent.BackColor : Theme.Card);
            if (_hover)
            {
                using (GraphicsPath rounded = Theme.RoundedRectangle(new RectangleF(2f, 2f, Width - 4f, Height - 4f), 8f))
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(247, 249, 253)))
                    g.FillPath(fill, rounded);
            }
            // Leaves 300px on the right for the state column, location and button, with the name
            // at least 120px wide.
            int textWidth = Math.Max(120, Width - 300);
            // The dot uses the success colour when the entry is enabled and grey when it is not.
            using (SolidBrush dot = new SolidBrush(Entry.Enabled ? Theme.Success : Color.FromArgb(176, 186, 200)))
                g.FillEllipse(dot, 18, Height / 2 - 4, 8, 8);
            TextRenderer.DrawText(g, Entry.Name, Theme.UiFont(9.8f, FontStyle.Bold), new Rectangle(36, 8, textWidth, 22), Theme.Text, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, Entry.Command, Theme.UiFont(8.2f), new Rectangle(36, 33, Width - 300, 18), Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            string state = Entry.Enabled ? "已启用" : "已禁用";
            // The state text and location are right-aligned in a column starting at Width - 232,
            // to the left of the button.
            TextRenderer.DrawText(g, state, Theme.UiFont(8.6f, FontStyle.Bold), new Rectangle(Width - 232, 12, 70, 20), Entry.Enabled ? Theme.Success : Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, Entry.Location, Theme.UiFont(8f), new Rectangle(Width - 232, 34, 150, 18), Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            using (Pen line = new Pen(Color.FromArgb(240, 243, 248), 1f))
                g.DrawLine(line, 36, Height - 1, Width - 18, Height - 1);
        }

        private void LayoutButton()
        {
            // The button keeps an 18px right margin, never moves left of x = 160, and is
            // vertically centred: at the default 64px height, y = 18.
            _button.Location = new Point(Math.Max(160, Width - _button.Width - 18), (Height - _button.Height) / 2);
        }
    }
}
