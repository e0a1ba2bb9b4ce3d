/*
 * Exercises the studio window's preview-and-publish tab and its YouTube settings through a live
 * Window. Tests press buttons by tab and caption, then check the status line, the engine's
 * api/state rows, or private fields read by reflection. StudioMedia keeps its connection from one
 * window to the next, so the constructor clears it before each test. A client must be imported
 * before connect succeeds, and Choose sets highlights and ticks before a press. Panel tests stop
 * the poll first, so only the overviews they pass in get drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class PublishTests
{
    /// <summary>
    /// Found by name in the assembly that holds StudioProfile; GetType returns null when no type
    /// has that name, and every reflective call on Media would then throw.
    /// </summary>
    static readonly Type Media = typeof(StudioProfile).Assembly.GetType("StudioMedia");

    // StudioMedia keeps its connection across windows; each test starts without one.
    public PublishTests() { Ui.Run(() => Media.GetMethod("clear", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)); }

    /// <summary>
    /// Reads StudioMedia's private static connected flag directly, so a test can check the
    /// connection apart from the engine's api/media report.
    /// </summary>
    static bool MediaConnected()
    {
        return Ui.Run(() => (bool)Media.GetMethod("connected", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
    }

    /// <summary>
    /// Sends an installed-app OAuth client to the engine; the sign-in and panel tests expect its
    /// project_id back as the channel name.
    /// </summary>
    static void ImportClient(Window window)
    {
        var client = new Dictionary<string, object> { { "client_id", "client-1" }, { "client_secret", "secret" }, { "project_id", "Kanalim" } };
        window.Engine("api/import-youtube", new Dictionary<string, object> { { "installed", client } });
    }

    /// <summary>
    /// Connecting only succeeds with a client already imported, so the import always runs first.
    /// </summary>
    static void Connect(Window window)
    {
        ImportClient(window);
        window.Engine("api/connect");
    }

    /// <summary>
    /// The rows come back as a loose collection, so each one is cast to a dictionary and read by
    /// key (revision, duration, title, onYouTube, url, id).
    /// </summary>
    static List<Dictionary<string, object>> Rows(Window window)
    {
        return ((IEnumerable)window.Engine("api/state")["rows"]).Cast<Dictionary<string, object>>().ToList();
    }

    // Highlights and ticks videos on the preview page as a user does; "Yayınla" is enabled by a ticked ready video.
    static void Choose(Window window, int[] selected, int[] ticked)
    {
        // Switches to tab 1 first so the list is on the visible page; any index not named in an
        // array is cleared, so earlier highlights and ticks never carry over.
        window.Tab(1);
        Ui.Run(() =>
        {
            foreach (ListViewItem entry in window.Videos.Items)
            {
                entry.Selected = selected.Contains(entry.Index);
                entry.Checked = ticked.Contains(entry.Index);
            }
        });
    }

    /// <summary>
    /// No video exists here; the press must still end in the refusal that names the missing upload
    /// component.
    /// </summary>
    [Fact]
    public void CapCutMp4UploadReportsTheMissingComponent()
    {
        using (var window = new Window())
        {
            window.Press(1, "CapCut MP4 yükle");
            Ui.WaitFor(() => window.Status == "CapCut MP4 yüklenemedi. CapCut MP4 yükleme bileşeni bulunamadı.", "CapCut iletisi");
        }
    }

    [Fact]
    public void RebuildRendersTheSelectedVideoAgainOrShowsTheEngineRefusal()
    {
        using (var window = new Window())
        {
            window.Produce("Uzay");
            Assert.Equal(0, Ui.Run(() => window.Videos.SelectedIndices.Count));
            // Nothing is highlighted (asserted just above), so the engine refuses and its text is
            // shown in the status line.
            window.Press(1, "Yeniden Oluştur");
            Ui.WaitFor(() => window.Status == "Yeniden oluşturulamadı. Yeniden oluşturulacak video yok. İnternet bağlantısı ve API kotanı kontrol et.", "reddedilen yeniden oluşturma");

            Choose(window, new[] { 0 }, new int[0]);
            window.Press(1, "Yeniden Oluştur");
            // A render can take long, so this wait gets 60 instead of the default; revision 2
            // marks the second render of the one row.
            Ui.WaitFor(() => Rows(window).Single()["revision"].Equals(2), "yeniden oluşturulan video", 60);
            Assert.NotEqual("", Rows(window).Single()["duration"]);
        }
    }

    [Fact]
    public void DeleteRemovesOnlyTheCheckedVideosThroughTheEngine()
    {
        using (var window = new Window())
        {
            window.Produce("Uzay", "Deniz");
            // Sil acts on ticked items, not highlighted ones: with none ticked it only warns and
            // both rows stay.
            window.Press(1, "Sil");
            Ui.WaitFor(() => window.Status == "Silinecek videoları işaretle.", "işaret uyarısı");
            Assert.Equal(2, Rows(window).Count);

            // Ticks item 0 and records item 1's title, which must be the only one left both in the
            // list and in the engine's rows.
            var kept = Ui.Run(() => { window.Videos.Items[0].Checked = true; return window.Videos.Items[1].Text; });
            window.Press(1, "Sil");
            Ui.WaitFor(() => window.Videos.Items.Count == 1, "silinen video");
            Assert.Equal(kept, Ui.Run(() => window.Videos.Items[0].Text));
            Assert.Equal(new[] { kept }, Rows(window).Select(row => (string)row["title"]));
        }
    }

    [Fact]
    public void PublishIsRefusedWithoutYouTubeForTwoSelectedAndForADraft()
    {
        using (var window = new Window())
        {
            window.Produce("Uzay", "Deniz");
            // Not connected yet, so the first refusal comes from the missing connection even
            // though one ready video is chosen.
            Choose(window, new[] { 0 }, new[] { 0 });
            window.Press(1, "Yayınla");
            Ui.WaitFor(() => window.Status.StartsWith("YouTube yüklenemedi. YouTube bağlantısı yapılmadan yayınlanamaz."), "bağlantı yok");

            Connect(window);
            // Now connected, so this refusal comes only from two rows being highlighted at once.
            Choose(window, new[] { 0, 1 }, new[] { 0, 1 });
            window.Press(1, "Yayınla");
            Ui.WaitFor(() => window.Status.StartsWith("YouTube yüklenemedi. YouTube’da yayınlamak için önce tek bir video seçili olmalı."), "iki seçili video");

            // A video being made (or whose render failed) is listed with no duration; another ready one is ticked.
            Ui.Run(() => { var item = window.Videos.Items[0].Tag; ((Dictionary<string, object>)item.GetType().GetField("Row").GetValue(item))["duration"] = ""; });
            // Row 0 has just lost its duration through its item's Row field. Ticking ready row 1
            // keeps Yayınla enabled, while the highlighted row 0 draws the not-ready refusal.
            Choose(window, new[] { 0 }, new[] { 1 });
            window.Press(1, "Yayınla");
            Ui.WaitFor(() => window.Status.StartsWith("YouTube yüklenemedi. Seçili başlık şu anda oluşturuluyor"), "hazır olmayan video");
            // None of the three refused presses may mark any row as on YouTube.
            Assert.DoesNotContain(Rows(window), row => (bool)row["onYouTube"]);
        }
    }

    [Fact]
    public void PublishSendsTheSelectedVideoWithA1280x720ThumbnailAndShowsItsAddress()
    {
        using (var window = new Window())
        {
            window.Produce("Uzay");
            Connect(window);
            Choose(window, new[] { 0 }, new[] { 0 });
            window.Press(1, "Yayınla");
            // One produced video, connected, highlighted and ticked, is enough to publish.
            Ui.WaitFor(() => window.Status.StartsWith("YouTube’a yayına gönderildi. "), "yayın iletisi");

            var row = Rows(window).Single();
            Assert.True((bool)row["onYouTube"]);
            // The row's url must be a short video link and the status must contain it.
            Assert.StartsWith("https://youtu.be/", (string)row["url"]);
            Assert.Contains((string)row["url"], window.Status);
            // The thumbnail is written under data/<row id> in the window root; disposing the image
            // releases the file once its size is checked.
            using (var thumbnail = Image.FromFile(Path.Combine(window.Root, "data", (string)row["id"], "thumbnail.png")))
                Assert.Equal(new Size(1280, 720), thumbnail.Size);
        }
    }

    [Fact]
    public void GoogleSignInWithAnImportedClientConnectsTheChannel()
    {
        using (var window = new Window())
        {
            ImportClient(window);
            // Waits for youtubeConfigured so the sign-in press finds a client and connects
            // directly instead of asking for the OAuth file.
            Ui.WaitFor(() => window.Field<bool>("youtubeConfigured"), "içe aktarılan istemci");
            window.Press(2, "Google ile Oturum Aç");
            // The channel card shows the platform on one line and the status with the project_id
            // on the next.
            Ui.WaitFor(() => window.Field<Label>("channel").Text == "YouTube\nTamam. Kanalim", "bağlı kanal");
            Assert.True((bool)window.Engine("api/media")["connected"]);
        }
    }

    [Fact]
    public void GoogleCloudSettingsOpensTheConsoleAddressInTheBrowser()
    {
        // BROWSER is pointed at a small shell script that writes its first argument to a unique
        // temp file, so the address the button opens can be read back.
        var opened = Path.Combine(Path.GetTempPath(), "studio-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.GetDirectoryName(opened));
        File.WriteAllText(opened + ".sh", "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
        // chmod makes the script executable; the test relies on a Unix-like shell.
        System.Diagnostics.Process.Start("chmod", "+x \"" + opened + ".sh\"").WaitForExit();
        Environment.SetEnvironmentVariable("BROWSER", opened + ".sh");
        using (var window = new Window())
        {
            window.Press(2, "Google Cloud Ayarları");
            // The file exists only once the script has run, so its existence marks the launch.
            Ui.WaitFor(() => File.Exists(opened), "açılan adres");
            Assert.Equal("https://console.cloud.google.com/apis/credentials", File.ReadAllText(opened).Trim());
        }
    }

    [Fact]
    public void GoogleSignInWithoutAClientAsksForTheOAuthFileAndConnectsNothingWhenCancelled()
    {
        using (var window = Quiet())
        {
            // With the poll stopped only the sign-in's closing ".env" read fills this line again.
            var envLine = window.Field<Label>("envText");
            Ui.Run(() => envLine.Text = "");
            window.Press(2, "Google ile Oturum Aç");
            // With no client, the first dialog is the setup notice; OK on it leads to the file
            // picker.
            Assert.Equal("YouTube ilk kurulum", Ui.Answer(DialogResult.OK, window.Form));
            // Cancelling the picker must leave the media unconnected and write no
            // youtube-client.json.
            Assert.Equal("Google Cloud OAuth JSON dosyasını seç", Ui.Answer(DialogResult.Cancel, window.Form));
            Ui.WaitFor(() => envLine.Text.Length > 0, "oturum açmanın bitmesi");
            Assert.False((bool)window.Engine("api/media")["connected"]);
            Assert.False(File.Exists(Path.Combine(window.Root, "youtube-client.json")));
        }
    }

    [Fact]
    public void RemovingTheConnectionAsksFirstThenLogsOut()
    {
        using (var window = new Window())
        {
            Connect(window);
            Assert.True(MediaConnected());

            window.Press(2, "Bağlantıyı Kaldır");
            // Cancel on the confirmation keeps the link; the wait for no modal form makes sure the
            // dialog is gone before the engine is asked.
            Assert.Equal("Bağlantıyı Kaldır", Ui.Answer(DialogResult.Cancel, window.Form));
            Ui.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(form => form.Modal), "kapanan soru");
            Assert.True((bool)window.Engine("api/media")["connected"]);

            window.Press(2, "Bağlantıyı Kaldır");
            // OK this time, so both StudioMedia's own flag and the engine's report must turn
            // false.
            Ui.Answer(DialogResult.OK, window.Form);
            Ui.WaitFor(() => !MediaConnected(), "unutulan bağlantı");
            Assert.False((bool)window.Engine("api/media")["connected"]);
        }
    }

    [Fact]
    public void YouTubePanelShowsTheChannelItsCountsAndItsUploads()
    {
        using (var window = new Window())
        {
            window.Produce("Uzay");
            Connect(window);
            // Publishes video v1 straight through the engine, skipping the tab, so the panel's
            // next poll shows one video and one upload card.
            window.Engine("api/media/publish", new Dictionary<string, object> { { "id", "v1" }, { "platform", "youtube" }, { "text", "" } });
            Ui.WaitFor(() => window.Field<Label>("youtubeSummary").Text == "Kanalim", "kanal adı");
            // Counts come from the engine's overview on a later poll: no subscribers or views, one
            // video.
            Assert.Equal(new[] { "0 Abone", "1 Video", "0 İzleme" }, Ui.Run(() => window.Field<Label[]>("youtubeMetrics").Select(label => label.Text).ToArray()));
            Assert.Single(Ui.Run(() => window.Field<FlowLayoutPanel>("youtubeUploads").Controls.OfType<FlowLayoutPanel>().ToArray()));
        }
    }

    // The panel is driven directly here, with the poll stopped so the engine's own overview stays out.
    static Window Quiet()
    {
        // Stops the timer, then waits until any poll already running has finished, so a late
        // engine overview cannot overwrite what a test draws.
        var window = new Window();
        Ui.Run(() => window.Field<Timer>("timer").Stop());
        Ui.WaitFor(() => !window.Field<bool>("polling"), "son yoklama");
        return window;
    }

    static void Show(Window window, Dictionary<string, object> overview)
    {
        // Calls the form's private UpdateYouTubePanel with the overview under youtubeOverview, the
        // key the panel reads.
        window.Call("UpdateYouTubePanel", new Dictionary<string, object> { { "youtubeOverview", overview } });
    }

    [Fact]
    public void YouTubeTrendShowsItsDirectionInTextAndColour()
    {
        // Each case pairs a trend value with label text, fore colour and back colour: 12.4 shows
        // as +12% rising, -3 stays flat in CorelGold, -20 falls in red tones, from-zero rises with
        // no percent, and an empty trend reports too little data.
        var green = Color.FromArgb(131, 226, 167);
        using (var window = Quiet())
        {
            var surface = window.Field<Color>("Surface");
            var cases = new[]
            {
                Tuple.Create("12.4", "İzlenme eğilimi · Yükseliyor · +12%\nGünlük ortalama · Son 5 / Önceki 5", green, Color.FromArgb(20, 42, 39)),
                Tuple.Create("-3", "İzlenme eğilimi · Yatay · -3%\nGünlük ortalama · Son 5 / Önceki 5", window.Field<Color>("CorelGold"), surface),
                Tuple.Create("-20", "İzlenme eğilimi · Düşüyor · -20%\nGünlük ortalama · Son 5 / Önceki 5", Color.FromArgb(255, 154, 152), Color.FromArgb(49, 28, 33)),
                Tuple.Create("from-zero", "İzlenme eğilimi · Yükseliyor\nÖnceki 5 videonun ortalaması sıfır.", green, surface),
                Tuple.Create("", "İzlenme eğilimi\nKarşılaştırma için yeterli veri yok.", window.Field<Color>("Ink"), surface),
            };
            // The same label serves every case, so each Show must replace the text and both
            // colours.
            foreach (var trend in cases)
            {
                Show(window, new Dictionary<string, object> { { "state", "connected" }, { "name", "Kanal" }, { "subscribers", "1234567" }, { "trend", trend.Item1 } });
                var label = window.Field<Label>("youtubeTrend");
                // Colours are compared as ARGB ints because Color equality also looks at whether a
                // colour is named, not just its channels.
                Assert.Equal(Tuple.Create(trend.Item2, trend.Item3.ToArgb(), trend.Item4.ToArgb()), Ui.Run(() => Tuple.Create(label.Text, label.ForeColor.ToArgb(), label.BackColor.ToArgb())));
            }
            // Subscribers 1234567 are grouped with dots as 1.234.567; counts absent from the
            // overview show a dash.
            Assert.Equal(new[] { "1.234.567 Abone", "— Video", "— İzleme" }, Ui.Run(() => window.Field<Label[]>("youtubeMetrics").Select(label => label.Text).ToArray()));
        }
    }

    [Fact]
    public void AnUnchangedOverviewKeepsTheUploadListAndADisconnectedOneAsksToConnect()
    {
        using (var window = Quiet())
        {
            // A factory, so each Show receives a new but equal dictionary; the card must survive
            // because the content matches, not because the object is the same.
            Func<Dictionary<string, object>> overview = () => new Dictionary<string, object>
            {
                { "state", "connected" }, { "name", "Kanal" },
                { "uploads", new object[] { new Dictionary<string, object> { { "title", "Bir" }, { "views", "900" }, { "publishedAt", "2020-01-01T00:00:00Z" } } } },
            };
            var uploads = window.Field<FlowLayoutPanel>("youtubeUploads");
            Show(window, overview());
            var card = Ui.Run(() => uploads.Controls.OfType<FlowLayoutPanel>().Single());
            Show(window, overview());
            // Assert.Same proves the upload card was not rebuilt for an unchanged overview.
            Assert.Same(card, Ui.Run(() => uploads.Controls.OfType<FlowLayoutPanel>().Single()));

            // A disconnected state swaps the summary for the connect prompt and empties the upload
            // list completely.
            Show(window, new Dictionary<string, object> { { "state", "disconnected" } });
            Assert.Equal("Ayarlar’dan bağlan.", Ui.Run(() => window.Field<Label>("youtubeSummary").Text));
            Assert.Equal(0, Ui.Run(() => uploads.Controls.Count));
        }
    }
}
