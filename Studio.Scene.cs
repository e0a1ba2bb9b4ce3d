/*
 * Lets the user pick scene images for the given item, or for the item selected in episodes, and
 * enforces a count and total size limit. Each image is sent as base64 with a MIME type, together
 * with the item id, to "/api/photos" through Act.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class Studio : Form {

    private enum PlayerGlyph { Play, Pause, Restart, Sound, Fullscreen }

    async Task Scene(Item selected) {
        Item item = selected ?? episodes.SelectedItem as Item;
        if (item == null) return;
        using (var picker = new OpenFileDialog {
               Filter = "Sahne fotoğrafları|*.jpg;*.jpeg;*.png;*.webp",
               Multiselect = true }) {
            if (picker.ShowDialog() != DialogResult.OK) return;
            // Sizes are summed from file metadata before any file is read, so an oversized
            // selection is turned down without loading it.
            if (picker.FileNames.Length > 12 || picker.FileNames.Sum(path => new FileInfo(path).Length) > 17 * 1024 * 1024) {
                status.Text = "En fazla 12 fotoğraf ve toplam 17 MB seç."; return;
            }
            var files = picker.FileNames.Select(path => {
                string ext = Path.GetExtension(path).ToLowerInvariant();
                // ".jpg" becomes "image/jpeg"; other extensions are used without the dot, e.g.
                // ".png" gives "image/png".
                return new Dictionary<string, object>{ {"type","image/"+(ext==".jpg"?"jpeg":ext.Substring(1))}, {"bytes",Convert.ToBase64String(File.ReadAllBytes(path))} };
            }).ToArray();
            await Act("/api/photos", new Dictionary<string, object>{ {"id",item.Id},{"files",files} });
        }
    }
}
