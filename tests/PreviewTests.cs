/*
 * Drives a real Studio window through the Window and Ui helpers to check the preview tab: the
 * video list and its checked-count label, selection shortcuts and Ctrl+wheel zoom, thumbnail
 * reading, the window's self-check log, the media player controls, seeking, and fullscreen. Each
 * test opens a window on a fresh profile and has the engine produce finished videos before acting
 * on tab 1. Controls belong to the UI thread, so every read or write goes through Ui.Run. Press
 * only posts a click, so the test must wait with Ui.WaitFor before checking what the click did.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class PreviewTests
{
    /// <summary>
    /// Reaches protected WinForms members such as ProcessCmdKey, WndProc and OnScroll, which the
    /// tests call directly to simulate keys, the wheel and scrolling.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public void PreviewListShowsTheEnginesVideosWithViewsChecksCountAndText()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi", "Köpek");
            window.Tab(1);
            var list = window.Videos;
            Func<string> count = () => window.Field<Label>("previewCount").Text;
            // The list shows the later-produced video (v2) first, so index 1 is v1, the row picked
            // below.
            Assert.Equal(new[] { "Köpek · Bölüm 1", "Kedi · Bölüm 1" }, Ui.Run(() => list.Items.Cast<ListViewItem>().Select(entry => entry.Text).ToArray()));
            // With nothing checked the label gives the total; once anything is checked it reads
            // checked/total.
            Assert.Equal("Toplam 2", Ui.Run(count));
            Ui.Run(() => list.Items[1].Checked = true);
            Assert.Equal("Seçilen 1/2", Ui.Run(count));
            window.Press(1, "Hepsini Seç");
            Ui.WaitFor(() => count() == "Seçilen 2/2" && list.CheckedItems.Count == 2, "hepsi seçili");
            window.Press(1, "Seçimi Kaldır");
            Ui.WaitFor(() => count() == "Toplam 2" && list.CheckedItems.Count == 0, "seçim kalktı");
            window.Press(1, "Simge");
            Ui.WaitFor(() => list.View == View.LargeIcon, "simge görünümü");
            window.Press(1, "Liste");
            Ui.WaitFor(() => list.View == View.Details, "liste görünümü");

            // Rebuilds the expected details text from the engine's own record of v1. The text is
            // title, script, description and comma-joined tags, separated by blank lines, with the
            // script's LF turned into CRLF for the TextBox.
            var row = ((ArrayList)window.Engine("api/state")["items"]).Cast<Dictionary<string, object>>().Single(video => (string)video["id"] == "v1");
            var expected = string.Join("\r\n\r\n", row["title"], ((string)row["script"]).Replace("\n", "\r\n"), row["description"], string.Join(", ", ((ArrayList)row["tags"]).Cast<string>()));
            Ui.Run(() => list.Items[1].Selected = true);
            Assert.Equal(expected, Ui.Run(() => window.Field<TextBox>("details").Text));
            Ui.Run(() => list.Items[1].Selected = false);
            // Deselecting the item empties the details box instead of keeping the last text.
            Assert.Equal("", Ui.Run(() => window.Field<TextBox>("details").Text));
        }
    }

    [Fact]
    public void CtrlAAndEscapeCheckAndClearAllAndCtrlWheelZoomsInAccumulatedSteps()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi", "Köpek");
            window.Tab(1);
            var list = window.Videos;
            // Sends WM_KEYDOWN with only the key code in wParam and passes the full key with
            // modifiers as keyData. The result is true when the list handled the key.
            Func<Keys, bool> key = keys => Ui.Run(() => (bool)list.GetType().GetMethod("ProcessCmdKey", Private).Invoke(list, new object[] { Message.Create(list.Handle, 0x100, (IntPtr)(keys & Keys.KeyCode), IntPtr.Zero), keys }));
            // Sends WM_MOUSEWHEEL with the delta in the high word and the modifier flags in the
            // low word, where 8 means Ctrl is held. Returns the icon width after the message.
            Func<int, int, int> wheel = (delta, flags) => Ui.Run(() =>
            {
                list.GetType().GetMethod("WndProc", Private).Invoke(list, new object[] { Message.Create(list.Handle, 0x20A, (IntPtr)((delta << 16) | flags), IntPtr.Zero) });
                return list.LargeImageList.ImageSize.Width;
            });

            Assert.True(key(Keys.Control | Keys.A));
            Assert.Equal(2, Ui.Run(() => list.CheckedItems.Count));
            Assert.Equal("Seçilen 2/2", Ui.Run(() => window.Field<Label>("previewCount").Text));
            // One Ctrl+wheel notch up, a delta of 120, grows icons from 48 to 56 and also switches
            // the list to icon view.
            Assert.Equal(56, wheel(120, 8));
            Assert.Equal(View.LargeIcon, Ui.Run(() => list.View));
            Assert.Equal(48, wheel(-120, 8));
            // Partial deltas accumulate: 40 and then 80 do nothing, and the third 40 reaches 120,
            // giving one step of 8 on the next line.
            Assert.Equal(48, wheel(40, 8));
            Assert.Equal(48, wheel(40, 8));
            Assert.Equal(56, wheel(40, 8));
            // Without the Ctrl flag the wheel does not zoom.
            Assert.Equal(56, wheel(120, 0));
            // From 56, eleven more steps of 8 would reach 144, but the next assert shows the size
            // capped at 128.
            for (var step = 0; step < 11; step++) wheel(120, 8);
            Assert.Equal(128, wheel(120, 8));
            // Thirteen steps down from 128 would reach 24, but the size stops at 32, the lower
            // bound.
            for (var step = 0; step < 13; step++) wheel(-120, 8);
            Assert.Equal(32, wheel(-120, 8));
            // Zooming leaves the checked items alone.
            Assert.Equal(2, Ui.Run(() => list.CheckedItems.Count));
            Assert.True(key(Keys.Escape));
            Assert.Equal(0, Ui.Run(() => list.CheckedItems.Count));
            Assert.Equal("Toplam 2", Ui.Run(() => window.Field<Label>("previewCount").Text));
        }
    }

    [Fact]
    public void TheIconViewReadsEachThumbnailWithFfmpegOnItsOwnAndAFailedReadKeepsThePlaceholder()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi", "Köpek");
            var thumbnails = window.Field<Dictionary<string, byte[]>>("videoThumbnails");
            Func<string[]> keys = () => window.Videos.Items.Cast<ListViewItem>().Select(entry => entry.ImageKey).ToArray();
            // The details view keeps the placeholder image; thumbnails are read only once the icon
            // view is shown.
            Assert.Equal(new[] { "placeholder", "placeholder" }, Ui.Run(keys));
            window.Press(1, "Simge");
            // Thumbnail keys take the form id:1, one per video, and follow the list order.
            Ui.WaitFor(() => keys().SequenceEqual(new[] { "v2:1", "v1:1" }), "iki küçük resim");
            // The cached bytes begin with the PNG signature, and the image is scaled to the
            // default 48-pixel icon width.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Ui.Run(() => thumbnails["v1:1"].Take(4).ToArray()));
            Assert.Equal(48, Ui.Run(() => window.Videos.LargeImageList.Images["v1:1"].Width));

            var ffmpeg = Environment.GetEnvironmentVariable("FFMPEG");
            try
            {
                // FFMPEG is process-wide and points at a program that always fails. Clearing the
                // cache makes the window read both thumbnails again, each read fails, and it
                // stores null for that video. The finally block restores the variable so later
                // tests in the process are unaffected.
                Environment.SetEnvironmentVariable("FFMPEG", "/bin/false");
                Ui.Run(() => thumbnails.Clear());
                Ui.WaitFor(() => thumbnails.Count == 2 && thumbnails.Values.All(data => data == null), "başarısız okumalar");
                Assert.Equal(new[] { "placeholder", "placeholder" }, Ui.Run(keys));
            }
            finally { Environment.SetEnvironmentVariable("FFMPEG", ffmpeg); }
        }
    }

    [Fact]
    public void TheWindowsOwnSelfCheckPassesAndLogsItsChecks()
    {
        using (var window = new Window())
        {
            // The self-check writes one line per check to Arayuz-Kontrol.log in the profile root;
            // five lines are expected here.
            window.Call("VerifyWindow");
            var lines = File.ReadAllLines(Path.Combine(window.Root, "Arayuz-Kontrol.log"));
            Assert.Equal(5, lines.Length);
            Assert.Contains("Ctrl+A, Ctrl+wheel and Escape checks passed.", lines);
            Assert.Equal("Üç sekme iki pencere boyutunda açıldı, alt düğmeler görünür kaldı.", lines.Last());
        }
    }

    [Fact]
    public void PlayerLoadsTheSelectedVideoAndItsIconsPlayPauseAndMute()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi");
            window.Tab(1);
            var player = window.Field<System.Windows.Controls.MediaElement>("player");
            var play = window.Button(1, "Oynat");
            var sound = window.Button(1, "Ses");
            Ui.Run(() => window.Videos.Items[0].Selected = true);
            // Selecting an item loads data/<id>/short.mp4 from the profile into the player and
            // shows its host.
            Assert.Equal(Path.Combine(window.Root, "data", "v1", "short.mp4"), Ui.Run(() => player.Source.LocalPath));
            Assert.True(Ui.Run(() => window.Field<Control>("videoHost").Visible));

            Ui.Run(() => play.PerformClick());
            // previewPlaying changes at once, while the icon's Playing flag and the time label
            // follow later.
            Assert.True(window.Field<bool>("previewPlaying"));
            Ui.WaitFor(() => Flag(play, "Playing") && window.Field<Label>("timeLabel").Text == "0:01 / 0:02", "oynuyor");
            // The seek bar runs 0 to 1000 over the clip, so about one second into a two-second
            // clip it lies in this range.
            Assert.InRange(Ui.Run(() => window.Field<TrackBar>("seekBar").Value), 400, 1000);
            // Position is read in the same UI call as the pause click, so the test can check that
            // it stays fixed afterwards.
            var stopped = Ui.Run(() => { play.PerformClick(); return player.Position; });
            Assert.False(window.Field<bool>("previewPlaying"));
            Ui.WaitFor(() => !Flag(play, "Playing"), "duraklatıldı");
            Assert.Equal(stopped, Ui.Run(() => player.Position));

            Ui.Run(() => sound.PerformClick());
            Ui.WaitFor(() => player.IsMuted && Flag(sound, "Muted"), "ses kapandı");
            // Unmuting the player directly is undone by the window while its mute button is on.
            Ui.Run(() => player.IsMuted = false);
            Ui.WaitFor(() => player.IsMuted, "sessizlik yeniden uygulandı");
            Ui.Run(() => sound.PerformClick());
            Ui.WaitFor(() => !player.IsMuted && !Flag(sound, "Muted"), "ses açıldı");

            // Deselecting clears the player source and hides its host.
            Ui.Run(() => window.Videos.Items[0].Selected = false);
            Assert.Null(Ui.Run(() => player.Source));
            Assert.False(Ui.Run(() => window.Field<Control>("videoHost").Visible));
        }
    }

    [Fact]
    public void SeekBarSeeksAndTheHiddenIconsRunThroughShortcuts()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi");
            window.Tab(1);
            var player = window.Field<System.Windows.Controls.MediaElement>("player");
            var seek = window.Field<TrackBar>("seekBar");
            var play = window.Button(1, "Oynat");
            Ui.Run(() => window.Videos.Items[0].Selected = true);
            var duration = Ui.Run(() => player.NaturalDuration.TimeSpan);
            // Setting Value alone does not raise Scroll, so OnScroll is called as a user drag
            // would. Position becomes 750/1000 of the duration; for a 2-second clip that is 1500
            // ms.
            Ui.Run(() => { seek.Value = 750; typeof(TrackBar).GetMethod("OnScroll", Private).Invoke(seek, new object[] { EventArgs.Empty }); });
            Assert.Equal(TimeSpan.FromMilliseconds(750 * duration.TotalMilliseconds / 1000), Ui.Run(() => player.Position));
            // The bar may be refreshed from the player position, so a value of 749 is also
            // accepted.
            Ui.WaitFor(() => window.Field<Label>("timeLabel").Text == "0:01 / 0:02" && seek.Value >= 749, "konum gösterildi");

            var shortcuts = window.Field<Dictionary<string, Keys>>("shortcuts");
            // Shortcut names take the form "tab / command". Binding the two icon commands to keys
            // lets them run through the form's key handling.
            Ui.Run(() => { shortcuts["Önizle ve Yayınla / Duraklat"] = Keys.D; shortcuts["Önizle ve Yayınla / Başa dön"] = Keys.R; });
            // Calls the form's ProcessCmdKey with Ctrl plus the key; it returns true when a
            // shortcut ran.
            Func<Keys, bool> press = key => Ui.Run(() => (bool)Window.Studio.GetMethod("ProcessCmdKey", Private).Invoke(window.Form, new object[] { Message.Create(window.Form.Handle, 0x100, (IntPtr)key, IntPtr.Zero), Keys.Control | key }));
            Assert.True(press(Keys.R));
            Assert.Equal(TimeSpan.Zero, Ui.Run(() => player.Position));
            Ui.Run(() => play.PerformClick());
            Ui.WaitFor(() => player.Position > TimeSpan.Zero, "oynuyor");
            Assert.True(press(Keys.D));
            Assert.False(window.Field<bool>("previewPlaying"));
            var stopped = Ui.Run(() => player.Position);
            Ui.WaitFor(() => !Flag(play, "Playing"), "duraklatıldı");
            Assert.Equal(stopped, Ui.Run(() => player.Position));
        }
    }

    [Fact]
    public void FullscreenHoldsThePlayerPanelOnlyWithAVideoAndPutsItBack()
    {
        using (var window = new Window())
        {
            window.Produce("Kedi");
            window.Tab(1);
            var host = window.Field<Control>("videoHost");
            var fullscreen = window.Button(1, "Tam ekran");
            // The player panel is the video host's grandparent; its parent and child index are
            // kept to check the restore.
            var panel = Ui.Run(() => host.Parent.Parent);
            var parent = Ui.Run(() => panel.Parent);
            var index = Ui.Run(() => parent.Controls.GetChildIndex(panel));
            // With no video selected, fullscreen does nothing and the panel stays in the main
            // window.
            Ui.Run(() => fullscreen.PerformClick());
            Assert.Same(window.Form, Ui.Run(() => panel.FindForm()));

            Ui.Run(() => window.Videos.Items[0].Selected = true);
            // Posted rather than run, because fullscreen shows a modal form that would block
            // Ui.Run until it closed.
            window.Press(1, "Tam ekran");
            Ui.WaitFor(() => panel.FindForm() != window.Form && panel.FindForm().Visible, "tam ekran");
            var form = Ui.Run(() => panel.FindForm());
            Assert.True(Ui.Run(() => form.Modal && form.FormBorderStyle == FormBorderStyle.None && form.Bounds == Screen.FromControl(window.Form).Bounds));
            // The modal loop still pumps the UI thread, so this click runs while fullscreen is
            // open and closes it.
            Ui.Run(() => fullscreen.PerformClick());
            Ui.WaitFor(() => panel.FindForm() == window.Form, "panel geri döndü");
            Assert.Same(parent, Ui.Run(() => panel.Parent));
            Assert.Equal(index, Ui.Run(() => parent.Controls.GetChildIndex(panel)));
            // Leaving fullscreen returns the panel to its old slot and disposes the borderless
            // form.
            Assert.True(Ui.Run(() => form.IsDisposed));
        }
    }

    /// <summary>
    /// Reads a bool property of an icon button by name, such as Playing or Muted.
    /// </summary>
    static bool Flag(Button icon, string name)
    {
        return (bool)icon.GetType().GetProperty(name).GetValue(icon);
    }
}
