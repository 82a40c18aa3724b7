/*
 * Records with ffmpeg's gfxcapture source (Windows Graphics Capture, ffmpeg 8 and later): it
 * captures the whole monitor holding the frame and crops it, scaled back to the starting size.
 * UpdateCaptureRect moves the crop while recording through ffmpeg's interactive commands on stdin.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using sixScreenRec.App.Core;

namespace sixScreenRec.App.Recording;

public sealed class WindowsGraphicsCaptureRecorder : FfmpegRecorder
{
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    // The crop filter's options, in the order CropIn returns their values.
    private static readonly string[] CropKeys = ["w", "h", "x", "y"];

    private Rect _monitor;
    private int[] _sentCrop = [];

    public override string BackendName => "Windows Graphics Capture";
    public override bool IsAvailable { get; } = OperatingSystem.IsWindowsVersionAtLeast(10) && FfmpegHasGfxCapture();

    public override void UpdateCaptureRect(Rect rect)
    {
        var crop = CropIn(rect);
        for (var i = 0; i < crop.Length; i++)
        {
            if (crop[i] != _sentCrop[i])
            {
                // "c" opens a command; "crop -1 x 120" sends it to filters of type crop, now.
                WriteInput($"ccrop -1 {CropKeys[i]} {crop[i]}\n");
            }
        }

        _sentCrop = crop;
    }

    protected override string BuildInputArguments(Rect region, int fps)
    {
        var centre = region.Center();
        var hmonitor = MonitorFromPoint(new System.Drawing.Point((int)centre.X, (int)centre.Y), MONITOR_DEFAULTTONEAREST);
        var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
        GetMonitorInfo(hmonitor, ref info);
        _monitor = new Rect(info.Left, info.Top, info.Right - info.Left, info.Bottom - info.Top);
        _sentCrop = CropIn(region);
        return $"-f lavfi -i gfxcapture=hmonitor={hmonitor}:max_framerate={fps},hwdownload,format=bgra,"
            + $"crop=w={_sentCrop[0]}:h={_sentCrop[1]}:x={_sentCrop[2]}:y={_sentCrop[3]},"
            + $"scale={region.Width}:{region.Height},fps={fps}";
    }

    /// <summary>The rect as even width, height and x, y relative to the monitor, kept inside it.</summary>
    private int[] CropIn(Rect rect)
    {
        var crop = FitInside(rect, _monitor);
        return [(int)crop.Width, (int)crop.Height, (int)(crop.X - _monitor.X), (int)(crop.Y - _monitor.Y)];
    }

    private static bool FfmpegHasGfxCapture()
    {
        try
        {
            var startInfo = new ProcessStartInfo("ffmpeg", "-hide_banner -filters")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using var process = Process.Start(startInfo)!;
            var filters = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return filters.Contains("gfxcapture");
        }
        catch (Win32Exception)
        {
            return false;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MonitorInfo
    {
        public int Size;
        // rcMonitor, then rcWork (unused), then dwFlags, as in Win32's MONITORINFO.
        public int Left, Top, Right, Bottom;
        public int WorkLeft, WorkTop, WorkRight, WorkBottom;
        public int Flags;
    }

    [DllImport("user32.dll")]
    private static extern nint MonitorFromPoint(System.Drawing.Point pt, uint dwFlags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MonitorInfo lpmi);
}
