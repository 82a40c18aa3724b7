/*
 * Records a fixed screen region to an H.264 MP4 with ffmpeg's gdigrab device. It also holds the
 * ffmpeg process handling that WindowsGraphicsCaptureRecorder reuses with its own input: start,
 * "q" on stdin to stop, waiting in the background while the MP4 is finished, and the last lines
 * of ffmpeg's error output for LastError.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace sixScreenRec.App.Recording;

public class FfmpegRecorder : IRecorderBackend
{
    private Process? _process;
    private Queue<string> _errorLines = new();

    public virtual string BackendName => "FFmpeg (gdigrab)";
    public virtual bool IsAvailable => true;
    public bool IsRecording { get; private set; }
    public bool IsProcessing { get; private set; }
    public string CurrentOutputPath { get; private set; } = string.Empty;
    public string LastError { get; private set; } = string.Empty;

    public void Start(string outputPath, Rect rect, int fps, Rect desktopBounds)
    {
        var region = FitInside(rect, desktopBounds);

        LastError = string.Empty;
        CurrentOutputPath = outputPath;
        // Each run gets its own queue, so a previous run still finishing can't mix its lines in.
        var errorLines = _errorLines = new Queue<string>();
        var startInfo = new ProcessStartInfo(
            "ffmpeg",
            $"-y {BuildInputArguments(region, fps)} -c:v libx264 -pix_fmt yuv420p \"{outputPath}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardError = true
        };

        try
        {
            _process = Process.Start(startInfo)!;
        }
        catch (Win32Exception ex)
        {
            LastError = $"Could not start ffmpeg: {ex.Message}";
            return;
        }

        _process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data == null)
            {
                return;
            }

            lock (errorLines)
            {
                errorLines.Enqueue(e.Data);
                if (errorLines.Count > 5)
                {
                    errorLines.Dequeue();
                }
            }
        };
        _process.BeginErrorReadLine();

        // A bad region or output path makes ffmpeg quit at once.
        if (_process.WaitForExit(500))
        {
            LastError = ExitError(_process, errorLines);
            return;
        }

        IsRecording = true;
    }

    // gdigrab can't move its region while recording, so the region set at Start stays.
    public virtual void UpdateCaptureRect(Rect rect)
    {
    }

    public void Stop()
    {
        if (!IsRecording || _process == null)
        {
            return;
        }

        var process = _process;
        var errorLines = _errorLines;
        IsRecording = false;
        IsProcessing = true;
        WriteInput("q");
        // ffmpeg finishes the MP4 after "q"; waiting off the UI thread keeps the window live.
        Task.Run(() =>
        {
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                LastError = ExitError(process, errorLines);
            }

            process.Dispose();
            IsProcessing = false;
        });
    }

    /// <summary>The ffmpeg arguments that open the capture of region (desktop pixels) at fps.</summary>
    protected virtual string BuildInputArguments(Rect region, int fps)
    {
        // Invariant, so a culture's minus sign can't reach a negative offset.
        return FormattableString.Invariant(
            $"-f gdigrab -framerate {fps} -offset_x {region.X} -offset_y {region.Y} -video_size {region.Width}x{region.Height} -i desktop");
    }

    /// <summary>The rect in whole pixels with even sizes (yuv420p needs them), moved inside bounds.</summary>
    protected static Rect FitInside(Rect rect, Rect bounds)
    {
        var width = (int)Math.Min(rect.Width, bounds.Width) / 2 * 2;
        var height = (int)Math.Min(rect.Height, bounds.Height) / 2 * 2;
        return new Rect(
            (int)Math.Clamp(rect.X, bounds.X, bounds.Right - width),
            (int)Math.Clamp(rect.Y, bounds.Y, bounds.Bottom - height),
            width,
            height);
    }

    /// <summary>Writes text to ffmpeg's stdin, where it reads its interactive keys.</summary>
    protected void WriteInput(string text)
    {
        try
        {
            _process!.StandardInput.Write(text);
            _process.StandardInput.Flush();
        }
        catch (IOException)
        {
            // ffmpeg has already exited; Stop's wait reports its exit code.
        }
    }

    private static string ExitError(Process process, Queue<string> errorLines)
    {
        // The parameterless wait also waits for the last stderr lines to arrive.
        process.WaitForExit();
        lock (errorLines)
        {
            return $"ffmpeg exited with code {process.ExitCode}: {string.Join(Environment.NewLine, errorLines)}";
        }
    }
}
