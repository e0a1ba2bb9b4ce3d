using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    // Colours of the API status dots: "Tamam." is green, "Kapalı." red, anything else yellow.
    static readonly Color StudioStatusGreen = Color.FromArgb(76, 218, 86), StudioStatusRed = Color.FromArgb(247, 76, 99), StudioStatusYellow = Color.FromArgb(240, 196, 64);

    CloudCanvas seriesTiles;
    TextBox seriesSearch, videoStyleInput, shortcutCapture;
    Panel topicPanel;
    FlowLayoutPanel youtubeUploads;
    YouTubeTrendLabel youtubeTrend;
    Label youtubeSummary, shortcutNotice, timeLabel;
    Label[] youtubeMetrics;
    string youtubeFingerprint = "";
    bool youtubeConfigured, updating, polling, actionBusy, thumbnailBusy, showingTelemetry, previewPlaying, previewMuted, videoStyleLoaded;
    Button publish, generate;
    int planDays, currentPage, requestId;
    Control videoHost;
    TrackBar seekBar;
    Process backend;
    // Titles chosen for publishing, by video id; an empty or missing one falls back to the video's title.
    Dictionary<string, string> metadataValues = new Dictionary<string, string>();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, string lParam);
    [DllImport("user32.dll")]
    static extern bool ReleaseCapture();
    [DllImport("user32.dll")]
    static extern bool ShowScrollBar(IntPtr window, int bar, bool show);

    void ToggleWindowSize()
    {
        WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
    }

    // The single title column fills the list's width.
    void UpdateTitleColumnWidth()
    {
        if (videos.Columns.Count > 0) videos.Columns[0].Width = Math.Max(60, videos.ClientSize.Width - 4);
    }

    /// <summary>
    /// One Ctrl+wheel step makes the icons 8 px larger or smaller, between 32 and 128 px, and shows
    /// the icon view. The list and icon views share the rebuilt image list.
    /// </summary>
    void ZoomPreviewIcons(int step)
    {
        var old = videos.LargeImageList;
        int size = Math.Max(32, Math.Min(128, old.ImageSize.Width + step * 8));
        var images = new ImageList { ImageSize = new Size(size, size), ColorDepth = ColorDepth.Depth32Bit };
        foreach (string key in old.Images.Keys) images.Images.Add(key, old.Images[key]);
        videos.View = View.LargeIcon;
        videos.LargeImageList = videos.SmallImageList = images;
        old.Dispose();
    }

    void ShowRedPreviewLine(bool visible)
    {
        foreach (var line in videos.Parent.Controls.OfType<PreviewScrollLine>()) line.Visible = visible;
    }

    // Nothing in the window plays a sound effect or the silence track yet, so closing has none to stop.
    void StopSoundEffect() { }
    void StopSilenceAudio() { }

    void SetStudioStatus(string text) { status.Text = text; }

    static string Problem(Exception error) { return error.Message; }

    void ShowWarning(string text)
    {
        MessageBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    // The tasks run one after another, since the engine takes one action at a time.
    static async Task RunTasks(string[] items, Func<string, Task> run)
    {
        foreach (var item in items) await run(item);
    }

    // Escapes text for a JSON string literal, without the surrounding quotes.
    string Esc(string text)
    {
        var quoted = json.Serialize(text ?? "");
        return quoted.Substring(1, quoted.Length - 2);
    }

    // A request whose body is written as JSON text.
    Task<Dictionary<string, object>> Call(string path, string method, string body)
    {
        return Call(path, method == "POST", json.Deserialize<Dictionary<string, object>>(body));
    }

    // The folder of a bundled tool beside the program, such as runtime/ffmpeg.
    string Setting(StudioSettings setting)
    {
        return Path.Combine(InstallRoot, "runtime", setting.ToString().ToLowerInvariant());
    }

    // After a logout the window forgets the YouTube client and the channel it showed.
    void ClearPlatformKey()
    {
        youtubeConfigured = false;
        youtubeFingerprint = "";
    }

    // The view-rate line goes back to its empty default until the next overview arrives.
    void ResetYouTubeTrend()
    {
        youtubeViewRates = new double[0];
        youtubeTrend.Invalidate();
    }
}
