using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    /// <summary>
    /// ".env’yi Oku": the engine reads .env again and answers with its state, whose ".env · …" line
    /// is shown at once. It hides Form.Load, which nothing here uses.
    /// </summary>
    new async Task Load()
    {
        try { UpdateIndicators(await Call("api/env/read", true)); }
        catch (Exception error) { status.Text = error.Message; }
    }

    // An empty value removes the key from .env.
    async Task Save(string name, string value)
    {
        if (await Act("api/env", new Dictionary<string, object> { { "key", name }, { "value", value } }))
            status.Text = name + (value.Length > 0 ? " kaydedildi." : " kaldırıldı.");
    }

    // The engine checks the API keys; false when it could not, with the reason in the status bar.
    async Task<bool> Check()
    {
        try { UpdateIndicators(await Call("api/check", true)); return true; }
        catch (Exception error) { status.Text = error.Message; return false; }
    }

    // Signing in with Google is the YouTube import: the OAuth client file on first use, then the
    // connect address.
    Task Login(string provider) { return ImportYouTube(); }

    Task<bool> Command(string name, string[] args)
    {
        return Act("api/" + name, new Dictionary<string, object> { { "args", args } });
    }

    // Starts an engine job for one video id; its progress then comes with the polled state. Errors
    // are left to the caller.
    async Task StartCommand(string name, string id, string label)
    {
        SetStudioStatus(label + "…");
        await Call("api/" + name, true, new Dictionary<string, object> { { "id", id } });
        await Refresh();
    }

    // Deletes the checked videos.
    async Task Delete()
    {
        if (selection.Count == 0) { status.Text = "Silinecek videoları işaretle."; return; }
        if (await Act("api/delete", new Dictionary<string, object> { { "ids", selection.ToArray() } })) await Refresh();
    }

    async Task AddSeriesAsync(string name)
    {
        if (!await Act("api/topics/add", new Dictionary<string, object> { { "name", name } })) return;
        seriesSearch.Clear();
        await Refresh();
    }

    async Task RemoveSeriesAsync(string name)
    {
        if (!await Act("api/topics/remove", new Dictionary<string, object> { { "name", name } })) return;
        selectedSeries.Remove(name);
        await Refresh();
    }

    // One video for each selected tag, or for every tag when none is selected.
    async Task GenerateCampaign(int days, bool openPreview)
    {
        var data = new Dictionary<string, object> { { "days", days }, { "topics", selectedSeries.ToArray() } };
        if (await Act("api/campaign", data) && openPreview) SelectPage(1);
    }
}
