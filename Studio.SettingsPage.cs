/*
 * Builds three sections of the Studio settings page (a video style card, a support contact card
 * and a keyboard shortcut editor) and adds a form-level key handler that presses buttons bound to
 * shortcuts. The shortcut editor loads a JSON map from root and renames older ids. It then
 * registers tab buttons and tagged command buttons in shortcutButtons under "tab / button text"
 * ids, and saves each change through a temporary file. ProcessCmdKey reads the same shortcuts and
 * shortcutButtons to switch to the owning tab and click the button, and it stays idle while
 * shortcutCapture holds a box being edited. InstallShortcuts looks up the settings child tagged
 * "video-style" and exactly one TableLayoutPanel child, so both must already be on the settings
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    void InstallVideoStyle(Panel settings)
    {
        // The "video-style" tag is how fitSettings in InstallShortcuts finds this card, and its
        // height of 170 goes into that scroll minimum.
        var card = new Panel { Dock = DockStyle.Top, Height = 170, Padding = new Padding(0, 10, 0, 0), Tag = "video-style" };
        var panel = new StudioCard { Dock = DockStyle.Fill, Gradient = true, Padding = new Padding(14, 8, 14, 10) };
        videoStyleInput = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, MaxLength = 1200, BackColor = CorelTile, ForeColor = Ink, Enabled = false, AccessibleName = "Video stili" };
        var row = Bar(34);
        row.Dock = DockStyle.Bottom;
        // The text is passed through Esc and placed in a hand-built JSON body that is POSTed to
        // "videostyle" through Call. An empty box sends an empty text value.
        ActionButton(row, "Ezberle", async () => await Call("videostyle", "POST", "{\"text\":\"" + Esc(videoStyleInput.Text) + "\"}"));
        var caption = new Label { Dock = DockStyle.Top, Height = 26, ForeColor = Ink, BackColor = Color.Transparent, Text = "Örnek: Renkli karikatür, gerçekçi fotoğraf veya sinematik sahneler. Varsayılan stil için boş bırak." };
        var title = new Label { Dock = DockStyle.Top, Height = 26, ForeColor = Ink, BackColor = Color.Transparent, Font = new Font("Segoe UI", 14, FontStyle.Bold), Text = "Video Stili" };
        // Controls added later dock first, so the title takes the top edge, the caption sits under
        // it, the button row takes the bottom, and the text box fills what remains.
        panel.Controls.Add(videoStyleInput); panel.Controls.Add(row); panel.Controls.Add(caption); panel.Controls.Add(title);
        // BringToFront moves the card to the front of the z-order, so among settings' top-docked
        // children it is docked last and sits below the others.
        card.Controls.Add(panel); settings.Controls.Add(card); card.BringToFront();
    }

    static Color ApiStatusColor(string status)
    {
        // Newlines become " · " first, so multi-line statuses go through the same prefix and
        // suffix tests.
        status = status.Replace("\n", " · ");
        // The status is green when it ends in " · Bağlandı" or has text after "YouTube · ". For
        // example "YouTube\nabc" becomes "YouTube · abc" and is green, but a bare "YouTube\n"
        // falls through to grey because it ends with " · ".
        if (status.EndsWith(" · Bağlandı", StringComparison.Ordinal) || (status.StartsWith("YouTube · ", StringComparison.Ordinal) && status.Length > "YouTube · ".Length))
            return StudioStatusGreen;
        if (status.Contains("Kontrol ediliyor") || status.EndsWith(" · ", StringComparison.Ordinal) || status.Length == 0)
            return Color.FromArgb(158, 166, 178);
        return StudioStatusRed;
    }

    void InstallSupportCard(TableLayoutPanel top, Action updateTopHeight)
    {
        // Tag starts at 190 and is later replaced by the measured height in pixels.
        // updateTopHeight is called after each change.
        var support = new StudioCard { Dock = DockStyle.Fill, Gradient = true, Padding = new Padding(10, 8, 10, 8), Margin = new Padding(5, 0, 0, 0), Tag = 190 };
        var row = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, BackColor = Color.Transparent };
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 64));
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36));
        row.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        var contact = new Label { Text = "+90 000 000 00 00\ndestek@iletisim.example\nÖrnek Mahallesi,\nDeneme SK. NO:1/A\nMerkez / İl", Dock = DockStyle.Fill, ForeColor = Ink, BackColor = Color.Transparent, TextAlign = ContentAlignment.TopLeft, Padding = new Padding(0, 5, 0, 0) };
        var socialGrid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, BackColor = Color.Transparent };
        // Each platform gets an absolute 31-pixel row whose index is RowStyles.Count - 1 when it
        // is added, giving rows 0–2. The percent row added after the loop absorbs the leftover
        // height.
        foreach (var platform in new[] { "YouTube", "Instagram", "TikTok" })
        {
            socialGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 31));
            // The left padding of 22 leaves room for the icon that DrawSocialIcon paints at x 1 to
            // 19.
            var account = new Label { Text = "studyohesabi", AccessibleName = platform + " / studyohesabi", Dock = DockStyle.Fill, Margin = Padding.Empty, Padding = new Padding(22, 0, 0, 0), ForeColor = Ink, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false, Font = new Font("Segoe UI", 8.5F) };
            // (Height - 16) / 2 centres a 16-pixel icon vertically. For a 31-pixel row, y is 7.
            account.Paint += (sender, args) => DrawSocialIcon(args.Graphics, platform, (account.Height - 16) / 2);
            socialGrid.Controls.Add(account, 0, socialGrid.RowStyles.Count - 1);
        }
        socialGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        row.Controls.Add(contact, 0, 0); row.Controls.Add(socialGrid, 1, 0);
        var identity = new Label { Text = "Obronix Creative Studio\nDeniz Kaya", Dock = DockStyle.Top, Height = 47, ForeColor = Ink, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI", 11, FontStyle.Bold) };
        var heading = new Label { Text = "Destek", Dock = DockStyle.Top, Height = 32, ForeColor = Ink, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI", 14, FontStyle.Bold) };
        // heading is added last, so it docks topmost, identity goes below it, and row fills the
        // rest.
        support.Controls.AddRange(new Control[] { row, identity, heading });
        top.Controls.Add(support, 1, 0);
        Action fitSupport = () =>
        {
            int half = top.ClientSize.Width / 2;
            // The fit is skipped while half the row is under 180 pixels, so the text is never
            // measured against a tiny or negative width.
            if (half < 180) return;
            // This estimates the contact column width from the card's half of top, less its
            // padding and its 5-pixel left margin, times the 64% column share, minus 8. For
            // example, a width of 600 gives half 300 and (300 − 20 − 5) × 64 / 100 − 8 = 168.
            int rowWidth = (half - support.Padding.Horizontal - 5) * 64 / 100 - 8;
            var contactSize = TextRenderer.MeasureText(contact.Text, contact.Font, new Size(rowWidth, int.MaxValue), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            // The contact area gets at least 97 pixels. With 16 pixels of padding and measured
            // text 80 pixels tall, the result is 16 + 47 + 32 + max(97, 88) = 192.
            int needed = support.Padding.Vertical + identity.Height + heading.Height + Math.Max(97, contactSize.Height + 8);
            // Equals compares the boxed ints by value. An unchanged height returns before
            // updateTopHeight, which keeps repeated SizeChanged events from relayouting.
            if (Equals(support.Tag, needed)) return;
            support.Tag = needed;
            updateTopHeight();
        };
        top.SizeChanged += (sender, args) => fitSupport();
        fitSupport();
        // This call always runs, so the caller applies the starting height even when fitSupport
        // returned early or found the tag unchanged.
        updateTopHeight();
    }

    static void DrawSocialIcon(Graphics graphics, string platform, int y)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Coordinates are fixed near the label's left edge, with y as the top offset. Any platform
        // other than YouTube or Instagram gets the third drawing.
        if (platform == "YouTube")
        {
            using (var path = Rounded(new Rectangle(1, y + 2, 18, 12), 5))
            using (var brush = new SolidBrush(Color.FromArgb(255, 33, 65)))
                graphics.FillPath(brush, path);
            graphics.FillPolygon(Brushes.White, new[] { new Point(8, y + 5), new Point(8, y + 11), new Point(13, y + 8) });
        }
        else if (platform == "Instagram")
        {
            using (var path = Rounded(new Rectangle(2, y + 1, 14, 14), 6))
            using (var pen = new Pen(Color.FromArgb(242, 112, 171), 1.5F))
            {
                graphics.DrawPath(pen, path); graphics.DrawEllipse(pen, 6, y + 5, 6, 6); using (var dot = pen.Brush) graphics.FillEllipse(dot, 12, y + 4, 2, 2);
            }
        }
        else
        {
            using (var blue = new Pen(Color.FromArgb(53, 224, 213), 2)) graphics.DrawLine(blue, 10, y + 2, 10, y + 11);
            using (var pen = new Pen(Color.White, 1.8F))
            {
                // The polyline runs down the stem, back up it, and then out to the right in a
                // single stroke.
                graphics.DrawLines(pen, new[] { new Point(11, y + 1), new Point(11, y + 11), new Point(11, y + 3), new Point(16, y + 6) });
                graphics.DrawEllipse(pen, 4, y + 9, 7, 5);
            }
        }
    }

    IEnumerable<Button> CommandButtons(Control container)
    {
        // The search is depth-first in Controls order, and it also descends into buttons.
        foreach (Control child in container.Controls)
        {
            // Only buttons whose Tag is a non-negative int count as command buttons.
            if (child is Button button && child.Tag is int number && number >= 0) yield return button;
            foreach (var nested in CommandButtons(child)) yield return nested;
        }
    }

    static string ShortcutLabel(Keys key)
    {
        if (key == Keys.Delete) return "Delete";
        // Digit keys are shown as their character rather than the enum name, so D7 reads "Ctrl+7"
        // while K reads "Ctrl+K".
        return key >= Keys.D0 && key <= Keys.D9 ? "Ctrl+" + (char)(key - Keys.D0 + '0') : "Ctrl+" + key;
    }

    static Keys ShortcutKey(Keys key)
    {
        // Numpad digits are mapped to the top-row digits, so NumPad3 and D3 count as the same
        // binding.
        return key >= Keys.NumPad0 && key <= Keys.NumPad9 ? Keys.D0 + (key - Keys.NumPad0) : key;
    }

    void InstallShortcuts(Panel settings)
    {
        string file = Path.Combine(root, "kisayollar.json");
        // Read or parse failures leave shortcuts as it was, and a null JSON result becomes an
        // empty map.
        try { if (File.Exists(file)) shortcuts = json.Deserialize<Dictionary<string, Keys>>(File.ReadAllText(file)) ?? new Dictionary<string, Keys>(); }
        catch (IOException) { } catch (UnauthorizedAccessException) { } catch (ArgumentException) { } catch (InvalidOperationException) { }
        // The loop iterates a copy of the keys so entries can be removed. Old ids move to the new
        // name without overwriting an existing binding there, and the old id is dropped either
        // way. The rename is only written to disk on the next save.
        foreach (var oldKey in new List<string>(shortcuts.Keys))
            if (oldKey.StartsWith("API Ayarları / ", StringComparison.Ordinal) || oldKey == "Sekme / API Ayarları")
            {
                string newKey = oldKey.Replace("API Ayarları", "Ayarlar");
                if (!shortcuts.ContainsKey(newKey)) shortcuts[newKey] = shortcuts[oldKey];
                shortcuts.Remove(oldKey);
            }
        if (shortcuts.ContainsKey("Üretim / Ara"))
        {
            if (!shortcuts.ContainsKey("Üretim / Ekle")) shortcuts["Üretim / Ekle"] = shortcuts["Üretim / Ara"];
            shortcuts.Remove("Üretim / Ara");
        }
        // Dictionary.Add throws on a repeated id, so tab texts, and button texts within one tab,
        // must be unique.
        foreach (var tabButton in tabButtons) shortcutButtons.Add("Sekme / " + tabButton.Text, tabButton);
        for (int i = 0; i < tabPages.Count; i++)
            foreach (var button in CommandButtons(tabPages[i])) shortcutButtons.Add(tabButtons[i].Text + " / " + button.Text, button);
        var panel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, BackColor = CorelCanvas, Padding = new Padding(7, 3, 8, 0) };
        panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 133));
        foreach (var pair in shortcutButtons)
        {
            var id = pair.Key;
            var input = new TextBox { ReadOnly = true, Dock = DockStyle.Fill, BackColor = CorelTile, ForeColor = Ink, BorderStyle = BorderStyle.FixedSingle, AccessibleName = id + " kısayolu" };
            Keys current;
            if (shortcuts.TryGetValue(id, out current)) input.Text = ShortcutLabel(current);
            // While a box has focus, shortcutCapture points at it so ProcessCmdKey does not fire
            // bindings during assignment. Leave clears it only if no other box has taken it.
            input.Enter += (sender, args) => shortcutCapture = input;
            input.Leave += (sender, args) => { if (shortcutCapture == input) shortcutCapture = null; };
            input.KeyDown += (sender, args) =>
            {
                var key = ShortcutKey(args.KeyCode);
                // Only letters, digits, Backspace and Delete are handled. Other keys such as Tab
                // and the arrows pass through, so focus navigation still works.
                bool binding = key >= Keys.A && key <= Keys.Z || key >= Keys.D0 && key <= Keys.D9 || key == Keys.Back || key == Keys.Delete;
                if (!binding) return;
                args.SuppressKeyPress = true;
                if (key == Keys.A) { shortcutNotice.Text = "Ctrl+A toplu seçim için ayrılmış."; return; }
                // Only bindings whose id still exists in shortcutButtons block a key, so stale ids
                // from the file never cause a conflict.
                foreach (var assigned in shortcuts)
                    if (assigned.Key != id && shortcutButtons.ContainsKey(assigned.Key) && assigned.Value == key) { shortcutNotice.Text = ShortcutLabel(key) + " başka bir düğmeye atanmış."; return; }
                // Changes go into a copy, so a failed save leaves the in-memory map and the box
                // text unchanged.
                var updated = new Dictionary<string, Keys>(shortcuts);
                if (key == Keys.Back) updated.Remove(id); else updated[id] = key;
                try
                {
                    File.WriteAllText(file + ".tmp", json.Serialize(updated), Encoding.UTF8);
                    // The file is written to a temporary file first and then swapped in with
                    // File.Replace, or moved into place on the first save.
                    if (File.Exists(file)) File.Replace(file + ".tmp", file, null); else File.Move(file + ".tmp", file);
                    shortcuts = updated; input.Text = shortcuts.ContainsKey(id) ? ShortcutLabel(key) : ""; shortcutNotice.Text = "Kısayol kaydedildi.";
                }
                catch (IOException) { shortcutNotice.Text = "Kısayol dosyası kaydedilemedi."; }
                catch (UnauthorizedAccessException) { shortcutNotice.Text = "Kısayol dosyası kaydedilemedi."; }
            };
            // RowCount++ returns the old count, which becomes this entry's row index.
            int row = panel.RowCount++;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(new Label { Text = id, ForeColor = Ink, AutoSize = true, UseMnemonic = false, Margin = new Padding(6, 5, 3, 5) }, 0, row);
            panel.Controls.Add(input, 1, row);
        }
        var heading = new Label { Text = "Klavye kısayolları", Dock = DockStyle.Top, Height = 31, ForeColor = Ink, BackColor = Color.Transparent, Font = new Font("Segoe UI", 14, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
        shortcutNotice = new Label { Text = "Harf ve rakamlar Ctrl ile çalışır. Delete tek başına çalışır. Atamayı kaldırmak için Backspace kullan.", Dock = DockStyle.Top, Height = 27, ForeColor = Ink, BackColor = Color.Transparent };
        var list = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = CorelCanvas };
        list.Controls.Add(panel);
        var card = new StudioCard { Dock = DockStyle.Fill, Gradient = true, Padding = new Padding(14, 8, 14, 12) };
        var shortcutList = new Panel { Dock = DockStyle.Fill, BackColor = CorelCanvas };
        var redScroll = new PreviewScrollLine(list) { BackColor = CorelCanvas };
        shortcutList.Controls.Add(list);
        shortcutList.Controls.Add(redScroll);
        redScroll.BringToFront();
        // The scroll line stays pinned to the right edge at full height. Max(0, …) stops a
        // negative x when the list is narrower than the line.
        shortcutList.Resize += (sender, args) => redScroll.SetBounds(Math.Max(0, shortcutList.ClientSize.Width - redScroll.Width), 0, redScroll.Width, shortcutList.ClientSize.Height);
        list.Scroll += (sender, args) => redScroll.Invalidate();
        panel.Layout += (sender, args) => redScroll.Invalidate();
        // While currentPage is 2, the line is also repainted on each timer tick, as well as on
        // scroll and layout.
        timer.Tick += (sender, args) => { if (currentPage == 2) redScroll.Invalidate(); };
        card.Controls.Add(shortcutList);
        card.Controls.Add(shortcutNotice);
        card.Controls.Add(heading);
        var content = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 10, 0, 0), BackColor = Canvas };
        content.Controls.Add(card);
        settings.Controls.Add(content); content.BringToFront();
        // Single throws unless settings has exactly one TableLayoutPanel child.
        var topCardRow = settings.Controls.OfType<TableLayoutPanel>().Single();
        Action fitSettings = () =>
        {
            // For example, a 200-pixel top row, the 170-pixel style card, 110 and 20 of padding
            // give 500. With a client height of 450, the minimum size turns scrolling on;
            // otherwise it is set to zero.
            int needed = topCardRow.Height + settings.Controls.Cast<Control>().Single(control => Equals(control.Tag, "video-style")).Height + 110 + settings.Padding.Vertical;
            settings.AutoScrollMinSize = new Size(0, needed > settings.ClientSize.Height ? needed : 0);
        };
        settings.AutoScroll = true; settings.SizeChanged += (sender, args) => fitSettings(); topCardRow.SizeChanged += (sender, args) => fitSettings();
        fitSettings();
    }

    protected override bool ProcessCmdKey(ref Message message, Keys keys)
    {
        var key = ShortcutKey(keys & Keys.KeyCode);
        // Delete must be pressed with no modifiers, and every other key needs exactly Ctrl.
        // Because the test checks equality, Ctrl+Shift+K does not match.
        var modifiers = key == Keys.Delete ? Keys.None : Keys.Control;
        var owner = Control.FromChildHandle(message.HWnd);
        // A bare Delete goes to an editable text box or combo box instead of firing a binding,
        // while Ctrl shortcuts still fire there.
        bool typing = owner is TextBoxBase text && !text.ReadOnly || owner is ComboBox;
        Button button;
        // The first enabled match in dictionary order wins.
        if (shortcutCapture == null && (keys & Keys.Modifiers) == modifiers && (key != Keys.Delete || !typing))
            foreach (var binding in shortcuts)
                if (binding.Value == key && shortcutButtons.TryGetValue(binding.Key, out button) && button.Enabled)
                {
                    // The tab is found from the id prefix. Ids that match no tab name, such as
                    // tab-button bindings, cause no page switch.
                    int tab = tabButtons.FindIndex(tabName => binding.Key.StartsWith(tabName.Text + " / ", StringComparison.Ordinal));
                    if (tab >= 0 && tab != currentPage) SelectPage(tab);
                    var icon = button as PlayerIcon;
                    // A hidden PlayerIcon is run through InvokeCommand, since PerformClick on an
                    // invisible control does not raise Click.
                    if (icon != null && !icon.Visible) icon.InvokeCommand(); else button.PerformClick();
                    // Returning true consumes the key so it does not reach the focused control.
                    return true;
                }
        return base.ProcessCmdKey(ref message, keys);
    }
}
