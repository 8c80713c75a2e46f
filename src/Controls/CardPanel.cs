using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanupToolbox.Controls
{
    /// <summary>
    /// White rounded card with a Theme.Border outline. The padding keeps docked children inside the
    /// rounded corners.
    /// </summary>
    internal sealed class CardPanel : Panel
    {
        public CardPanel()
        {
            // Both UserPaint and OptimizedDoubleBuffer are needed for OnPaint to draw the card
            // flicker-free. ResizeRedraw repaints the whole outline at each new size, not just the
            // exposed strip.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Card;
            Padding = new Padding(4);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Painting the parent's colour first makes the corners outside the rounded shape match
            // whatever the card sits on. Theme.Background is used before the card has a parent.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Background);
            // The half-pixel offset and one-pixel-smaller size put the 1px border on whole pixels,
            // so the right and bottom edges are not clipped.
            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1f, Height - 1f), 12f))
            using (SolidBrush fill = new SolidBrush(Theme.Card))
            using (Pen border = new Pen(Theme.Border, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(border, path);
            }
        }
    }

    /// <summary>Thin rounded progress track with an accent fill.</summary>
    internal sealed class SlimProgressBar : Control
    {
        private int _maximum = 100;
        private int _value;

        public SlimProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Card;
            Height = 6;
        }

        public int Maximum
        {
            get { return _maximum; }
            // Maximum is at least 1, so the Value / Maximum division in OnPaint never divides by
            // zero. Lowering Maximum also pulls Value down to stay within range.
            set { _maximum = Math.Max(1, value); _value = Math.Min(_value, _maximum); Invalidate(); }
        }

        /// <summary>Clamped to 0..Maximum.</summary>
        public int Value
        {
            get { return _value; }
            set { _value = Math.Max(0, Math.Min(_maximum, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            // A radius of half the height gives round ends: at the default height of 6 the radius
            // is 3.
            float radius = Height / 2f;
            using (GraphicsPath track = Theme.RoundedRectangle(new RectangleF(0, 0, Width, Height), radius))
            using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(232, 237, 245)))
                g.FillPath(trackBrush, track);
            // A zero value draws only the empty track.
            if (_value <= 0) return;
            // The fill width is proportional: Value 25 of Maximum 100 on a 200px track fills 50px.
            using (GraphicsPath fill = Theme.RoundedRectangle(new RectangleF(0, 0, Width * (float)_value / _maximum, Height), radius))
            using (SolidBrush fillBrush = new SolidBrush(Theme.Primary))
                g.FillPath(fillBrush, fill);
        }
    }

    /// <summary>Page logo. The artwork is not part of the sources: this is a blank placeholder image.</summary>
    internal static class LogoAssets
    {
        /// <summary>
        /// One 64×64 bitmap is created when the class is first used and returned on every access.
        /// </summary>
        public static Image Logo { get; } = CreatePlaceholder();

        private static Image CreatePlaceholder()
        {
            Bitmap bitmap = new Bitmap(64, 64);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(Theme.Selection);
            return bitmap;
        }
    }
}
