/*
 * Holds two small UI helpers. ForwardWheel passes mouse-wheel scrolling from a child row up to its
 * scrollable parent panel, and Ui builds labels, buttons, separators and dots preset with the
 * theme font, transparent background and zero margin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CleanupToolbox.Controls
{
    /// <summary>页面滚动工具</summary>
    internal static class ScrollHelper
    {
        /// <summary>将滚轮消息转发给外层可滚动面板</summary>
        public static void ForwardWheel(Control control, int delta)
        {
            // A zero delta would not move anything, so it returns at once.
            if (delta == 0)
            {
                return;
            }
            // Only the direct parent is considered, and only if it is a ScrollableControl with
            // AutoScroll on; deeper ancestors are not searched.
            ScrollableControl host = control.Parent as ScrollableControl;
            if (host == null || !host.AutoScroll)
            {
                return;
            }
            // AutoScrollPosition reads back as a negative Y but is set with a positive one, hence
            // the negation. For example, scrolled 200 px down with delta 120 (wheel up) gives 80,
            // and delta -120 gives 320.
            int current = -host.AutoScrollPosition.Y;
            // Only the top is clamped here, at 0.
            int next = Math.Max(0, current - delta);
            // Skips the assignment when already at the top, so no needless scroll occurs.
            if (next == current)
            {
                return;
            }
            host.AutoScrollPosition = new Point(0, next);
        }
    }

    /// <summary>界面元素快捷创建</summary>
    internal static class Ui
    {
        /// <summary>文本标签</summary>
        public static Label Text(string text, float size, Color color, FontStyle style = FontStyle.Regular)
        {
            // Auto-sized label that grows to fit its text.
            return new Label
            {
                AutoSize = true,
                Text = text,
                Font = Theme.UiFont(size, style),
                ForeColor = color,
                BackColor = Color.Transparent,
                Margin = Padding.Empty
            };
        }

        /// <summary>固定尺寸文本标签</summary>
        public static Label TextFixed(string text, float size, Color color, ContentAlignment alignment,
                                      FontStyle style = FontStyle.Regular)
        {
            // Fixed-size label whose box the caller must size; the text is placed by the given
            // alignment.
            return new Label
            {
                AutoSize = false,
                Text = text,
                Font = Theme.UiFont(size, style),
                ForeColor = color,
                BackColor = Color.Transparent,
                TextAlign = alignment,
                Margin = Padding.Empty
            };
        }

        /// <summary>主/次/危险按钮</summary>
        public static ModernButton Button(string text, ButtonKind kind = ButtonKind.Secondary, int width = 96, int height = 32,
                                          float fontSize = 9.2f)
        {
            // Button text is always bold at the given size, 9.2 by default.
            return new ModernButton
            {
                Text = text,
                Kind = kind,
                Width = width,
                Height = height,
                Font = Theme.UiFont(fontSize, FontStyle.Bold)
            };
        }

        /// <summary>水平分隔线</summary>
        public static Panel Separator()
        {
            return new Panel { Height = 1, BackColor = Theme.Border, Margin = Padding.Empty };
        }

        /// <summary>状态指示点</summary>
        public static Panel HoverDot(Color color)
        {
            // Plain 8×8 coloured panel with no rounding of its own.
            return new Panel { Size = new Size(8, 8), BackColor = color };
        }
    }
}
