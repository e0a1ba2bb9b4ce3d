/*
 * These are the asynchronous actions of the partial Studio form: it polls server state, builds its
 * lists from it, loads thumbnails, and sends edit requests through Call to paths under /api. Act
 * runs mutating requests one at a time under actionBusy and then calls RefreshState. Refresh runs
 * under the polling flag and rebuilds the episode and video lists only when the row data or note
 * has changed. LoadThumbnail decodes one thumbnail per call off the UI thread. The import and
 * replace actions collect files or values through dialogs and pass them to Act.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    /// <summary>
    /// Returns false without sending anything while another action is running. Otherwise it marks
    /// itself busy and refreshes buttons, then awaits Call and RefreshState. Any exception is
    /// written to the status label and returns false, so callers such as ImportYouTube can stop
    /// early.
    /// </summary>
    async Task<bool> Act(string path, Dictionary<string, object> data = null, string file = null)
    {
        if (actionBusy) return false;
        actionBusy = true;
        Buttons();
        try { await Call(path, true, data, file); await RefreshState(); return true; }
        catch (Exception e) { status.Text = e.Message; return false; }
        finally { actionBusy = false; Buttons(); }
    }
    async Task Refresh()
    {
        // Polling keeps a second refresh from starting while an earlier request is still awaited.
        if (polling || IsDisposed) return;
        polling = true;
        try
        {
            var state = await Call("/api/state", false);
            // The style box is filled only from the first state that arrives, so later polls do
            // not overwrite what the user types.
            if (!videoStyleLoaded && videoStyleInput != null)
            {
                videoStyleInput.Text = Get(state, "videoStyle");
                videoStyleInput.Enabled = videoStyleLoaded = true;
            }
            job = Get(state, "job"); youtubeConfigured = Flag(state, "youtubeConfigured");
            // The label changes only when the server status changes, and an empty status leaves it
            // as is, so an action's error text stays visible.
            if (Get(state, "status") != lastStatus)
            {
                lastStatus = Get(state, "status");
                if (lastStatus.Length > 0) status.Text = lastStatus;
            }
            date.Text = "Önceki yayın gecesi · " + Get(state, "previous"); UpdateIndicators(state); UpdateYouTubePanel(state);
            channel.Text = Flag(state, "connected") ? "YouTube\n" + Get(state, "channel") : "YouTube kanalı bağlanmadı.";
            // Keys are only ever added here, never removed.
            foreach (var k in ArrayOf(state, "keys").Select(Convert.ToString)) if (!key.Items.Contains(k)) key.Items.Add(k);
            var topics = ArrayOf(state, "topics").Select(Convert.ToString).ToArray();
            // The series list is rebuilt only when the topics differ in content or order. The
            // typed text is restored, and selections are cut to topics that still exist.
            if (!series.Items.Cast<string>().SequenceEqual(topics))
            {
                var keepSeries = series.Text; series.Items.Clear(); series.Items.AddRange(topics); series.Text = keepSeries;
                selectedSeries.IntersectWith(topics); RenderSeries();
            }
            var rows = ArrayOf(state, "rows").OfType<Dictionary<string, object>>().ToArray();
            // The fingerprint is the serialized rows plus the note. If it matches the last poll,
            // the lists and their selection are left untouched.
            var fp = json.Serialize(rows) + Get(state, "note");
            if (fp != fingerprint)
            {
                fingerprint = fp;
                var oldEpisode = episodes.SelectedItem as Item;
                var previous = SelectedVideo();
                updating = true;
                // Drops checked ids whose row is gone or is already on YouTube.
                selection.RemoveAll(x => !rows.Any(row => Get(row, "id") == x && !Flag(row, "onYouTube")));
                episodes.Items.Clear(); videos.Items.Clear();
                // Episodes list only the rows dated on the state's date. Videos list every row not
                // yet on YouTube in reverse order, so rows A, B, C with B uploaded give C, then A.
                foreach (var row in rows.Where(row => Get(row, "date") == Get(state, "date"))) episodes.Items.Add(new Item { Row = row });
                foreach (var row in rows.Reverse<Dictionary<string, object>>().Where(row => !Flag(row, "onYouTube")))
                {
                    var item = new Item { Row = row };
                    // The caption is the row title when it is non-empty, otherwise the item's
                    // text. That text is always the tooltip.
                    var fileTitle = Get(row, "title"); var videoName = fileTitle.Length > 0 ? fileTitle : item.ToString();
                    var entry = new ListViewItem(videoName, 0) { Tag = item, Checked = selection.Contains(item.Id), ToolTipText = item.ToString() };
                    videos.Items.Add(entry);
                    ApplyVideoThumbnail(entry);
                    // The previously selected video is reselected by Id, because the old entries
                    // were cleared.
                    if (previous != null && previous.Id == item.Id) { entry.Selected = true; entry.Focused = true; }
                }
                SelectItem(episodes, oldEpisode);
                ShowDetails(SelectedVideo(), details);
                // The notes box shows the state note only when no episode is still selected after
                // restoring.
                if (episodes.SelectedIndex < 0) notes.Text = Get(state, "note");
                updating = false;
                LoadVideo(false);
            }
            Buttons();
        }
        catch (Exception e) { status.Text = e.Message; }
        finally { polling = false; }
    }
    async Task LoadThumbnail()
    {
        // Runs only for page 1 in large-icon view. thumbnailBusy allows one decode at a time.
        if (thumbnailBusy || currentPage != 1 || videos.View != View.LargeIcon || IsDisposed) return;
        var candidates = videos.Items.Cast<ListViewItem>().Where(ThumbnailCandidate);
        var item = candidates.FirstOrDefault(PreferredThumbnail) ?? candidates.FirstOrDefault();
        if (item == null) return;
        var video = (Item)item.Tag;
        var key = ThumbnailKey(video);
        var path = Path.Combine(Assets(video), "short.mp4");
        thumbnailBusy = true;
        try
        {
            // The list may be rebuilt while the decode runs. So the entry is looked up again by
            // key instead of reusing item.
            var data = await Task.Run(() => ReadVideoThumbnail(path));
            if (IsDisposed || Disposing) return;
            videoThumbnails[key] = data;
            var entry = videos.Items.Cast<ListViewItem>().FirstOrDefault(current => ThumbnailKey((Item)current.Tag) == key);
            if (entry != null) ApplyVideoThumbnail(entry);
        }
        catch (Exception) { videoThumbnails[key] = null; }
        finally { thumbnailBusy = false; }
    }
    async Task ImportYouTube()
    {
        if (actionBusy) return;
        try
        {
            if (!youtubeConfigured)
            {
                MessageBox.Show(this, "İlk kullanım için Google Cloud’da Masaüstü uygulaması türünde OAuth istemcisi oluştur ve indirdiğin JSON dosyasını seç. Bu işlem bir kez yapılır.", "YouTube ilk kurulum", MessageBoxButtons.OK, MessageBoxIcon.Information);
                using (var picker = new OpenFileDialog { Filter = "Google OAuth JSON|*.json", Title = "Google Cloud OAuth JSON dosyasını seç" })
                {
                    if (picker.ShowDialog(this) != DialogResult.OK) return;
                    // Files over 64 KiB are rejected before reading. The exception is shown in the
                    // status label.
                    if (new FileInfo(picker.FileName).Length > 64 * 1024) throw new IOException("Google OAuth dosyası çok büyük.");
                    var credential = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(picker.FileName));
                    // If the import fails, Act has already set the status, and connecting is
                    // skipped.
                    if (!await Act("/api/import-youtube", credential, null)) return;
                    youtubeConfigured = true;
                }
            }
            var result = await Call("/api/connect", true);
            Open(Get(result, "url"));
        }
        catch (Exception e) { status.Text = e.Message; }
    }
    async Task Replace()
    {
        var item = SelectedVideo();
        // Replacing is offered only for a selected row that Ready accepts.
        if (item == null || !Ready(item.Row)) return;
        using (var picker = new OpenFileDialog { Filter = "MP4|*.mp4" })
        {
            if (picker.ShowDialog() != DialogResult.OK) return;
            // The preview player is closed and its state reset before the upload request is sent.
            player.Close(); player.Source = null; displayed = ""; previewPlaying = false;
            await Act("/api/capcut?id=" + item.Id, null, picker.FileName);
        }
    }
    async Task ReplaceYouTubeImage()
    {
        var selected = SelectedVideo();
        if (selected == null) { status.Text = "Önce bir bölüm seç."; return; }
        using (var picker = new OpenFileDialog { Title = "Kullanım hakkına sahip olduğun bölüm videosunu seç", Filter = "Video|*.mp4;*.mov;*.mkv;*.webm" })
        {
            if (picker.ShowDialog(this) != DialogResult.OK) return;
            using (var prompt = new Form { Text = "Sahnenin başladığı saniye", StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(340, 70), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                // Allows 0 to 21,600 seconds (six hours) in steps of one decimal place.
                var seconds = new NumericUpDown { Maximum = 6 * 60 * 60, DecimalPlaces = 1, Width = 115, Location = new Point(12, 16) };
                var button = new Button { Text = "Kare Al", DialogResult = DialogResult.OK, Location = new Point(148, 14), AutoSize = true };
                prompt.Controls.AddRange(new Control[] { seconds, button });
                prompt.AcceptButton = button;
                if (prompt.ShowDialog(this) != DialogResult.OK) return;
                player.Close(); player.Source = null; displayed = "";
                previewPlaying = false;
                // The decimal value is sent as a double with the row id and the chosen file path.
                await Act("/api/scene-frame", new Dictionary<string, object>
                {
                    { "id", selected.Id }, { "source", picker.FileName }, { "seconds", (double)seconds.Value }
                }, null);
            }
        }
    }
}
