/*
 * Holds the nested controls and helpers of the Studio form: custom-painted panels, buttons and
 * lists that share the static palette, and a few members tied to form state. PreviewScrollLine
 * reads the native vertical scroll range of its list with GetScrollInfo, paints a thin thumb from
 * it, and scrolls the list when the thumb is dragged. It scrolls through AutoScrollPosition or,
 * for a PreviewList, through a list-view scroll message. PreviewList and CheckboxOnlyList filter
 * window messages so that shortcuts, Ctrl+wheel and clicks outside the checkbox never reach the
 * native behaviour. Item derives display values from two dictionary rows, and VerticalViewport
 * pans one child by moving its Top within a clamped offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

internal sealed partial class Studio : Form {
    // Files are located relative to the folder the executable lives in.
    static readonly string InstallRoot = AppDomain.CurrentDomain.BaseDirectory;

    // Corel Draw-inspired dark palette.
    static readonly Color CorelGold = Color.FromArgb(212, 175, 96);
    static readonly Color CorelCanvas = Color.FromArgb(22, 25, 31), CorelTile = Color.FromArgb(43, 48, 59);

    /// <summary>
    /// Canvas clears LoginBackdrop, Surface is the default back color of PreviewScrollLine and
    /// StudioCard, and Ink draws the WindowControl glyphs.
    /// </summary>
    static readonly Color Canvas = Color.FromArgb(19, 21, 24), Surface = Color.FromArgb(29, 32, 37), Ink = Color.FromArgb(240, 244, 250);
    static readonly Color HeaderRed = Color.FromArgb(55, 18, 31);

    // Studio app icon, taken from the executable.
    static readonly Icon StudioIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);


    /// <summary>
    /// The caller gets control back at the first await, and Load starts only after the 600 ms
    /// pause.
    /// </summary>
    async void LoadAfterDelay() {
        await Task.Delay(600);
        await Load();
    }

    // Custom vertical scroll line for the preview list; it draws nothing while the icons fit.
    sealed class PreviewScrollLine : Control {
        /// <summary>
        /// Sequential layout keeps the fields in the order the native scroll-info structure uses;
        /// Size must hold the struct's byte size, which ReadRange sets before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct ScrollInfo {
            public uint Size, Mask;
            public int Min, Max;
            public uint Page;
            public int Position, TrackPosition;
        }
        [DllImport("user32.dll")]
        static extern bool GetScrollInfo(IntPtr window, int bar, ref ScrollInfo info);
        /// <summary>
        /// SendMessageW is bound under this name and used to forward wheel and list-scroll messages
        /// to the list.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        static extern IntPtr ScrollMessage(IntPtr window, int message, IntPtr horizontal, IntPtr vertical);

        /// <summary>
        /// The list's own vertical bar is the source of the range; ScrollTo treats it as a
        /// ScrollableControl or, failing that, casts it to PreviewList.
        /// </summary>
        readonly Control list;
        public PreviewScrollLine(Control list) {
            this.list = list;
            Width = SystemInformation.VerticalScrollBarWidth;
            BackColor = Surface;
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Returns false when there is nothing to draw or drag: no handle yet, a failed call, a
        /// zero page, content that fits (maximum not above Min), or a control 18 px tall or less.
        /// For Min 0, Max 99, Page 20 and Height 200, maximum is 80 and length is 200*20/100 = 40,
        /// clamped between 16 and Height-1.
        /// </summary>
        bool ReadRange(out ScrollInfo info, out int maximum, out int length) {
            // Mask 7 asks for the range, page and position fields read below, and bar 1 is the
            // vertical bar.
            info = new ScrollInfo { Size = (uint)Marshal.SizeOf(typeof(ScrollInfo)), Mask = 7 };
            maximum = length = 0;
            if(!list.IsHandleCreated || !GetScrollInfo(list.Handle, 1, ref info) || info.Page == 0) return false;
            maximum = info.Max - Math.Max(0, (int)info.Page - 1);
            if(maximum <= info.Min || Height <= 18) return false;
            // The long cast keeps Height*Page from overflowing int before the division.
            length = Math.Min(Height - 1, Math.Max(16, (int)((long)Height * info.Page / (info.Max - info.Min + 1))));
            return true;
        }

        protected override void OnPaint(PaintEventArgs e) {
            ScrollInfo info;
            int maximum, length;
            if(!ReadRange(out info, out maximum, out length)) return;
            // Maps Position linearly from Min..maximum onto 0..Height-length; with Position 40 in
            // the example above, y is 160*40/80 = 80. ReadRange guarantees maximum > Min, so the
            // divisor is never zero.
            int y = (int)((long)(Height - length) * (info.Position - info.Min) / (maximum - info.Min));
            using(SolidBrush brush = new SolidBrush(Color.FromArgb(239, 58, 75)))
                e.Graphics.FillRectangle(brush, (Width - 3) / 2, y, 3, length);
        }

        /// <summary>
        /// Distance from the thumb top to the grab point, kept for the whole drag so the thumb does
        /// not jump under the pointer.
        /// </summary>
        int grabOffset;
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            ScrollInfo info;
            int maximum, length;
            if(e.Button != MouseButtons.Left || !ReadRange(out info, out maximum, out length)) return;
            int y = (int)((long)(Height - length) * (info.Position - info.Min) / (maximum - info.Min));
            // A press outside the thumb grabs it at its middle, so ScrollTo then centres the thumb
            // on the pointer.
            grabOffset = e.Y >= y && e.Y < y + length ? e.Y - y : length / 2;
            // Capture keeps mouse moves arriving when the pointer leaves the control, and
            // OnMouseMove uses it as the drag flag.
            Capture = true;
            ScrollTo(e.Y);
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if(Capture) ScrollTo(e.Y);
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            if(e.Button == MouseButtons.Left) Capture = false;
        }
        protected override void OnMouseWheel(MouseEventArgs e) {
            // Forwards the wheel as a wheel message with the delta in the high word and zero key
            // state, so PreviewList scrolls instead of zooming; Invalidate moves the thumb.
            ScrollMessage(list.Handle, 522, (IntPtr)(e.Delta << 16), IntPtr.Zero);
            Invalidate();
        }
        /// <summary>
        /// Inverts the thumb mapping: fraction = (y - grabOffset)/(Height - length), clamped to
        /// 0..1. With Height 200, length 40, grabOffset 20 and y 100, fraction is 0.5 and target is
        /// 40 when maximum is 80. Height - length is at least 1 because length is capped at
        /// Height-1.
        /// </summary>
        void ScrollTo(int y) {
            ScrollInfo info;
            int maximum, length;
            if(!ReadRange(out info, out maximum, out length)) return;
            double fraction = Math.Max(0, Math.Min(1, (double)(y - grabOffset) / (Height - length)));
            int target = info.Min + (int)Math.Round(fraction * (maximum - info.Min));
            ScrollableControl scrollable = list as ScrollableControl;
            // AutoScrollPosition reads back negative and is set with positive values, so X is
            // negated to keep the horizontal position.
            if(scrollable != null)
                scrollable.AutoScrollPosition = new Point(-scrollable.AutoScrollPosition.X, target);
            else {
                // Any list that is not a ScrollableControl must be a PreviewList, or the cast
                // throws.
                PreviewList previewList = (PreviewList)list;
                // The list-view scroll message (4116) takes a pixel amount. In Details view the
                // bar position counts rows, so the row difference is multiplied by the first row's
                // height; other views use a factor of 1.
                int lineHeight = previewList.View == View.Details && previewList.Items.Count > 0 ?
                    previewList.GetItemRect(0).Height : 1;
                ScrollMessage(list.Handle, 4116, IntPtr.Zero,
                    (IntPtr)((target - info.Position) * lineHeight));
            }
            Invalidate();
        }
    }

    // List view with Escape and Ctrl+A shortcuts and Ctrl+wheel icon zoom.
    sealed class PreviewList : ListView {
        /// <summary>
        /// The form assigns these callbacks; a shortcut is consumed only when its callback is set,
        /// otherwise the key goes to the base handler.
        /// </summary>
        public Action SelectAll;
        public Action ClearSelection;
        public Action<int> ZoomIcons;
        /// <summary>
        /// Carries wheel units between messages, so wheels that send steps smaller than 120 still
        /// zoom once the running total reaches 120.
        /// </summary>
        int zoomDelta;
        protected override bool ProcessCmdKey(ref Message message, Keys keys) {
            // Returning true marks the key as handled, so the list's own Escape and Ctrl+A
            // handling does not run.
            if(keys == Keys.Escape && ClearSelection != null) { ClearSelection(); return true; }
            if(keys == (Keys.A | Keys.Control) && SelectAll != null) { SelectAll(); return true; }
            return base.ProcessCmdKey(ref message, keys);
        }
        protected override void WndProc(ref Message message) {
            // For the wheel message the low word holds the key state and the high word the signed
            // wheel delta.
            long wheelState = message.WParam.ToInt64();
            // A wheel message (0x20A) with the Ctrl bit (8) set is turned into zoom steps and not
            // passed on, so the list does not also scroll.
            if(message.Msg == 0x20A && (wheelState & 8) != 0 && ZoomIcons != null) {
                zoomDelta += (short)(wheelState >> 16);
                // Deltas of 60, 60 and 120 give no step, then +1 with remainder 0, then +1 again;
                // a single -240 gives two -1 calls.
                while(Math.Abs(zoomDelta) >= 120) {
                    int step = Math.Sign(zoomDelta);
                    zoomDelta -= step * 120;
                    ZoomIcons(step);
                }
                return;
            }
            base.WndProc(ref message);
        }
    }

    // A CheckedListBox whose checkbox toggles only when the box itself is clicked; a click elsewhere
    // on the row just selects it. Scroll bars stay hidden, and it can paint itself as transparent glass.
    sealed class CheckboxOnlyList : CheckedListBox {
        /// <summary>
        /// Glass has to be turned on by this call: UserPaint hands row drawing to OnPaint, and
        /// UpdateStyles applies the new styles to the existing window.
        /// </summary>
        public void EnableGlass() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            UpdateStyles();
        }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // Without the transparent back color, nothing is drawn beyond the base paint.
            if(BackColor != Color.Transparent) return;
            // Walks from the first visible row and stops at the first row that starts below the
            // client area.
            for(int index = TopIndex; index < Items.Count; index++) {
                Rectangle row = GetItemRectangle(index);
                if(row.Top >= ClientSize.Height) break;
                if(index == SelectedIndex) using(SolidBrush glass = new SolidBrush(Color.FromArgb(120, 29, 105, 210))) e.Graphics.FillRectangle(glass, row);
                CheckBoxState state = GetItemChecked(index) ?
                    CheckBoxState.CheckedNormal :
                    CheckBoxState.UncheckedNormal;
                Size glyph = CheckBoxRenderer.GetGlyphSize(e.Graphics, state);
                // The glyph sits 1 px from the row's left edge and is centred vertically, the same
                // rectangle WndProc hit-tests, so the two must change together.
                CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(row.Left + 1, row.Top + (row.Height - glyph.Height) / 2), state);
                row.X += glyph.Width + 7;
                row.Width -= glyph.Width + 7;
                // NoPrefix shows & literally, and EndEllipsis trims long text to the space left
                // after the glyph and its 7 px gap.
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[index]), Font, row, ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
        }
        protected override void WndProc(ref Message message) {
            // Intercepts left-button down and double-click (0x201, 0x203).
            if(message.Msg == 0x201 || message.Msg == 0x203) {
                // LParam packs client x in the low word and y in the high word, each a signed
                // 16-bit value.
                Point point = new Point((short)(long)message.LParam, (short)((long)message.LParam >> 16));
                int index = IndexFromPoint(point);
                if(index >= 0) {
                    Rectangle item = GetItemRectangle(index);
                    using(Graphics g = CreateGraphics()){
                        Size glyph = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
                        Rectangle checkBox = new Rectangle(item.Left + 1, item.Top + (item.Height - glyph.Height) / 2, glyph.Width, glyph.Height);
                        // Outside the glyph the row is focused and selected, and returning before
                        // base.WndProc keeps the native control from toggling the check. Inside
                        // the glyph the message falls through and toggles normally.
                        if(!checkBox.Contains(point)) {
                            Focus();
                            SelectedIndex = index;
                            Invalidate();
                            return;
                        }
                    }
                }
            }
            base.WndProc(ref message);
            // After each paint (0xF) or size (0x5) message both scroll bars (3) are hidden again.
            if(message.Msg == 0xF || message.Msg == 0x5) ShowScrollBar(message.HWnd, 3, false);
            // In glass mode, scroll, wheel, button-up and key-up messages trigger a full repaint,
            // so the custom rows follow the new scroll position or selection.
            if(BackColor == Color.Transparent && (message.Msg == 0x115 || message.Msg == 0x20A || message.Msg == 0x202 || message.Msg == 0x101)) Invalidate();
        }
    }

    /// <summary>
    /// Wraps a listing row and an optional video row. Id and Number always come from Row, while
    /// Title, Width, Height and IsDraft read Video when it is non-null and Row otherwise.
    /// </summary>
    sealed class Item {
        public Dictionary<string, object> Row;
        public Dictionary<string, object> Video;
        public string Id { get { return Get(Row, "id"); } }
        public Item() { }
        /// <summary>
        /// Takes the row that lists the item and the row of its rendered video; the preview list
        /// passes the same row for both.
        /// </summary>
        public Item(Dictionary<string, object> row, Dictionary<string, object> video) { Row = row; Video = video; }
        public string Title { get { return Get(Video ?? Row, "title"); } }
        /// <summary>
        /// TryParse leaves 0 when the value is missing or not a number, so Width and Height are 0
        /// in those cases.
        /// </summary>
        public int Width { get { int value; int.TryParse(Get(Video ?? Row, "width"), out value); return value; } }
        public int Height { get { int value; int.TryParse(Get(Video ?? Row, "height"), out value); return value; } }
        // A video without a finished render is still being made or remade.
        public bool IsDraft { get { return !Ready(Video ?? Row); } }
        public string Number { get { return Get(Row, "number"); } }
        /// <summary>
        /// Shows the topic when it is non-empty, otherwise the series and episode. The status word
        /// is chosen in order: the verified flag, then Ready, then a non-empty error, else the
        /// waiting word.
        /// </summary>
        public override string ToString() {
            return (Get(Row, "topic").Length > 0 ? Get(Row, "topic") + "  ·  " :
                Get(Row, "series") + "  ·  " + Get(Row, "episode") + ". bölüm  ·  ") +
                (Flag(Row, "verified") ? "Planlandı" : Ready(Row) ? "Hazır" : Get(Row, "error").Length > 0 ? "Hata" : "Bekliyor");
        }
    }

    // Backdrop of the sign-in window: a small sketch of the studio layout, scaled up to fill
    // the panel and then dimmed.
    sealed class LoginBackdrop : Panel {
        /// <summary>
        /// ResizeRedraw repaints the whole backdrop after a resize, so the stretched sketch is
        /// rebuilt at the new size.
        /// </summary>
        public LoginBackdrop() {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }
        /// <summary>
        /// Each paint builds a 96x62 sketch, stretches it over the client area with bicubic
        /// filtering, then lays a shade of alpha 70 on top. Panels below 2 px only get the plain
        /// clear.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            Graphics g = e.Graphics;
            g.Clear(Canvas);
            if(Width < 2 || Height < 2) return;
            using(Bitmap sketch = new Bitmap(96, 62)) {
                using(Graphics draw = Graphics.FromImage(sketch)) {
                    draw.Clear(Color.FromArgb(19, 21, 26));
                    using(LinearGradientBrush header = new LinearGradientBrush(new Rectangle(0, 0, 96, 5),
                        Color.FromArgb(79, 22, 40), Color.FromArgb(32, 18, 27), 0f))
                        draw.FillRectangle(header, 0, 0, 96, 5);
                    using(SolidBrush sidebar = new SolidBrush(Color.FromArgb(25, 29, 35)))
                        draw.FillRectangle(sidebar, 1, 6, 22, 53);
                    using(SolidBrush content = new SolidBrush(Color.FromArgb(22, 35, 49)))
                        draw.FillRectangle(content, 25, 7, 69, 51);
                    using(SolidBrush footer = new SolidBrush(Color.FromArgb(47, 18, 29)))
                        draw.FillRectangle(footer, 0, 60, 96, 2);
                }
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(sketch, ClientRectangle);
            }
            using(SolidBrush shade = new SolidBrush(Color.FromArgb(70, 9, 10, 14)))
                g.FillRectangle(shade, ClientRectangle);
        }
    }

    static void OpenGoogleCloud() { Open("https://console.cloud.google.com/apis/credentials"); }
    /// <summary>
    /// FormClosed handler: stops the timer before stopping the backend.
    /// </summary>
    void StopOnClose(object s, FormClosedEventArgs e) { timer.Stop(); StopBackend(); }
    static bool NotOnYouTube(Dictionary<string, object> row) { return !Flag(row, "onYouTube"); }
    /// <summary>
    /// The entry's Tag must be an Item; it qualifies when its Row is ready and no thumbnail is
    /// cached under its key yet.
    /// </summary>
    bool ThumbnailCandidate(ListViewItem entry) {
        Item preview = (Item)entry.Tag;
        return Ready(preview.Row) && !videoThumbnails.ContainsKey(ThumbnailKey(preview));
    }
    /// <summary>
    /// True for entries whose bounds overlap the visible client area of the videos list.
    /// </summary>
    bool PreferredThumbnail(ListViewItem entry) { return videos.ClientRectangle.IntersectsWith(entry.Bounds); }

    // Custom-painted minimize and close buttons for the borderless window, on a transparent background.
    sealed class WindowControl : Button {
        /// <summary>
        /// Picks both the glyph (X or bar) and the hover color.
        /// </summary>
        readonly bool closes;
        bool hovered;
        public WindowControl(bool closes) {
            this.closes = closes;
            AccessibleName = closes ? "Kapat" : "Küçült";
            Size = new Size(32, 31);
            Margin = Padding.Empty;
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }
        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hovered = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hovered = false; Invalidate(); }
        protected override void OnPaint(PaintEventArgs e) {
            // Only the parent-style background is painted; skipping base.OnPaint leaves out the
            // standard button face.
            base.OnPaintBackground(e);
            Graphics g = e.Graphics;
            if(hovered) using(SolidBrush brush = new SolidBrush(closes ? Color.FromArgb(176, 37, 61) : Color.FromArgb(55, Color.White)))
                g.FillRectangle(brush, ClientRectangle);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The glyph is centred: the close X is two 8 px diagonals, and the minimize bar is 10
            // px wide, 2 px below centre.
            int x = Width / 2, y = Height / 2;
            using(Pen pen = new Pen(Ink, 1.4f)) {
                if(closes) {
                    g.DrawLine(pen, x - 4, y - 4, x + 4, y + 4);
                    g.DrawLine(pen, x - 4, y + 4, x + 4, y - 4);
                } else g.DrawLine(pen, x - 5, y + 2, x + 5, y + 2);
            }
            // A focus rectangle inset 2 px is drawn only while focused and when keyboard cues are
            // shown.
            if(Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(ClientRectangle, -2, -2));
        }
    }

    // Explorer-style search field: antialiased rounded glass with a magnifier.
    sealed class SearchCapsule : Panel {
        public SearchCapsule() {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        /// <summary>
        /// Four arcs 13 px across at the corners, inset 1 px, are joined into a closed capsule,
        /// then filled and stroked. A 12 px circle and a short diagonal in the same pen form the
        /// magnifier near the left end.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            const int Radius = 13;
            if(Radius <= 0 || Width <= Radius) return;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using(GraphicsPath capsule = new GraphicsPath()) {
                using(SolidBrush fill = new SolidBrush(Color.FromArgb(24, 27, 34)))
                using(Pen stroke = new Pen(Color.FromArgb(129, 139, 153))) {
                    capsule.AddArc(1, 1, Radius, Radius, 180, 90);
                    capsule.AddArc(Width - 2 - Radius, 1, Radius, Radius, 270, 90);
                    capsule.AddArc(Width - 2 - Radius, Height - 2 - Radius, Radius, Radius, 0, 90);
                    capsule.AddArc(1, Height - 2 - Radius, Radius, Radius, 90, 90);
                    capsule.CloseFigure();
                    e.Graphics.FillPath(fill, capsule);
                    e.Graphics.DrawPath(stroke, capsule);
                    e.Graphics.DrawEllipse(stroke, 17, (Height - 14) / 2, 12, 12);
                    e.Graphics.DrawLine(stroke, 27, Height / 2 + 3, 33, Height / 2 + 9);
                }
            }
        }
    }

    // Transparent, double-buffered panel.
    sealed class CloudCanvas : Panel {
        public CloudCanvas() {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }
    }

    // Label that paints a green gradient instead of a flat fill when its back color is the trend green.
    sealed class YouTubeTrendLabel : Label {
        /// <summary>
        /// The gradient is used only when BackColor is exactly (20, 42, 39). Zero sizes fall back
        /// to the base paint because an empty rectangle cannot make a gradient brush.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            if(BackColor != Color.FromArgb(20, 42, 39) || Width == 0 || Height == 0) {
                base.OnPaintBackground(e);
                return;
            }
            using(LinearGradientBrush backdrop = new LinearGradientBrush(ClientRectangle,
                Color.FromArgb(14, 39, 33), Color.FromArgb(26, 76, 55), 35))
                e.Graphics.FillRectangle(backdrop, ClientRectangle);
        }
    }

    /// <summary>
    /// Fills the client area from start to end, left to right when horizontal (angle 0) and top to
    /// bottom otherwise (angle 90).
    /// </summary>
    sealed class GradientSurface : Panel {
        readonly Color start, end; readonly bool horizontal;
        public GradientSurface(Color start, Color end, bool horizontal) {
            this.start = start; this.end = end; this.horizontal = horizontal;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            if(Width <= 0 || Height <= 0) return;
            using(LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, start, end, horizontal ? 0 : 90))
                e.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }

    // Card panel: the flat surface color with a 1px border, or with Gradient a subtle dark
    // gradient and a rounded border.
    sealed class StudioCard : Panel {
        public bool Gradient { get; set; }
        public StudioCard() {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Surface;
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            // The rounded look needs Gradient on; otherwise the flat back color is painted.
            if(!Gradient || Width <= 0 || Height <= 0) { base.OnPaintBackground(e); return; }
            using(LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle,
                Color.FromArgb(24, 27, 34), Color.FromArgb(19, 22, 27), 90))
                e.Graphics.FillRectangle(brush, ClientRectangle);
        }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if(Width < 2 || Height < 2) return;
            using(Pen pen = new Pen(Color.FromArgb(65, 67, 72))) {
                // The rounded 14 px border is drawn through Rounded only when both sides exceed
                // 14. Otherwise a square 1 px border is drawn, with Width-1 and Height-1 keeping
                // the right and bottom edges inside the control.
                if(Gradient && Width > 14 && Height > 14) {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using(GraphicsPath path = Rounded(new Rectangle(0, 0, Width - 1, Height - 1), 14)) e.Graphics.DrawPath(pen, path);
                } else e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }

    // Clipped panning viewport: content taller than the pane is shifted with the wheel instead of
    // growing the form; the optional sky gradient is painted here so it stays fixed while panning.
    sealed class VerticalViewport : Panel {
        readonly Control content;
        /// <summary>
        /// Pixels the content is shifted up, kept between 0 and content.Height - ClientSize.Height
        /// by PositionContent.
        /// </summary>
        int offset;
        public bool SkyBackground { get; set; }
        public VerticalViewport(Control child) {
            content = child;
            BackColor = Color.Transparent;
            Controls.Add(child);
            // Re-clamps whenever the child changes size, so shrinking content cannot leave the
            // view scrolled past its end.
            child.SizeChanged += delegate(object s, EventArgs e) { PositionContent(); };
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            // Three colors blend top to bottom, with the middle one at 56% of the height.
            if(!SkyBackground || Width < 1 || Height < 1) { base.OnPaintBackground(e); return; }
            using(LinearGradientBrush sky = new LinearGradientBrush(ClientRectangle,
                Color.FromArgb(31, 85, 145), Color.FromArgb(178, 218, 233), 90)) {
                ColorBlend blend = new ColorBlend();
                blend.Colors = new Color[] { Color.FromArgb(31, 85, 145), Color.FromArgb(66, 140, 193), Color.FromArgb(178, 218, 233) };
                blend.Positions = new float[] { 0, 0.56f, 1 };
                sky.InterpolationColors = blend;
                e.Graphics.FillRectangle(sky, ClientRectangle);
            }
        }
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if(content == null) return;
            int wide = Math.Max(1, ClientSize.Width);
            // A FlowLayoutPanel is pinned to the viewport width (height 0 in MaximumSize means no
            // limit), so it wraps and grows only downward.
            if(content is FlowLayoutPanel) { content.MaximumSize = new Size(wide, 0); content.Width = wide; }
            PositionContent();
        }
        protected override void OnMouseWheel(MouseEventArgs e) {
            // Each 120 wheel units pan 70 px; integer division drops partial notches, so a delta
            // of 60 does not move. Marking the event handled keeps the parent from scrolling too.
            offset -= e.Delta / 120 * 70;
            PositionContent();
            HandledMouseEventArgs handled = e as HandledMouseEventArgs;
            if(handled != null) handled.Handled = true;
        }
        public void ResetPosition() { offset = 0; PositionContent(); }
        void PositionContent() {
            // For content 900 px tall in a 600 px client, an offset of 400 clamps to 300 and Top
            // becomes -300. When the content is shorter than the client, the upper bound is
            // negative and Max makes it 0.
            offset = Math.Max(0, Math.Min(offset, content.Height - ClientSize.Height));
            if(content.Top != -offset) content.Top = -offset;
        }
    }

    // Player control buttons.
    sealed partial class PlayerIcon : Button {
        readonly PlayerGlyph glyph;
        public bool Muted { get; set; }
        public bool Playing { get; set; }
        /// <summary>
        /// Raises Click as if the button were pressed, so shortcuts run the same handlers.
        /// </summary>
        public void InvokeCommand() { OnClick(EventArgs.Empty); }
        /// <summary>
        /// Size is fixed at 29x28 with 2 px side margins.
        /// </summary>
        public PlayerIcon(string name, PlayerGlyph glyph, bool command) {
            this.glyph = glyph;
            // A command icon carries an int Tag, so CommandButtons offers it for shortcuts.
            if (command) Tag = (int)glyph;
            Text = AccessibleName = name;
            Size = new Size(29, 28);
            Margin = new Padding(2, 0, 2, 0);
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
