using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

internal sealed partial class Studio
{
    /// <summary>
    /// Draws a video's publish thumbnail: its cached frame, scaled to fit, under its title, or the
    /// title on a plain background while no frame is cached.
    /// </summary>
    static class StudioPreviewDrawer
    {
        internal static void Draw(Graphics graphics, int videoWidth, int videoHeight, string title, string id, int width, int height)
        {
            graphics.Clear(Canvas);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            byte[] frame = videoThumbnails.Where(pair => pair.Key.StartsWith(id + ":", StringComparison.Ordinal) && pair.Value != null).Select(pair => pair.Value).LastOrDefault();
            if (frame != null)
                using (var stream = new MemoryStream(frame))
                using (var image = Image.FromStream(stream))
                {
                    // The cached frame is padded to a square; the video's own size tells which
                    // centred part is picture. An unknown size takes the whole frame.
                    float aspect = videoWidth > 0 && videoHeight > 0 ? (float)videoWidth / videoHeight : (float)image.Width / image.Height;
                    float sourceWidth = Math.Min(image.Width, image.Height * aspect), sourceHeight = sourceWidth / aspect;
                    float scale = Math.Min(width / sourceWidth, height / sourceHeight);
                    var target = new RectangleF((width - sourceWidth * scale) / 2, (height - sourceHeight * scale) / 2, sourceWidth * scale, sourceHeight * scale);
                    graphics.DrawImage(image, target, new RectangleF((image.Width - sourceWidth) / 2, (image.Height - sourceHeight) / 2, sourceWidth, sourceHeight), GraphicsUnit.Pixel);
                }
            // The title sits on a dark band over the lower third.
            var band = new RectangleF(0, height * 2 / 3f, width, height / 3f);
            using (var shade = new SolidBrush(Color.FromArgb(170, 0, 0, 0))) graphics.FillRectangle(shade, band);
            using (var font = new Font("Segoe UI", height / 14f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord })
            using (var ink = new SolidBrush(Ink))
                graphics.DrawString(title, font, ink, RectangleF.Inflate(band, -width / 20f, 0), format);
        }
    }
}
