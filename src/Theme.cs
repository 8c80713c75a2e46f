/*
 * Supplies the shared fonts, drawing helpers and colour palette for the UI: two font factories, a
 * rounded-rectangle path builder, a linear colour blend and a set of read-only colours. Each font
 * call creates a new Font and each RoundedRectangle call a new GraphicsPath, so the caller owns
 * and disposes what it receives.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CleanupToolbox
{
    internal static class Theme
    {
        /// <summary>
        /// Sizes are in points, and the family is fixed; only size and style vary.
        /// </summary>
        public static Font UiFont(float size, FontStyle style = FontStyle.Regular)
        {
            return new Font("Microsoft YaHei UI", size, style, GraphicsUnit.Point);
        }

        public static Font NumberFont(float size, FontStyle style = FontStyle.Bold)
        {
            return new Font("Segoe UI", size, style, GraphicsUnit.Point);
        }

        public static GraphicsPath RoundedRectangle(RectangleF bounds, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            // Bounds with zero or negative width or height yield an empty path rather than
            // throwing.
            if (bounds.Width <= 0 || bounds.Height <= 0) return path;
            // The radius is clamped to half the shorter side. For example, bounds of 100x40 with
            // radius 30 give 20, so opposite corner arcs meet but never overlap.
            radius = Math.Max(0, Math.Min(radius, Math.Min(bounds.Width, bounds.Height) / 2));
            // A radius this small is drawn as a plain rectangle instead of near-zero arcs.
            if (radius <= 0.1f)
            {
                path.AddRectangle(bounds);
                return path;
            }

            float diameter = radius * 2;
            RectangleF arc = new RectangleF(bounds.X, bounds.Y, diameter, diameter);
            // One diameter-sized arc box moves around the corners clockwise: top-left at 180°,
            // top-right at 270°, bottom-right at 0° and bottom-left at 90°, each a 90° sweep.
            // CloseFigure joins the last arc back to the first.
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.X;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        public static Color Blend(Color first, Color second, float amount)
        {
            // The amount is clamped to 0..1, where 0 returns first and 1 returns second. Each
            // channel is interpolated and truncated; black to white at 0.5 gives 0 + 255 * 0.5 =
            // 127.5, which becomes 127.
            amount = Math.Min(1f, Math.Max(0f, amount));
            return Color.FromArgb(
                (int)(first.A + (second.A - first.A) * amount),
                (int)(first.R + (second.R - first.R) * amount),
                (int)(first.G + (second.G - first.G) * amount),
                (int)(first.B + (second.B - first.B) * amount));
        }

        public static readonly Color Background = Color.FromArgb(244, 246, 250);
        public static readonly Color Card = Color.White;
        public static readonly Color Border = Color.FromArgb(226, 231, 240);
        public static readonly Color BorderStrong = Color.FromArgb(209, 218, 231);

        public static readonly Color Text = Color.FromArgb(31, 42, 58);
        public static readonly Color TextSecondary = Color.FromArgb(103, 116, 136);
        public static readonly Color TextMuted = Color.FromArgb(145, 156, 172);

        public static readonly Color Primary = Color.FromArgb(37, 99, 235);
        public static readonly Color PrimaryHover = Color.FromArgb(29, 78, 216);
        public static readonly Color PrimaryPressed = Color.FromArgb(30, 64, 175);
        public static readonly Color Selection = Color.FromArgb(232, 240, 254);

        public static readonly Color Success = Color.FromArgb(40, 166, 112);
        public static readonly Color SuccessHover = Color.FromArgb(31, 145, 96);
        public static readonly Color Danger = Color.FromArgb(220, 84, 84);
        public static readonly Color Warning = Color.FromArgb(214, 140, 40);
        public static readonly Color WarningSoft = Color.FromArgb(253, 246, 232);
        public static readonly Color DangerSoft = Color.FromArgb(253, 240, 240);
    }
}
