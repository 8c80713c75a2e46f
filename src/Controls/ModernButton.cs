using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanupToolbox.Controls
{
    /// <summary>
    /// Owner-drawn rounded button. Primary is filled with the accent colour, Secondary is white with
    /// a border; both have hover, pressed and disabled looks from Theme.
    /// </summary>
    internal sealed class ModernButton : Button
    {
        private ButtonKind _kind = ButtonKind.Secondary;
        private bool _hovered;
        private bool _pressed;

        public ModernButton()
        {
            // All drawing is done in OnPaint, so the base Button look never shows. ResizeRedraw
            // keeps the rounded shape matched to the size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
            BackColor = Theme.Card;
        }

        public ButtonKind Kind
        {
            get { return _kind; }
            set
            {
                // ShowPage sets Kind on every nav button at each switch, so an unchanged kind
                // skips the repaint.
                if (_kind == value) return;
                _kind = value;
                Invalidate();
            }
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
            // Pressed is cleared when the mouse leaves, so releasing the button elsewhere does not
            // leave it drawn pressed.
            _pressed = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button gives the pressed look.
            if (e.Button != MouseButtons.Left) return;
            _pressed = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _pressed = false;
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // The hand cursor is shown only while the button can be clicked.
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The parent colour fills the corners outside the rounded shape.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);

            Color fill, border, text;
            if (_kind == ButtonKind.Primary)
            {
                // Disabled wins over pressed, which wins over hovered. A disabled primary button
                // uses a mix of the accent and white.
                fill = !Enabled ? Theme.Blend(Theme.Primary, Color.White, 0.55f)
                    : (_pressed ? Theme.PrimaryPressed : (_hovered ? Theme.PrimaryHover : Theme.Primary));
                // Border and fill are the same colour, so a primary button shows no separate
                // outline.
                border = fill;
                text = Color.White;
            }
            else
            {
                fill = !Enabled ? Theme.Background
                    : (_pressed ? Theme.Blend(Theme.Selection, Theme.Primary, 0.12f) : (_hovered ? Theme.Selection : Theme.Card));
                // Hovering or pressing a secondary button turns both its border and its text to
                // the accent colour.
                border = !Enabled ? Theme.Border : (_hovered || _pressed ? Theme.Primary : Theme.BorderStrong);
                text = !Enabled ? Theme.TextMuted : (_hovered || _pressed ? Theme.Primary : Theme.Text);
            }

            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1f, Height - 1f), 7f))
            using (SolidBrush brush = new SolidBrush(fill))
            using (Pen pen = new Pen(border, 1f))
            {
                g.FillPath(brush, path);
                g.DrawPath(pen, path);
            }
            // NoPrefix draws '&' literally instead of as a mnemonic underline. Long captions stay
            // on one line and end in an ellipsis.
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, text,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            // The focus rectangle sits 3px inside the edge, within the rounded border, and only
            // when the system shows keyboard cues.
            if (Focused && ShowFocusCues)
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(ClientRectangle, -3, -3));
        }
    }
}
