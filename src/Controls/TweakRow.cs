/*
 * Shows one TweakItem as a clickable row with an embedded ToggleSwitch. The row never changes the
 * tweak's applied state itself. A click on the switch, or anywhere else on the row, raises
 * ToggleRequested, and the owner reports the outcome back through SetState, which updates the
 * switch without firing the event again. SetState and SetBusy both drive the switch's Enabled
 * flag, and an unavailable admin state keeps it disabled even after busy ends. Painting shows the
 * title, the detail, a status badge and a restart/effect hint, with a hover background.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CleanupToolbox.Tweaks;

namespace CleanupToolbox.Controls
{
    /// <summary>单行系统优化开关项</summary>
    internal sealed class TweakRow : Control
    {
        private readonly ToggleSwitch _switch;
        private bool _hover;
        private bool _applied;
        private bool _adminUnavailable;

        /// <summary>
        /// Raised when the switch's Checked changes through its normal setter, or on a row click
        /// while the switch is disabled.
        /// </summary>
        public event EventHandler ToggleRequested;

        public TweakItem Item { get; private set; }

        public TweakRow(TweakItem item)
        {
            Item = item;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = 64;
            BackColor = Theme.Card;
            Cursor = Cursors.Hand;
            Text = item.Title;
            AccessibleName = item.Title;

            _switch = new ToggleSwitch();
            _switch.CheckedChanged += delegate { OnSwitchToggled(); };
            Controls.Add(_switch);
            // Repositions the switch whenever the row is resized, keeping it at the right edge.
            Resize += delegate { LayoutSwitch(); };
        }

        /// <summary>更新行状态（不触发回调）</summary>
        public void SetState(bool applied, bool adminUnavailable)
        {
            _applied = applied;
            _adminUnavailable = adminUnavailable;
            _switch.SetCheckedSilently(applied);
            // With no admin rights the switch cannot be operated directly, and the badge shows the
            // admin warning.
            _switch.Enabled = !adminUnavailable;
            Invalidate();
        }

        /// <summary>是否已处于优化状态</summary>
        public bool Applied { get { return _applied; } }

        /// <summary>开关当前向着的目标状态</summary>
        public bool SwitchChecked { get { return _switch.Checked; } }

        /// <summary>操作执行中时锁定交互</summary>
        public void SetBusy(bool busy)
        {
            // Leaving the busy state re-enables the switch only when admin is available, so
            // SetState's rule holds.
            _switch.Enabled = !busy && !_adminUnavailable;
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
            // The wheel is passed to the parent panel so scrolling keeps working while the pointer
            // is over a row.
            ScrollHelper.ForwardWheel(this, e.Delta);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Reacts only to a left-button release inside the row, so pressing and then dragging
            // off the row cancels the click.
            if (e.Button != MouseButtons.Left || !ClientRectangle.Contains(e.Location))
            {
                return;
            }
            // When the switch is disabled (busy or no admin), ToggleRequested is raised directly
            // without flipping the switch, so the owner still learns of the click.
            if (!_switch.Enabled)
            {
                OnSwitchToggled();
                return;
            }
            // Clicks on the switch itself are handled by the switch; anywhere else, flipping
            // Checked fires CheckedChanged and thus ToggleRequested.
            if (!_switch.Bounds.Contains(e.Location))
            {
                _switch.Checked = !_switch.Checked;
            }
        }

        private void OnSwitchToggled()
        {
            if (ToggleRequested != null)
            {
                ToggleRequested(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            // Hover draws a light rounded background inset 2 px from each edge.
            if (_hover)
            {
                using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(2, 2, Width - 4, Height - 4), 8))
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(247, 249, 253)))
                {
                    g.FillPath(brush, path);
                }
            }
            // 标题与说明（使用 GDI 文本渲染获得清晰字形）
            TextRenderer.DrawText(g, Item.Title, Theme.UiFont(9.8f, FontStyle.Bold),
                                  new Rectangle(18, 8, Math.Max(120, Width - 260), 22),
                                  _adminUnavailable ? Theme.TextSecondary : Theme.Text,
                                  TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(g, Item.Detail, Theme.UiFont(8.2f),
                                  new Rectangle(18, 31, Math.Max(120, Width - 260), 18),
                                  Theme.TextMuted,
                                  TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            // 状态徽标
            string badge = _adminUnavailable ? "需管理员" : (_applied ? "已优化" : "默认");
            // Badge priority: admin unavailable wins over applied, which wins over the default
            // state.
            Color badgeColor = _adminUnavailable ? Theme.Warning : (_applied ? Theme.Success : Theme.TextMuted);
            TextRenderer.DrawText(g, badge, Theme.UiFont(8.4f, FontStyle.Bold),
                                  new Rectangle(Width - 178, 20, 90, 20), badgeColor,
                                  TextFormatFlags.SingleLine | TextFormatFlags.Right);
            // 影响说明
            TextRenderer.DrawText(g, Item.RequiresRestart ? "重启生效" : Item.Effect,
                                  Theme.UiFont(7.8f), new Rectangle(Width - 200, 40, 122, 16), Theme.TextMuted,
                                  TextFormatFlags.SingleLine | TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
            // A faint divider on the last pixel row, inset 18 px at both ends, separates stacked
            // rows.
            using (Pen divider = new Pen(Color.FromArgb(240, 243, 248), 1))
            {
                g.DrawLine(divider, 18, Height - 1, Width - 18, Height - 1);
            }
        }

        private void LayoutSwitch()
        {
            // Right-aligns the switch 26 px from the edge but never left of x=180, centred
            // vertically. For example, a 600 px row with a 44 px switch puts it at x=530.
            _switch.Location = new Point(Math.Max(180, Width - _switch.Width - 26),
                                         (Height - _switch.Height) / 2);
        }
    }
}
