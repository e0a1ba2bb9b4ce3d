/*
 * Builds, drags and checks the series tag cloud, and sizes the form's toolbars and rounded
 * controls. RenderSeries recreates one tile per entry in series.Items and wires drag handlers that
 * call MoveCloud. MoveCloud plans new spots for the dragged tile and any tiles it covers, then
 * commits them through SetCloudLocation, which records each spot in cloudLocations and repaints
 * the area. FitToolbar and ClipRoundedCorners attach SizeChanged handlers that recompute a bar's
 * height or a control's clip region on every resize. VerifyWindow drives the form through scripted
 * checks, writing progress to a log file and throwing InvalidOperationException at the first
 * failed expectation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;

internal sealed partial class Studio : Form {
    /// <summary>
    /// Clamps the destination so the tile stays inside the panel, e.g. width 76 in a 400-wide panel
    /// turns X 350 into 324, then pushes each tile the target overlaps to a free spot beside it. If
    /// any overlapped tile has no free spot, nothing moves at all.
    /// </summary>
    private void MoveCloud(StudioButton moving, Point destination) {
        Rectangle area = seriesTiles.ClientRectangle;
        destination.X = Math.Max(0, Math.Min(area.Width - moving.Width, destination.X));
        destination.Y = Math.Max(0, Math.Min(area.Height - moving.Height, destination.Y));
        var target = new Rectangle(destination, moving.Size);
        // Planned bounds of every other tile; collisions are tested against this working copy, so
        // tiles already pushed count at their new spots.
        Dictionary<StudioButton, Rectangle> positions = seriesTiles.Controls
            .OfType<StudioButton>()
            .Where(cloud => cloud != moving)
            .ToDictionary(cloud => cloud, cloud => cloud.Bounds);
        // ToArray snapshots the hits because positions is written inside the loop, and changing a
        // Dictionary while enumerating its Keys would throw.
        foreach (StudioButton hit in positions.Keys.Where(cloud => target.IntersectsWith(positions[cloud])).ToArray()) {
            Rectangle old = positions[hit];
            // Candidate spots right of, left of, below and above the target, each with a 4-pixel
            // gap.
            Point[] points = {
                new Point(target.Right + 4, old.Y), new Point(target.Left - old.Width - 4, old.Y),
                new Point(old.X, target.Bottom + 4), new Point(old.X, target.Top - old.Height - 4)
            };
            // Keeps candidates that lie wholly in the panel and touch neither the target nor any
            // other planned tile, then takes the nearest by X plus Y distance. Example: a 76-wide
            // tile at (100,0) hit by a target at (60,0) goes right to (140,0), 40 away, because
            // the left spot at X -20 is outside.
            Rectangle best = points.Select(point => new Rectangle(point, old.Size))
                .Where(rect => area.Contains(rect) && !rect.IntersectsWith(target) &&
                    !positions.Any(pair => pair.Key != hit && rect.IntersectsWith(pair.Value)))
                .OrderBy(rect => Math.Abs(rect.X - old.X) + Math.Abs(rect.Y - old.Y)).FirstOrDefault();
            // FirstOrDefault yields an empty rectangle when no candidate fits; a real candidate
            // has the tile's nonzero size, so it is never empty.
            if (best.IsEmpty) return;
            positions[hit] = best;
        }
        // Pushed tiles are placed before the dragged one; unchanged tiles return early in
        // SetCloudLocation.
        foreach (var pair in positions) SetCloudLocation(pair.Key, pair.Value.Location);
        SetCloudLocation(moving, destination);
    }

    /// <summary>
    /// Positions are keyed by tile text, so two tiles with the same text share one remembered spot.
    /// </summary>
    private void SetCloudLocation(StudioButton cloud, Point location) {
        if (cloud.Location == location) return;
        Rectangle old = cloud.Bounds;
        // The spot is remembered first, so a layout that the move raises keeps the tile there.
        cloudLocations[cloud.Text] = location;
        cloud.Location = location;
        // Repaints the union of old and new bounds with a 2-pixel margin, including child
        // controls, so no trace stays at the old spot.
        Rectangle repaint = Rectangle.Union(old, cloud.Bounds);
        repaint.Inflate(2, 2);
        seriesTiles.Invalidate(repaint, true);
    }

    /// <summary>
    /// Rebuilds all tiles from scratch each call. Selection lives in selectedSeries, not on the
    /// tiles, so it survives the rebuild.
    /// </summary>
    private void RenderSeries() {
        if (seriesTiles == null) return;
        seriesTiles.SuspendLayout();
        try {
            while (seriesTiles.Controls.Count > 0) seriesTiles.Controls[0].Dispose();
            // Disposing each previous tile removes it from Controls, which is what ends the
            // removal loop.
            foreach (string name in series.Items) {
                // Tiles start 76 by 42 and may range from 60 to 300 wide; ActiveTab shows whether
                // the name is selected.
                var tile = new StudioButton(name, false) {
                    ActiveTab = selectedSeries.Contains(name),
                    IsCloudTag = true, AutoSize = false, Height = 42,
                    Padding = new Padding(15, 11, 15, 0), MinimumSize = new Size(60, 42),
                    MaximumSize = new Size(300, 0), Width = 76
                };
                // Drag state captured per tile and shared by its four handlers.
                Point start = Point.Empty, origin = Point.Empty;
                bool dragged = false;
                tile.MouseDown += (s, e) => {
                    if (e.Button == MouseButtons.Left) {
                        start = Cursor.Position; origin = tile.Location; dragged = false;
                    }
                };
                tile.MouseMove += (s, e) => {
                    // Acts only while the left button is held and the tile has mouse capture.
                    if ((e.Button & MouseButtons.Left) == 0 || !tile.Capture) return;
                    int dx = Cursor.Position.X - start.X, dy = Cursor.Position.Y - start.Y;
                    // A 5-pixel threshold on dx plus dy keeps small jitter a click: dx 3 and dy 1
                    // sum to 4 and are ignored.
                    if (!dragged && Math.Abs(dx) + Math.Abs(dy) < 5) return;
                    // The tile is raised once, on the first real drag step, so it draws above the
                    // tiles it passes.
                    if (!dragged) { tile.BringToFront(); dragged = true; }
                    // The new spot is the tile's starting location plus the cursor's screen
                    // movement since the press.
                    MoveCloud(tile, new Point(origin.X + dx, origin.Y + dy));
                };
                // Click is raised after MouseUp, so the reset is posted to run later; Click still
                // sees dragged as true and skips the toggle.
                tile.MouseUp += (s, e) => {
                    if (dragged && tile.IsHandleCreated)
                        tile.BeginInvoke(new Action(() => dragged = false));
                };
                tile.Click += (s, e) => {
                    if (dragged) return;
                    // HashSet.Add returns false when the name is already present, so a second
                    // click removes it.
                    if (!selectedSeries.Add(name)) selectedSeries.Remove(name);
                    tile.ActiveTab = selectedSeries.Contains(name);
                    tile.Invalidate();
                };
                seriesTiles.Controls.Add(tile);
            }
        } finally { seriesTiles.ResumeLayout(); }
        ArrangeClouds();
    }

    /// <summary>
    /// Mutates live form state while checking: it adds series, resizes the window and swaps
    /// shortcuts, restoring only some of it. The log file is emptied first.
    /// </summary>
    void VerifyWindow() {
        string log = Path.Combine(root, "Arayuz-Kontrol.log");
        File.WriteAllText(log, "");
        if (topicPanel == null || !topicPanel.Visible) throw new InvalidOperationException("Konu paneli açılmadı.");
        series.Items.Add("Deneme Dizisi");
        RenderSeries();
        seriesSearch.Text = "Deneme";
        // Single throws unless exactly one tile carries the text.
        StudioButton tile = seriesTiles.Controls.OfType<StudioButton>().Single(button => button.Text == "Deneme Dizisi");
        tile.PerformClick();
        if (!selectedSeries.Contains("Deneme Dizisi")) throw new InvalidOperationException("Dizi seçilemedi.");
        series.Items.Add("Deneme Bulutu");
        RenderSeries();
        StudioButton[] pair = seriesTiles.Controls.OfType<StudioButton>().ToArray();
        // Each tile must have a clip region that excludes its corner pixel at (0,0), showing
        // rounded clipping took effect.
        if (pair.Length != 2 || pair.Any(cloud => cloud.Region == null || cloud.Region.IsVisible(0, 0)))
            throw new InvalidOperationException("Cloud clipping is incorrect.");
        Rectangle repainted = Rectangle.Empty;
        // Accumulates every invalidated rectangle so the move's repaint area can be checked
        // afterwards.
        InvalidateEventHandler repaintHandler = (sender, args) => repainted = Rectangle.Union(repainted, args.InvalidRect);
        seriesTiles.Invalidated += repaintHandler;
        Rectangle moving = pair[0].Bounds;
        Point otherBefore = pair[1].Location;
        // Drops the first tile onto the second's spot; it must land exactly there while the second
        // is pushed aside.
        MoveCloud(pair[0], otherBefore);
        Rectangle hit = pair[0].Bounds;
        if (hit.IntersectsWith(pair[1].Bounds) || pair[0].Location != otherBefore || pair[1].Location == otherBefore)
            throw new InvalidOperationException("Overlapping cloud was not pushed.");
        seriesTiles.Invalidated -= repaintHandler;
        if (!(repainted.Contains(moving) && repainted.Contains(pair[0].Bounds)))
            throw new InvalidOperationException("Moving cloud did not invalidate its previous and new positions.");
        series.Items.Remove("Deneme Bulutu");
        // Forgets the spots the move recorded before the tiles are rebuilt.
        cloudLocations.Clear();
        RenderSeries();
        Button clear = topicPanel.Controls.OfType<FlowLayoutPanel>()
            .SelectMany(bar => bar.Controls.OfType<Button>())
            .Single(button => button.Text == "Seçimi Kaldır");
        clear.PerformClick();
        if (selectedSeries.Count != 0) throw new InvalidOperationException("Dizi seçimi kaldırılamadı.");
        seriesSearch.Clear();
        File.AppendAllText(log, "Dizi araması, düğme seçimi ve seçimi kaldırma çalıştı.\n");
        // Each of the three tabs is opened at the minimum size and at 1300 by 830; DoEvents lets
        // layout run before visibility is read.
        foreach (Size size in new[] { MinimumSize, new Size(1300, 830) }) {
            Size = size;
            for (int index = 0; index < 3; index++) {
                tabButtons[index].PerformClick();
                Application.DoEvents();
                // Tab 0 shows topicPanel; the other tabs show their own page in tabPages.
                if (!tabButtons[index].ActiveTab || (index == 0 ? !topicPanel.Visible : !tabPages[index].Visible))
                    throw new InvalidOperationException("Sekme görünürlüğü hatalı.");
                if (index == 1 && publish.Parent.Controls.Cast<Control>().Any(button => !publish.Parent.ClientRectangle.Contains(button.Bounds)))
                    throw new InvalidOperationException("Yayınlama araç çubuğunda taşma var.");
            }
        }
        tabButtons[1].PerformClick();
        Control actions = publish.Parent;
        // Resizes large, small, medium and small again; every preview action button must stay
        // visible and inside its bar each time.
        foreach (Size size in new[] { new Size(1300, 830), MinimumSize, new Size(1050, 680), MinimumSize }) {
            Size = size;
            Application.DoEvents();
            if (!(actions.Visible && actions.Controls.Cast<Control>()
                    .All(button => button.Visible && actions.ClientRectangle.Contains(button.Bounds))))
                throw new InvalidOperationException("Preview actions clipped after resize. " + actions.Visible + " " + actions.Bounds + " " +
                    string.Join("|", actions.Controls.Cast<Control>().Select(button => button.Text + button.Bounds + button.Visible)));
        }
        videos.Items.Add(new ListViewItem("Test") {
            Tag = new Item { Row = new Dictionary<string, object> { { "id", "preview-test" } } }
        });
        Button selectAll = actions.Controls.OfType<Button>().Single(button => button.Text == "Hepsini Seç");
        selectAll.PerformClick();
        if (videos.CheckedItems.Count != 1 || !selection.Contains("preview-test"))
            throw new InvalidOperationException("Select all failed.");
        Button clearSelection = actions.Controls.OfType<Button>().Single(button => button.Text == "Seçimi Kaldır");
        clearSelection.PerformClick();
        if (videos.CheckedItems.Count != 0 || selection.Count != 0)
            throw new InvalidOperationException("Clear selection failed.");
        // The total reflects the single test item even after the checks are cleared.
        if (previewCount.Text != "Toplam 1")
            throw new InvalidOperationException("Preview total count failed.");
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        var processCmdKey = typeof(PreviewList).GetMethod("ProcessCmdKey", flags);
        // 0x100 is the key-down message. ProcessCmdKey is reached
        // through reflection because it is not public.
        Message ctrlA = Message.Create(videos.Handle, 0x100, (IntPtr)Keys.A, IntPtr.Zero);
        // The Control modifier travels in keyData; the message itself carries only the A key.
        if (!(bool)processCmdKey.Invoke(videos, new object[] { ctrlA, Keys.A | Keys.Control }) || videos.CheckedItems.Count != 1)
            throw new InvalidOperationException("Ctrl+A did not check all entries.");
        if (previewCount.Text != "Seçilen 1/1")
            throw new InvalidOperationException("Preview selection count failed.");
        var customWndProc = typeof(PreviewList).GetMethod("WndProc", flags);
        foreach (int direction in new[] { 120, -120 }) {
            // Mouse-wheel message with the wheel delta in the high word and the Control flag in
            // the low word; scrolling up must give 56-pixel icons and down 48, without touching
            // the checks.
            Message wheel = Message.Create(videos.Handle, 0x20A, (IntPtr)((direction << 16) | 0x0008), IntPtr.Zero);
            customWndProc.Invoke(videos, new object[] { wheel });
            if (videos.View != View.LargeIcon || videos.LargeImageList.ImageSize.Width != (direction > 0 ? 56 : 48)
                    || videos.CheckedItems.Count != 1)
                throw new InvalidOperationException("Ctrl+wheel failed or changed selection.");
        }
        // Each tab button must be centred within 1 pixel of the menu's vertical middle and must
        // not overlap the next button.
        if (tabButtons.Any(button => Math.Abs(button.Top + button.Height / 2 - topMenu.ClientSize.Height / 2) > 1)
                || tabButtons[0].Right > tabButtons[1].Left || tabButtons[1].Right > tabButtons[2].Left)
            throw new InvalidOperationException("Header menu alignment failed.");
        // Exactly three visible player icons, all on the same top edge, inside their parent and at
        // least 10 by 20.
        PlayerIcon[] playerButtons = CommandButtons(tabPages[1]).OfType<PlayerIcon>().Where(icon => icon.Visible).ToArray();
        if (playerButtons.Length != 3 || playerButtons.Select(icon => icon.Top).Distinct().Count() != 1
                || playerButtons.Any(icon => !icon.Parent.ClientRectangle.Contains(icon.Bounds) || icon.Width < 10 || icon.Height < 20))
            throw new InvalidOperationException("Player controls must fit on one row. " +
                string.Join(" | ", playerButtons.Select(icon => icon.Bounds + " in " + icon.Parent.ClientRectangle)));
        Message escape = Message.Create(videos.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
        if (!(bool)processCmdKey.Invoke(videos, new object[] { escape, Keys.Escape }) || videos.CheckedItems.Count != 0 || selection.Count != 0)
            throw new InvalidOperationException("Escape did not clear the checked entries.");
        string shortcutName = "Sekme / " + tabButtons[2].Text;
        var originalShortcuts = shortcuts;
        // A JSON round trip gives a fresh dictionary that binds the third tab to K. Plain K must
        // leave page 1; Ctrl+K must be handled, open page 2 and show the shortcut notice.
        shortcuts = json.Deserialize<Dictionary<string, Keys>>(json.Serialize(new Dictionary<string, Keys> { { shortcutName, Keys.K } }));
        Message shortcutKey = Message.Create(Handle, 0x100, (IntPtr)Keys.K, IntPtr.Zero);
        ProcessCmdKey(ref shortcutKey, Keys.K);
        if (currentPage != 1 || !ProcessCmdKey(ref shortcutKey, Keys.K | Keys.Control) || currentPage != 2 ||
                !shortcutNotice.Visible || shortcutNotice.Height <= 0)
            throw new InvalidOperationException("Shortcut modifier or settings display failed.");
        foreach (Keys pressed in new[] { Keys.Delete, Keys.D7 }) {
            SelectPage(1);
            shortcuts[shortcutName] = pressed;
            // The checks expect Ctrl+Delete and plain D7 to leave page 1, and plain Delete and
            // Ctrl+NumPad7 to be handled and open page 2.
            Keys shortcutKeyData = pressed == Keys.Delete ? Keys.Control | pressed : pressed;
            Keys wrongModifierData = pressed == Keys.Delete ? pressed : Keys.NumPad7 | Keys.Control;
            ProcessCmdKey(ref shortcutKey, shortcutKeyData);
            if (currentPage != 1 || !ProcessCmdKey(ref shortcutKey, wrongModifierData) || currentPage != 2)
                throw new InvalidOperationException("Delete or digit shortcut modifier failed.");
        }
        // Puts back the shortcut table that was in place before these checks.
        shortcuts = originalShortcuts;
        Control statusPanel = openAiText.Parent.Parent;
        int buttonsHeight = statusPanel.Height;
        // Eighteen repeats force the status text to wrap; the status panel must grow taller yet
        // stay above the sign-in bar.
        openAiText.Text = "OpenAI · " + string.Join(" ", Enumerable.Repeat("Bağlantı doğrulanamadı", 18));
        Application.DoEvents();
        var statusActions = statusPanel.Parent.Controls.OfType<FlowLayoutPanel>()
            .Single(bar => bar.Controls.OfType<Button>().Any(button => button.Text == "Google ile Oturum Aç"));
        if (statusPanel.Height <= buttonsHeight || statusPanel.Bottom > statusActions.Top ||
                openAiText.Parent.Bottom > statusPanel.ClientSize.Height)
            throw new InvalidOperationException("API status grid did not expand without overlap.");
        openAiText.Text = "";
        // A connected status must be greener than red, and an error status redder than green.
        if (!(ApiStatusColor("OpenAI · Bağlandı").G > ApiStatusColor("OpenAI · Bağlandı").R &&
              ApiStatusColor("OpenAI · Hata").R > ApiStatusColor("OpenAI · Hata").G))
            throw new InvalidOperationException("API status colors are incorrect.");
        File.AppendAllText(log, "Configurable Ctrl shortcut and settings display verified.\n");
        File.AppendAllText(log, "Ctrl+A, Ctrl+wheel and Escape checks passed.\n");
        // Active telemetry with overall 42 must show progress 42; inactive telemetry must clear
        // it.
        UpdateIndicators(new Dictionary<string, object> {
            { "telemetry", new Dictionary<string, object> { { "active", true }, { "overall", 42 } } },
            { "progress", new Dictionary<string, object> { { "stage", "Deneme" } } }
        });
        if (status.Progress != 42) throw new InvalidOperationException("Status progress unavailable.");
        UpdateIndicators(new Dictionary<string, object> {
            { "telemetry", new Dictionary<string, object> { { "active", false } } }
        });
        if (status.Progress.HasValue) throw new InvalidOperationException("Status progress remained visible after completion.");
        File.AppendAllText(log, "Preview selection and resize checks passed.\n");
        File.AppendAllText(log, "Üç sekme iki pencere boyutunda açıldı, alt düğmeler görünür kaldı.\n");
    }

    /// <summary>
    /// Reapplies the rounded region on every resize. It skips sizes smaller than the diameter, and
    /// disposes the previous region only after the new one is set.
    /// </summary>
    private static void ClipRoundedCorners(Control control, int diameter) {
        Action update = () => {
            Rectangle r = control.ClientRectangle;
            if (r.Width < diameter || r.Height < diameter) return;
            Region old = control.Region;
            // The path can be disposed once the Region has been built from it.
            using (GraphicsPath path = Rounded(r, diameter))
                control.Region = new Region(path);
            if (old != null) old.Dispose();
        };
        control.SizeChanged += (sender, args) => update();
        update();
    }

    /// <summary>
    /// Traces four quarter arcs clockwise from the top-left. For a 100 by 40 rectangle at the
    /// origin with diameter 20, the arc boxes sit at (0,0), (80,0), (80,20) and (0,20).
    /// </summary>
    private static GraphicsPath Rounded(Rectangle r, int diameter) {
        var path = new GraphicsPath();
        path.AddArc(r.Left, r.Top, diameter, diameter, 180, 90);
        path.AddArc(r.Right - diameter, r.Top, diameter, diameter, 270, 90);
        path.AddArc(r.Right - diameter, r.Bottom - diameter, diameter, diameter, 0, 90);
        path.AddArc(r.Left, r.Bottom - diameter, diameter, diameter, 90, 90);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// Panel1 is fixed, so resizing gives or takes space only in Panel2.
    /// </summary>
    private static SplitContainer Split() => new SplitContainer {
        Dock = DockStyle.Fill, Size = new Size(975, 620), SplitterDistance = 280, FixedPanel = FixedPanel.Panel1
    };

    /// <summary>
    /// Top-docked wrapping bar without scrolling; FitToolbar can grow it to fit its rows.
    /// </summary>
    private static FlowLayoutPanel Bar(int height = 46) => new FlowLayoutPanel {
        Dock = DockStyle.Top, Height = height, Padding = new Padding(2, 4, 0, 0), WrapContents = true, AutoScroll = false
    };

    /// <summary>
    /// Rebuilds selection from scratch: it holds every item's Id when checking and stays empty when
    /// clearing.
    /// </summary>
    private void SetPreviewChecks(bool check) {
        videos.BeginUpdate();
        // updating stays raised while items are checked and is lowered in finally, even if a Tag
        // is not an Item.
        updating = true;
        try {
            selection.Clear();
            for (int i = 0; i < videos.Items.Count; i++) {
                if (check) selection.Add(((Item)videos.Items[i].Tag).Id);
                videos.Items[i].Checked = check;
            }
        } finally {
            updating = false;
            videos.EndUpdate();
        }
        videos.Invalidate();
        Buttons();
    }

    /// <summary>
    /// Simulates FlowLayoutPanel wrapping to find the height all rows need. Example: limit 200,
    /// three controls 90 wide and 36 tall with margins, and vertical padding 4 give rows of two and
    /// one, so height is 4 plus 36 plus 36 plus 3, which is 79.
    /// </summary>
    private static void FitToolbar(FlowLayoutPanel bar, Action<int> setHeight = null) {
        bool adjusting = false;
        Action fit = () => {
            // The guard stops re-entry, since setting Height raises SizeChanged and Layout again;
            // a bar too narrow for its padding is left alone.
            if (adjusting || bar.ClientSize.Width <= bar.Padding.Horizontal) return;
            adjusting = true;
            try {
                int limit = bar.ClientSize.Width - bar.Padding.Horizontal, rowWidth = 0, rowHeight = 0;
                int height = bar.Padding.Vertical;
                foreach (Control control in bar.Controls) {
                    Size size = control.AutoSize ? control.GetPreferredSize(Size.Empty) : control.Size;
                    int width = size.Width + control.Margin.Horizontal;
                    // A control starts a new row only when the row already holds something, so an
                    // over-wide control still takes a row of its own.
                    if (rowWidth > 0 && rowWidth + width > limit) {
                        height += rowHeight; rowWidth = 0; rowHeight = 0;
                    }
                    rowWidth += width;
                    rowHeight = Math.Max(rowHeight, size.Height + control.Margin.Vertical);
                }
                int requested = height + rowHeight + 3;
                // When a callback is given, it decides the height instead of the bar.
                if (setHeight != null) setHeight(requested);
                else if (bar.Height != requested) bar.Height = requested;
            } finally {
                adjusting = false;
            }
        };
        bar.SizeChanged += (s, e) => fit();
        bar.Layout += (s, e) => fit();
        fit();
    }

    private static Button ActionButton(Control bar, string text, Action action) {
        // The second argument is true only for the three texts listed here.
        var button = new StudioButton(text, text == "Üret" || text == "Yayınla" || text == "Google ile Oturum Aç");
        // An int Tag makes it a command that CommandButtons offers for shortcuts.
        button.Tag = bar.Controls.Count;
        button.Click += (s, e) => action();
        bar.Controls.Add(button);
        return button;
    }
}
