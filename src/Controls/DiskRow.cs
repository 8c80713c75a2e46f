/*
 * Draws one read-only disk usage row. From left to right it shows a rounded icon square with the
 * drive name, a bold label over a muted detail line, and right-aligned free-space and percentage
 * text, with a thin usage bar along the bottom. All values are fixed in the constructor and the
 * control exposes no setters, so a new row must be built to show new figures. The colours follow
 * the ratio: above 0.9 both texts and the bar turn to the danger colour, and the bar alone uses
 * the warning colour above 0.75.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanupToolbox.Controls
{
    /// <summary>逻辑磁盘用量行（占用进度条）</summary>
    internal sealed class DiskRow : Control
    {
        private readonly string _name;
        private readonly string _label;
        private readonly string _detail;
        private readonly string _freeText;
        private readonly double _ratio;

        public DiskRow(string name, string label, string detail, string freeText, double ratio)
        {
            _name = name;
            _label = label;
            _detail = detail;
            _freeText = freeText;
            // Clamps the ratio into 0..1, so 1.2 becomes 1 and -0.1 becomes 0, which keeps the bar
            // inside its track and the percentage at 100 or below.
            _ratio = Math.Min(1, Math.Max(0, ratio));
            // Double buffering avoids flicker. ResizeRedraw is needed because every text box and
            // the bar width are computed from Width.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = 58;
            BackColor = Theme.Card;
            AccessibleName = name;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears with the parent's colour so the area outside the rounded icon and bar blends
            // with the container.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            RectangleF iconRect = new RectangleF(16, 11, 34, 34);
            using (GraphicsPath path = Theme.RoundedRectangle(iconRect, 7))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(238, 244, 255)))
            {
                g.FillPath(brush, path);
            }
            TextRenderer.DrawText(g, _name, Theme.UiFont(9.4f, FontStyle.Bold),
                                  Rectangle.Round(iconRect), Theme.Primary,
                                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            // Reserves 300 px on the right for the free-space column, and never narrows the label
            // below 80 px, so very narrow rows overlap instead of collapsing.
            TextRenderer.DrawText(g, _label, Theme.UiFont(9.4f, FontStyle.Bold),
                                  new Rectangle(62, 7, Math.Max(80, Width - 300), 20), Theme.Text,
                                  TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(g, _detail, Theme.UiFont(8.0f),
                                  new Rectangle(62, 27, Math.Max(80, Width - 244), 16), Theme.TextMuted,
                                  TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(g, _freeText, Theme.UiFont(9.0f, FontStyle.Bold),
                                  new Rectangle(Width - 220, 7, 204, 20),
                                  _ratio > 0.9 ? Theme.Danger : Theme.TextSecondary,
                                  TextFormatFlags.SingleLine | TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
            // The {0:0} format rounds to a whole number, e.g. a ratio of 0.456 shows as "已用 46%".
            TextRenderer.DrawText(g, string.Format("已用 {0:0}%", _ratio * 100), Theme.UiFont(8.0f),
                                  new Rectangle(Width - 220, 28, 204, 16),
                                  _ratio > 0.9 ? Theme.Danger : Theme.TextMuted,
                                  TextFormatFlags.SingleLine | TextFormatFlags.Right);
            // 进度条
            int barLeft = 62;
            // The bar runs from x=62 to 16 px before the right edge, with at least 60 px of width.
            int barWidth = Math.Max(60, Width - barLeft - 16);
            using (GraphicsPath track = Theme.RoundedRectangle(new RectangleF(barLeft, Height - 15, barWidth, 5), 2.5f))
            using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(232, 237, 245)))
            {
                g.FillPath(trackBrush, track);
            }
            // Ratios of 0.001 or less draw only the empty track.
            if (_ratio > 0.001)
            {
                // For example, 0.8 picks Warning, 0.95 picks Danger and 0.5 picks Primary.
                Color barColor = _ratio > 0.9 ? Theme.Danger : (_ratio > 0.75 ? Theme.Warning : Theme.Primary);
                // The 4 px minimum keeps tiny usage visible: with a 500 px bar and ratio 0.005 the
                // computed 2.5 px is raised to 4.
                using (GraphicsPath fill = Theme.RoundedRectangle(new RectangleF(barLeft, Height - 15,
                                                 Math.Max(4f, (float)(barWidth * _ratio)), 5), 2.5f))
                using (SolidBrush fillBrush = new SolidBrush(barColor))
                {
                    g.FillPath(fillBrush, fill);
                }
            }
        }
    }
}
