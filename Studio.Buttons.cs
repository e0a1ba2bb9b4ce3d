/*
 * Custom-painted controls for the Studio form: a media-player icon button, a multi-style button
 * and a one-line status label. PlayerIcon draws its glyph on a 20-by-20 design grid that is shrunk
 * to fit. StudioButton picks one of three looks from its flags: cloud tag first, then tab, then a
 * rounded button. Its mouse and focus overrides track hover and press state and repaint, so
 * OnPaint can choose colors. The plain flag properties do not repaint on their own, so a change to
 * them shows at the next paint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    sealed partial class PlayerIcon : Button
    {
        /// <summary>
        /// Glyph coordinates are in a 20-by-20 box, and the scale is capped at 1, so icons shrink
        /// to fit with a 1-pixel margin but never grow. For a 16-by-24 button the scale is
        /// min(14/20, 22/20) = 0.7, and the box is shifted by (1, 5) to center it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
    {
        var graphics = e.Graphics;
        graphics.Clear(Parent.BackColor);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        float scale = Math.Min(1f, Math.Min((Width - 2) / 20f, (Height - 2) / 20f));
        // A button 2 pixels wide or smaller gets a non-positive scale, so only the background
        // clear is drawn.
        if (scale <= 0) return;
        graphics.TranslateTransform((Width - 20f * scale) / 2f, (Height - 20f * scale) / 2f);
        graphics.ScaleTransform(scale, scale);
        // Hover is read from the cursor position at paint time rather than tracked through mouse
        // events; a disabled icon is always gray.
        Color color = Enabled ? ClientRectangle.Contains(PointToClient(Cursor.Position)) ? CorelGold : Ink : Color.Gray;
    using (var brush = new SolidBrush(color))
    using (var pen = new Pen(color, 1.65f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
    {
        // While Playing, a Play glyph is drawn as Pause, so a single button can toggle between the
        // two.
        PlayerGlyph shown = glyph == PlayerGlyph.Play && Playing ? PlayerGlyph.Pause : glyph;
        switch (shown)
        {
            case PlayerGlyph.Play:
                graphics.FillPolygon(brush, new[] { new Point(5, 2), new Point(17, 10), new Point(5, 18) });
                break;
            case PlayerGlyph.Pause:
                graphics.FillRectangle(brush, 5f, 3f, 3.5f, 14f);
                graphics.FillRectangle(brush, 12f, 3f, 3.5f, 14f);
                break;
            case PlayerGlyph.Restart:
                // The 302-degree arc starts at 218 degrees and leaves an opening on the left, next
                // to the corner mark drawn after it.
                graphics.DrawArc(pen, 3, 3, 14, 14, 218, 302);
                graphics.DrawLines(pen, new[] { new Point(3, 3), new Point(3, 8), new Point(8, 8) });
                break;
            case PlayerGlyph.Fullscreen:
                // Four corner brackets, each 5 units per arm, sit in the corners of the 3-to-17
                // square.
                graphics.DrawLines(pen, new[] { new Point(3, 8), new Point(3, 3), new Point(8, 3) });
                graphics.DrawLines(pen, new[] { new Point(12, 3), new Point(17, 3), new Point(17, 8) });
                graphics.DrawLines(pen, new[] { new Point(17, 12), new Point(17, 17), new Point(12, 17) });
                graphics.DrawLines(pen, new[] { new Point(8, 17), new Point(3, 17), new Point(3, 12) });
                break;
            case PlayerGlyph.Sound:
                graphics.FillPolygon(brush, new[] { new Point(1, 7), new Point(5, 7), new Point(10, 3), new Point(10, 17), new Point(5, 13), new Point(1, 13) });
                // When Muted, an X is drawn beside the speaker. Otherwise two nested 110-degree
                // arcs centered on the rightward direction are drawn.
                if (Muted) { graphics.DrawLine(pen, 13, 7, 18, 13); graphics.DrawLine(pen, 18, 7, 13, 13); }
                else { graphics.DrawArc(pen, 8, 5, 9, 10, -55, 110); graphics.DrawArc(pen, 7, 2, 13, 16, -55, 110); }
                break;
        }
    }
        // The transform is reset first so the focus rectangle is placed in real pixels, 2 pixels
        // inside the client area.
        if (Focused && ShowFocusCues) { graphics.ResetTransform(); ControlPaint.DrawFocusRectangle(graphics, Rectangle.Inflate(ClientRectangle, -2, -2)); }
    }
    }
    /// <summary>
    /// Cloud tags use a custom window region and a bobbing offset. Tabs get a gradient highlight.
    /// All other buttons are rounded rectangles, with optional icons chosen by the remaining flags.
    /// </summary>
    sealed class StudioButton : Button
    {
        /// <summary>
        /// Fixed at construction; a primary button gets the same accent fill as an active tab.
        /// </summary>
        private readonly bool primary;
        /// <summary>
        /// Set by the mouse overrides below; leaving the control clears both flags, so dragging off
        /// cancels the pressed look.
        /// </summary>
        private bool hover;
        private bool pressed;
        public bool ActiveTab { get; set; }
        public bool IsTab { get; set; }
        public bool IsPlanProduce { get; set; }
        public bool PlanReady { get; set; }
        public bool IsPeriod { get; set; }
        /// <summary>
        /// 0 draws text. 1 draws three list rows, and any other value draws a 2-by-2 grid; either
        /// icon replaces the text.
        /// </summary>
        public int ViewModeIcon { get; set; }
        public bool IsCloudTag { get; set; }
        public float CloudOffset { get; set; }
        private int wobblePhase;
        /// <summary>
        /// The breeze phase, 0 to 119: a cloud tag bobs up and down by up to 2 pixels over one cycle.
        /// </summary>
        public int WobblePhase
        {
            get { return wobblePhase; }
            // The offset is 2·sin(value·π/60), one full cycle every 120 steps: 30 gives +2, 60
            // gives 0 and 90 gives −2. The setter does not repaint.
            set { wobblePhase = value; CloudOffset = (float)(2 * Math.Sin(value * Math.PI / 60)); }
        }
        public bool IsAddTag { get; set; }
        public bool UseParentBackground { get; set; }
        public StudioButton(string text, bool primary)
        {
            this.primary = primary;
            Text = text;
            AutoSize = true;
            MinimumSize = new Size(28, 15);
            Font = new Font("Segoe UI", 8.5f);
            Padding = new Padding(3, 0, 3, 0);
            Margin = new Padding(2, 1, 2, 1);
            FlatStyle = FlatStyle.Flat;
            Cursor = Cursors.Hand;
            ForeColor = Color.FromArgb(3, 4, 94);
            // WinForms accepts a transparent BackColor only when SupportsTransparentBackColor is
            // set, so this style must come before the next line.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }
        /// <summary>
        /// Builds the cloud in pixel coordinates: a body from y=14 down to Height−4 with rounded
        /// ends at x=2 and Width−2, and puffs rising above it around the horizontal center. The
        /// caller owns and disposes the returned path.
        /// </summary>
        private GraphicsPath CloudShape()
        {
            GraphicsPath path = new GraphicsPath();
            float midpoint = Width / 2f, right = Width - 2, bottom = Height - 4;
            path.StartFigure();
            path.AddBezier(2, 25, 2, 19, 7, 14, 14, 14);
            path.AddLine(14, 14, midpoint - 20, 14);
            path.AddBezier(midpoint - 20, 14, midpoint - 18, 8, midpoint - 12, 7, midpoint - 8, 9);
            path.AddBezier(midpoint - 8, 9, midpoint - 4, 0, midpoint + 7, 0, midpoint + 11, 9);
            path.AddBezier(midpoint + 11, 9, midpoint + 16, 7, midpoint + 20, 10, midpoint + 22, 14);
            path.AddLine(midpoint + 22, 14, right - 12, 14);
            path.AddBezier(right - 12, 14, right - 5, 14, right, 19, right, 25);
            path.AddBezier(right, 25, right, 32, right - 4, bottom, right - 12, bottom);
            path.AddLine(right - 12, bottom, 14, bottom);
            path.AddBezier(14, bottom, 7, bottom, 2, 33, 2, 25);
            path.CloseFigure();
            return path;
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Only cloud tags at least 60 by 42 reshape their window region; smaller sizes keep
            // whatever region is already set.
            if (!IsCloudTag || Width < 60 || Height < 42) return;
            using (GraphicsPath path = CloudShape())
            using (Pen widening = new Pen(Color.White, 3f))
            {
                // The region joins the fill area with the outline widened by a 3-pixel pen, so the
                // antialiased border is not clipped. The old region is disposed only after the new
                // one is assigned.
                Region region = new Region(path); path.Widen(widening); region.Union(path);
                Region old = Region; Region = region; if (old != null) old.Dispose();
            }
        }
        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = pressed = false; Invalidate(); }
        /// <summary>
        /// Only the left mouse button shows the pressed look.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); pressed = e.Button == MouseButtons.Left; Invalidate(); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); pressed = false; Invalidate(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
        protected override void OnPaint(PaintEventArgs e)
    {
        var graphics = e.Graphics;
        if (IsCloudTag)
        {
            // The parent background is painted first. The whole cloud, text included, is then
            // drawn shifted down by CloudOffset inside a saved graphics state that is restored
            // afterwards.
            base.OnPaintBackground(e);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var state = graphics.Save();
            graphics.TranslateTransform(0, CloudOffset);
            using (GraphicsPath path = CloudShape())
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, Color.White, ActiveTab ? Color.FromArgb(115, 197, 243) : Color.FromArgb(184, 226, 252), 90f))
            using (Pen border = new Pen(Color.FromArgb(100, 172, 226), .8f))
            {
                graphics.FillPath(brush, path);
                graphics.DrawPath(border, path);
            }
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            using (SolidBrush text = new SolidBrush(Color.FromArgb(15, 43, 70)))
                graphics.DrawString(Text, Font, text, new RectangleF(8, 13, Math.Max(0, Width - 16), Height - 17), format);
            graphics.Restore(state);
        }
        else if (IsTab)
        {
            base.OnPaintBackground(e);
            // Bounds are inset by 1 pixel and clamped to at least 1, so the gradient brush never
            // gets an empty rectangle.
            var bounds = new Rectangle(1, 1, Math.Max(1, Width - 2), Math.Max(1, Height - 2));
            if (ActiveTab || hover)
            {
                // The rounded fill is skipped when the bounds are too small for the radius of 8;
                // the text is still drawn.
                if (bounds.Width > 8 && bounds.Height > 8)
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var path = Rounded(bounds, 8))
                    using (var brush = new LinearGradientBrush(bounds, Color.FromArgb(132, 29, 54), Color.FromArgb(78, 19, 37), 90))
                        graphics.FillPath(brush, path);
                    // An active tab also gets a 2-pixel accent underline just above the bottom
                    // edge.
                    if (ActiveTab)
                        using (Pen line = new Pen(Color.FromArgb(246, 83, 106), 2))
                            graphics.DrawLine(line, 2, Height - 2, Width - 3, Height - 2);
                }
            }
            TextRenderer.DrawText(graphics, Text, Font, ClientRectangle, Ink, TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(graphics, ClientRectangle);
        }
        else
        {
            // The clear uses the parent's color only when that color is fully opaque; otherwise it
            // falls back to Surface.
            if (UseParentBackground) base.OnPaintBackground(e);
            else graphics.Clear(Parent != null && Parent.BackColor.A == 255 ? Parent.BackColor : Surface);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Color border = Color.FromArgb(113, 123, 139);
            // Fill priority is disabled, then pressed, then primary or active tab, then hover,
            // then idle. The two lines below override this for plan-produce and add-tag buttons,
            // so those never show the pressed or hover fills.
            Color color = !Enabled ? Color.FromArgb(39, 47, 60) : pressed ? Color.FromArgb(98, 27, 43) : primary || ActiveTab ? Color.FromArgb(130, 26, 48) : hover ? Color.FromArgb(46, 50, 60) : Color.FromArgb(25, 28, 34);
            if (IsPlanProduce) color = PlanReady ? Color.FromArgb(151, 27, 52) : Color.FromArgb(88, 38, 53);
            if (IsAddTag) color = Color.FromArgb(151, 27, 52);
            // Add-tag and plan-produce buttons, and buttons whose text is "Ara" or "Sil", get the
            // accent border.
            if (IsAddTag || IsPlanProduce || Text == "Ara" || Text == "Sil") border = Color.FromArgb(221, 75, 99);
            Color fore = Enabled ? Color.White : Color.FromArgb(165, 175, 191);
            // The radius is the diameter of each corner arc's box. For an 80-by-24 button with
            // radius 12, the top-right arc spans x 66 to 78, and the right edge ends at Width−2.
            int width = Width - 2, height = Height - 2, radius = IsPeriod ? 7 : 12;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(1, 1, radius, radius, 180, 90);
                path.AddArc(width - radius, 1, radius, radius, 270, 90);
                path.AddArc(width - radius, height - radius, radius, radius, 0, 90);
                path.AddArc(1, height - radius, radius, radius, 90, 90);
                path.CloseFigure();
                // Only add-tag and ready plan-produce buttons get a lighter top; in every other
                // case both gradient colors are equal, so the fill is flat.
                using (var brush = new LinearGradientBrush(ClientRectangle, IsAddTag || (IsPlanProduce && PlanReady) ? Color.FromArgb(192, 46, 73) : color, color, 90f))
                using (Pen p = new Pen(Focused && ShowFocusCues ? Color.White : Enabled ? border : color))
                {
                    graphics.FillPath(brush, path);
                    graphics.DrawPath(p, path);
                }
            }
            // View-mode icons are centered and replace the text entirely; the return skips the
            // text drawing below.
            if (ViewModeIcon != 0)
            {
                int centerX = Width / 2;
                int centerY = Height / 2;
                using (var icon = new Pen(Ink, 1.25f))
                {
                    if (ViewModeIcon == 1)
                        for (int row = 0; row <= 10; row += 5)
                        {
                            // Each of the three rows, at centerY−5, centerY and centerY+5, is a
                            // short dash followed by a longer line.
                            graphics.DrawLine(icon, centerX - 7, centerY - 5 + row, centerX - 6, centerY - 5 + row);
                            graphics.DrawLine(icon, centerX - 3, centerY - 5 + row, centerX + 7, centerY - 5 + row);
                        }
                    else
                        for (int row = 0; row < 2; row++)
                            for (int column = 0; column < 2; column++)
                                graphics.DrawRectangle(icon, centerX - 6 + column * 7, centerY - 6 + row * 7, 4, 4);
                }
                if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(graphics, Rectangle.Inflate(ClientRectangle, -3, -3));
                return;
            }
            if (IsAddTag)
            {
                int centerX = Width / 2;
                int centerY = Height / 2;
                using (Pen icon = new Pen(Color.White, 2))
                {
                    // A 12-pixel plus sign in white, centered in the button.
                    graphics.DrawLine(icon, centerX - 6, centerY, centerX + 6, centerY);
                    graphics.DrawLine(icon, centerX, centerY - 6, centerX, centerY + 6);
                }
                if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(graphics, Rectangle.Inflate(ClientRectangle, -4, -4));
            }
            else
            {
                Rectangle textBounds = ClientRectangle;
                // These buttons draw a small icon starting 10 pixels from the left, and their text
                // area is shifted right by 12 to make room.
                if (IsPlanProduce || Text == "Sil")
                {
                    int startX = 10, centerY = Height / 2;
                    // The "Sil" icon uses the accent border color; the plan-produce icon uses the
                    // text color.
                    using (Pen icon = new Pen(Text == "Sil" ? border : fore, 1.3f))
                    {
                        if (IsPlanProduce)
                        {
                            // A 10-pixel diamond with a small plus mark at its upper right.
                            graphics.DrawPolygon(icon, new[] { new Point(startX, centerY), new Point(startX + 5, centerY - 5), new Point(startX + 10, centerY), new Point(startX + 5, centerY + 5) });
                            graphics.DrawLine(icon, startX + 12, centerY - 7, startX + 12, centerY - 2);
                            graphics.DrawLine(icon, startX + 10, centerY - 5, startX + 14, centerY - 5);
                        }
                        else
                        {
                            graphics.DrawRectangle(icon, startX + 2, centerY - 3, 7, 8);
                            graphics.DrawLine(icon, startX, centerY - 5, startX + 11, centerY - 5);
                            graphics.DrawLine(icon, startX + 4, centerY - 7, startX + 7, centerY - 7);
                        }
                    }
                    textBounds.X += 12;
                    textBounds.Width -= 12;
                }
                TextRenderer.DrawText(graphics, Text, Font, textBounds, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
        }
    }
    }
    /// <summary>
    /// A label that always draws its text on one line, with an optional percentage bar at the right
    /// end.
    /// </summary>
    sealed class SingleLineStatus : Label
    {
        /// <summary>
        /// Null hides the bar. A value is drawn as a percentage, with integer math: a 100-pixel bar
        /// at 37 fills 37 pixels.
        /// </summary>
        public int? Progress { get; private set; }

        /// <summary>
        /// A change in either the null state or the value triggers a repaint. Comparing the
        /// defaults alone would treat null and 0 as equal.
        /// </summary>
        public void SetProgress(int? value)
        {
            if (Progress.GetValueOrDefault() == value.GetValueOrDefault() &&
                Progress.HasValue == value.HasValue)
                return;
            Progress = value;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The text area spans the width between the horizontal paddings and the full height.
            Rectangle textBounds = new Rectangle(
                Padding.Left, 0, Math.Max(0, Width - Padding.Horizontal), Height);
            TextFormatFlags flags = TextFormatFlags.EndEllipsis |
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine |
                TextFormatFlags.VerticalCenter;

            if (Progress.HasValue)
            {
                // The bar takes a quarter of the text area, clamped to 55–132 pixels. A 400-pixel
                // area gives 100, 160 gives 55 and 800 gives 132.
                int barWidth = Math.Min(132, Math.Max(55, textBounds.Width / 4));
                Rectangle bar = new Rectangle(
                    textBounds.Right - barWidth, (Height - 8) / 2, barWidth, 8);
                using (SolidBrush track = new SolidBrush(CorelTile))
                using (SolidBrush fill = new SolidBrush(CorelGold))
                {
                    e.Graphics.FillRectangle(track, bar);
                    e.Graphics.FillRectangle(fill, bar.X, bar.Y,
                        bar.Width * Progress.Value / 100, bar.Height);
                }
                // A 44-pixel label just left of the bar shows the value after a "%" prefix, for
                // example "%37".
                Rectangle percent = new Rectangle(bar.Left - 44, 0, 44, Height);
                TextRenderer.DrawText(e.Graphics, "%" + Progress.Value, Font, percent,
                    Ink, flags | TextFormatFlags.HorizontalCenter);
                // The text loses the bar, the label and a 6-pixel gap; the width is clamped at 0.
                textBounds.Width = Math.Max(0, textBounds.Width - barWidth - 44 - 6);
            }

            // Text that would not fit is redrawn with a font 2 points smaller but never below 8,
            // so an 8.5-point font becomes 8. If it is still too wide, the end-ellipsis flag trims
            // it.
            if (TextRenderer.MeasureText(e.Graphics, Text, Font).Width <= textBounds.Width)
                TextRenderer.DrawText(e.Graphics, Text, Font, textBounds,
                    ForeColor, flags);
            else
                using (Font compact = new Font(Font.FontFamily,
                    Math.Max(8f, Font.Size - 2f), Font.Style))
                    TextRenderer.DrawText(e.Graphics, Text, compact, textBounds,
                        ForeColor, flags);
        }
    }
}
