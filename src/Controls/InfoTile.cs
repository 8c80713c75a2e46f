/*
 * Paints a small metric card with three stacked texts: a muted caption, a bold value in a settable
 * colour, and an optional detail line pinned to the bottom edge. Each property setter stores its
 * value and calls Invalidate, so changes repaint on the next paint cycle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanupToolbox.Controls
{
    /// <summary>信息卡片（标题 + 数值 + 说明）</summary>
    internal sealed class InfoTile : Control
    {
        private string _caption = string.Empty;
        /// <summary>
        /// The value starts as a dash so an unset tile shows a placeholder. Setting Value to null
        /// stores an empty string, not the dash.
        /// </summary>
        private string _value = "—";
        private string _detail = string.Empty;
        private Color _valueColor = Theme.Text;

        public InfoTile()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Card;
            Height = 64;
        }

        /// <summary>指标标题</summary>
        public string Caption
        {
            get { return _caption; }
            // Null is stored as an empty string so OnPaint can read Length without a null check.
            set { _caption = value ?? string.Empty; Invalidate(); }
        }

        /// <summary>指标数值</summary>
        public string Value
        {
            get { return _value; }
            set { _value = value ?? string.Empty; Invalidate(); }
        }

        /// <summary>补充说明</summary>
        public string Detail
        {
            get { return _detail; }
            set { _detail = value ?? string.Empty; Invalidate(); }
        }

        /// <summary>数值颜色</summary>
        public Color ValueColor
        {
            get { return _valueColor; }
            set { _valueColor = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            // Text widths are Width-6 with a floor of 20 px, and each line is single-line with an
            // ellipsis when too long.
            TextRenderer.DrawText(g, _caption, Theme.UiFont(8.4f), new Rectangle(2, 2, Math.Max(20, Width - 6), 18),
                                  Theme.TextMuted, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(g, _value, Theme.UiFont(11.5f, FontStyle.Bold),
                                  new Rectangle(2, 20, Math.Max(20, Width - 6), 26), _valueColor,
                                  TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            // An empty detail is skipped entirely. When present it is drawn at Height-20, so it
            // moves with the tile's height rather than sitting under the value.
            if (_detail.Length > 0)
            {
                TextRenderer.DrawText(g, _detail, Theme.UiFont(8.0f), new Rectangle(2, Height - 20, Math.Max(20, Width - 6), 16),
                                      Theme.TextMuted, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
