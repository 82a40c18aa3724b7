using System.Diagnostics;
using System.Windows;
using sixScreenRec.App.Recording;

// PATH is process-wide, and other tests start programs through it (python3), so no test runs
// alongside these PATH changes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sixScreenRec.Tests;

// Records through FfmpegRecorder with stubs/ first on PATH: stubs/ffmpeg swaps gdigrab for a test
// pattern of the same size and runs the real ffmpeg.
public sealed class FfmpegRecorderTests : IDisposable
{
    private readonly string? _path = Environment.GetEnvironmentVariable("PATH");

    public void Dispose() => Environment.SetEnvironmentVariable("PATH", _path);

    [Fact]
    public void RecordingIsFinishedAsMp4OfEvenRegionInsideDesktop()
    {
        Environment.SetEnvironmentVariable("PATH", RepoPaths.Stubs + Path.PathSeparator + _path);
        var output = Path.Combine(Directory.CreateTempSubdirectory().FullName, "clip.mp4");
        var recorder = new FfmpegRecorder();

        // 701x151 reaches past the 641-wide desktop: kept inside, then even (as libx264 would
        // make it anyway), 640x150.
        recorder.Start(output, new Rect(-50, 10, 701, 151), 30, new Rect(0, 0, 641, 481));
        Assert.True(recorder.IsRecording, recorder.LastError);
        Thread.Sleep(1500);
        recorder.Stop();

        Assert.False(recorder.IsRecording);
        Assert.True(recorder.IsProcessing);
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (recorder.IsProcessing && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(50);
        }

        Assert.False(recorder.IsProcessing);
        Assert.Equal(string.Empty, recorder.LastError);
        Assert.Equal(output, recorder.CurrentOutputPath);
        var probe = Process.Start(new ProcessStartInfo("ffprobe")
        {
            ArgumentList = { "-v", "error", "-show_entries", "stream=width,height", "-of", "csv=s=x:p=0", output },
            RedirectStandardOutput = true
        })!;
        Assert.Equal("640x150", probe.StandardOutput.ReadToEnd().Trim());
    }

    [Theory]
    [InlineData(false)] // no ffmpeg on PATH: it can't start
    [InlineData(true)] // output folder missing: ffmpeg quits at once
    public void FailedStartLeavesNotRecordingWithError(bool ffmpegOnPath)
    {
        Environment.SetEnvironmentVariable("PATH", ffmpegOnPath ? RepoPaths.Stubs : AppContext.BaseDirectory);
        var recorder = new FfmpegRecorder();

        recorder.Start("/nonexistent/dir/clip.mp4", new Rect(0, 0, 200, 150), 30, new Rect(0, 0, 640, 480));

        Assert.False(recorder.IsRecording);
        Assert.NotEqual(string.Empty, recorder.LastError);
    }
}
