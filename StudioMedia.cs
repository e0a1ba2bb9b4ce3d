using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

/// <summary>
/// The studio's social-media front: it holds the connection that the engine reports, builds a
/// video's text for a platform from that video's own row, and publishes through the engine.
/// </summary>
internal static class StudioMedia
{
    /// <summary>
    /// Sends one request (path, data, file) to the engine and returns its result, throwing the
    /// engine's error; the studio hands it in when it starts the engine.
    /// </summary>
    internal static Func<string, Dictionary<string, object>, string, Dictionary<string, object>> engine;
    static Dictionary<string, object> connection;

    internal sealed class Upload { public string Url; }

    // A held connection is kept; while there is none, or it was not connected, the engine is asked.
    static Dictionary<string, object> Connection
    {
        get
        {
            if (connection == null || !Equals(connection["connected"], true)) connection = engine("api/media", null, null);
            return connection;
        }
    }

    internal static string token { get { return Convert.ToString(Connection["token"]); } }

    internal static bool connected() { return Equals(Connection["connected"], true); }

    internal static void clear() { connection = null; }

    /// <summary>
    /// The title, the description and the tags as hashtags, each part on its own paragraph; on
    /// YouTube the title is its own field, so it is left out there.
    /// </summary>
    internal static string text(string id, string platform)
    {
        var rows = (IEnumerable)engine("api/state", null, null)["rows"];
        var row = rows.Cast<Dictionary<string, object>>().FirstOrDefault(candidate => Convert.ToString(candidate["id"]) == id);
        if (row == null) throw new InvalidOperationException("Video bulunamadı: " + id);
        var tags = ((IEnumerable)row["tags"]).Cast<object>().Select(tag => "#" + Convert.ToString(tag).Replace(" ", ""));
        var parts = new[] { platform == "youtube" ? "" : Convert.ToString(row["title"]), Convert.ToString(row["description"]), string.Join(" ", tags) };
        return string.Join("\n\n", parts.Where(part => part.Length > 0));
    }

    // The thumbnail goes to the engine as a PNG file beside the text; the engine answers with the
    // video's address.
    internal static Upload publish(string id, string platform, string text, Image image, string lang)
    {
        string file = Path.Combine(Path.GetTempPath(), "studio-" + Guid.NewGuid().ToString("N") + ".png");
        image.Save(file, ImageFormat.Png);
        try
        {
            var data = new Dictionary<string, object> { { "id", id }, { "platform", platform }, { "text", text }, { "lang", lang } };
            return new Upload { Url = Convert.ToString(engine("api/media/publish", data, file)["url"]) };
        }
        finally { File.Delete(file); }
    }
}
