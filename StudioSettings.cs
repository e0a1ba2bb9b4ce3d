internal sealed partial class Studio
{
    // Bundled tools whose folder Setting returns.
    enum StudioSettings { Ffmpeg }
}
