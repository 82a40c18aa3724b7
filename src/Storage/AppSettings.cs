/*
 * Per-user settings stored as JSON. The initializers are the defaults: 60 FPS, zoom 1.0 and a
 * 270×480 frame, which is a 9:16 portrait ratio.
 */
namespace sixScreenRec.App.Storage
{
    public sealed class AppSettings
    {
        public bool ShowHud { get; set; }
        public bool CaptureMicrophone { get; set; }
        public bool CaptureSystemAudio { get; set; }

        public bool SoftDetachEnabled { get; set; } = true;
        public bool ShowDimmedOutside { get; set; } = true;
        public int Fps { get; set; } = 60;
        public float ZoomFactor { get; set; } = 1.0f;
        public double BaseWidth { get; set; } = 270;
        public double BaseHeight { get; set; } = 480;
        public string OutputDirectory { get; set; } = string.Empty;
    }
}
