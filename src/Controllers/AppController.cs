/*
 * Runs the recorder's control loop. The constructor picks the Windows capture recorder if it
 * reports itself available, otherwise the FFmpeg recorder, and wires hotkey events to frame and
 * recording actions. InitializeAsync sizes the frame, shows the overlay and fills in backend
 * status before starting input and the tick loop. Each tick moves the frame with the mouse, passes
 * the new rect to the recorder while recording, redraws the overlay and publishes state. Setting
 * changes are also written back into the shared AppSettings object.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;
using sixScreenRec.App.Core;
using sixScreenRec.App.Input;
using sixScreenRec.App.Models;
using sixScreenRec.App.Overlay;
using sixScreenRec.App.Recording;
using sixScreenRec.App.Services;
using sixScreenRec.App.Storage;

namespace sixScreenRec.App.Controllers;

public sealed class AppController
{
    /// <summary>
    /// Smallest width or height SetFrameSize accepts: 9.5 by 300 is ignored, while 10 by 10 is
    /// taken.
    /// </summary>
    private const double MinFrameSize = 10;

    private readonly FrameController _frameController;
    private readonly TickLoopService _tickLoop;
    private readonly DesktopService _desktopService;
    private readonly GlobalInputManager _inputManager;
    private readonly OverlayWindow _overlayWindow;
    /// <summary>
    /// Set once in the constructor to one of the two recorders below, and every start, stop, rect
    /// update and status read goes through it.
    /// </summary>
    private readonly IRecorderBackend _recorder;
    private readonly WindowsGraphicsCaptureRecorder _wgcRecorder;
    private readonly FfmpegRecorder _ffmpegRecorder;
    private readonly AppSettings _settings;
    private int _recordingFps;
    private string _outputDirectory;

    /// <summary>
    /// Raised from PublishState, which runs on every tick, so handlers run at tick rate as well as
    /// after each user action.
    /// </summary>
    public event EventHandler<RuntimeState>? StateChanged;
    public RuntimeState RuntimeState { get; } = new();

    public AppController(AppSettings settings)
    {
        _settings = settings;
        // Zero or negative fps falls back to 60.
        _recordingFps = settings.Fps <= 0 ? 60 : settings.Fps;
        // A blank setting records under a sixScreenRec folder in the user's Videos folder.
        _outputDirectory = string.IsNullOrWhiteSpace(settings.OutputDirectory)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "sixScreenRec")
            : settings.OutputDirectory;
        _desktopService = new DesktopService();
        _frameController = new FrameController();
        _tickLoop = new TickLoopService();
        _inputManager = new GlobalInputManager();
        _overlayWindow = new OverlayWindow();
        _wgcRecorder = new WindowsGraphicsCaptureRecorder();
        _ffmpegRecorder = new FfmpegRecorder();
        _recorder = _wgcRecorder.IsAvailable ? _wgcRecorder : _ffmpegRecorder;

        _tickLoop.Tick += TickLoop_Tick;
        _inputManager.SoftAttachRequested += (_, _) => AttachToMouse();
        _inputManager.DetachRequested += (_, _) => DetachFrame();
        _inputManager.RecordToggleRequested += async (_, _) => await ToggleRecordingAsync();
        _inputManager.ZoomRequested += (_, delta) => ApplyZoom(delta);
    }

    public Task InitializeAsync()
    {
        Directory.CreateDirectory(_outputDirectory);

        var desktopBounds = _desktopService.GetVirtualDesktopBounds();
        // A zoom of zero or below is treated as 1.
        var zoom = _settings.ZoomFactor <= 0 ? 1f : _settings.ZoomFactor;
        _frameController.BaseWidth = _settings.BaseWidth;
        _frameController.BaseHeight = _settings.BaseHeight;
        _frameController.Initialize(desktopBounds, zoom);

        _overlayWindow.Show();
        // Preferred is always Windows capture, and Active and Notes show whether the fallback was
        // taken.
        RuntimeState.BackendStatus.PreferredBackend = CaptureBackendKind.WindowsGraphicsCapture;
        RuntimeState.BackendStatus.ActiveBackend = _recorder is WindowsGraphicsCaptureRecorder
            ? CaptureBackendKind.WindowsGraphicsCapture
            : CaptureBackendKind.FfmpegGdiGrab;
        RuntimeState.BackendStatus.ActiveBackendName = _recorder.BackendName;
        RuntimeState.BackendStatus.DynamicCropSupported = _recorder is WindowsGraphicsCaptureRecorder;
        RuntimeState.BackendStatus.OverlayExcludedFromCapture = _overlayWindow.IsExcludedFromCapture;
        RuntimeState.BackendStatus.OverlayExclusionState = _overlayWindow.ExcludeFromCaptureState;
        RuntimeState.BackendStatus.Notes = _recorder is WindowsGraphicsCaptureRecorder
            ? "Using the dynamic Windows capture path."
            : "Running on FFmpeg fallback. Overlay status texts are kept out of the overlay window.";
        // ApplyOverlay runs before PublishState so the published OverlayVisible matches the window
        // just shown.
        ApplyOverlay();
        PublishState();

        // Input and ticks start last, so no hotkey or tick reaches the frame controller before it
        // is initialized.
        _inputManager.Start();
        _tickLoop.Start();
        return Task.CompletedTask;
    }

    public Task ShutdownAsync()
    {
        // Tick and input sources stop before the recorder, and a running recording is stopped
        // before the overlay closes.
        _tickLoop.Stop();
        _inputManager.Stop();
        if (_recorder.IsRecording)
        {
            _recorder.Stop();
        }

        _overlayWindow.Close();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Blank paths are ignored. The new folder applies to the next recording, because the output
    /// path is built only when recording starts.
    /// </summary>
    public void SetOutputDirectory(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        _outputDirectory = path;
        _settings.OutputDirectory = path;
        Directory.CreateDirectory(_outputDirectory);
        PublishState();
    }

    /// <summary>
    /// Non-positive values are ignored, and a recording already running keeps the fps it was
    /// started with.
    /// </summary>
    public void SetRecordingFps(int fps)
    {
        if (fps <= 0)
        {
            return;
        }

        _recordingFps = fps;
        _settings.Fps = fps;
        PublishState();
    }

    public void SetFrameSize(double width, double height)
    {
        if (width < MinFrameSize || height < MinFrameSize)
        {
            return;
        }

        _settings.BaseWidth = width;
        _settings.BaseHeight = height;
        _frameController.BaseWidth = width;
        _frameController.BaseHeight = height;

        // Recenters on the mouse while following, otherwise on the current frame's centre, so a
        // detached frame grows or shrinks in place.
        var desktopBounds = _desktopService.GetVirtualDesktopBounds();
        var anchor = _frameController.State.IsFollowing
            ? _desktopService.GetMousePosition()
            : _frameController.State.CurrentRect.Center();
        _frameController.RecenterToPoint(anchor, desktopBounds);

        ApplyOverlay();
        PublishState();
    }

    public void ToggleOverlay()
    {
        // Branches on RuntimeState.OverlayVisible, which ApplyOverlay keeps in step with the
        // window's IsVisible.
        if (RuntimeState.OverlayVisible)
        {
            _overlayWindow.Hide();
            RuntimeState.OverlayVisible = false;
        }
        else
        {
            _overlayWindow.Show();
            RuntimeState.OverlayVisible = true;
            ApplyOverlay();
        }

        PublishState();
    }

    public void AttachToMouse()
    {
        _frameController.AttachToMouse(_desktopService.GetMousePosition());
        PublishState();
    }

    public void DetachFrame()
    {
        _frameController.Detach(_settings.SoftDetachEnabled);
        PublishState();
    }

    public void RecenterToMouse()
    {
        var desktopBounds = _desktopService.GetVirtualDesktopBounds();
        var mouse = _desktopService.GetMousePosition();
        _frameController.RecenterToPoint(mouse, desktopBounds);
        PublishState();
    }

    public void ApplyZoom(float delta)
    {
        // Zoom anchors on the cursor while following and on the frame centre when detached.
        var anchor = _frameController.State.IsFollowing
            ? _desktopService.GetMousePosition()
            : _frameController.State.CurrentRect.Center();

        _frameController.ApplyZoom(delta, anchor, _desktopService.GetVirtualDesktopBounds());
        ApplyOverlay();
        PublishState();
    }

    public async Task ToggleRecordingAsync()
    {
        if (_recorder.IsRecording)
        {
            _recorder.Stop();
            RuntimeState.IsRecording = false;
            // On stop, the reported path is whatever the recorder returns, not the one built here.
            RuntimeState.CurrentOutputPath = _recorder.CurrentOutputPath;
        }
        else
        {
            var outputPath = BuildOutputPath();
            // The recorder starts with the frame rect of this moment, and later moves reach it
            // through UpdateCaptureRect on each tick.
            var currentRect = _frameController.State.CurrentRect;
            _recorder.Start(outputPath, currentRect, _recordingFps, _desktopService.GetVirtualDesktopBounds());
            RuntimeState.IsRecording = _recorder.IsRecording;
            RuntimeState.CurrentOutputPath = outputPath;
        }

        ApplyOverlay();
        PublishState();
        await Task.CompletedTask;
    }

    private string BuildOutputPath()
    {
        Directory.CreateDirectory(_outputDirectory);
        // Names have one-second resolution in local time, so two recordings started in the same
        // second get the same path.
        return Path.Combine(_outputDirectory, $"sixScreenRec_{DateTime.Now:yyyyMMdd_HHmmss}.mp4");
    }

    private void TickLoop_Tick(object? sender, TimeSpan delta)
    {
        var desktopBounds = _desktopService.GetVirtualDesktopBounds();
        var mouse = _desktopService.GetMousePosition();
        _frameController.Tick(delta, mouse, desktopBounds);

        // Rect updates go to the recorder only while it is recording, so between recordings only
        // the overlay follows the frame.
        if (_recorder.IsRecording)
        {
            _recorder.UpdateCaptureRect(_frameController.State.CurrentRect);
        }

        ApplyOverlay();
        PublishState();
    }

    private void ApplyOverlay()
    {
        // ShowHud is always false here, and status reaches the interface through StateChanged
        // instead.
        var renderState = new OverlayRenderState
        {
            FrameRect = _frameController.State.CurrentRect,
            IsRecording = RuntimeState.IsRecording,
            IsFollowing = _frameController.State.IsFollowing,
            ZoomFactor = _frameController.State.ZoomFactor,
            ShowDimmedOutside = _settings.ShowDimmedOutside,
            ShowHud = false
        };

        _overlayWindow.ApplyState(renderState);
        RuntimeState.OverlayVisible = _overlayWindow.IsVisible;
    }

    private void PublishState()
    {
        RuntimeState.IsFollowing = _frameController.State.IsFollowing;
        RuntimeState.ZoomFactor = _frameController.State.ZoomFactor;
        RuntimeState.CurrentFrameRect = _frameController.State.CurrentRect;
        RuntimeState.TargetFrameRect = _frameController.State.TargetRect;
        // The processing flag and last error are read from the recorder on every publish, so they
        // update even without user action.
        RuntimeState.IsProcessing = _recorder.IsProcessing;
        RuntimeState.LastError = _recorder.LastError;
        // Subscribers get the result of Clone, while the RuntimeState property exposes the live
        // object.
        StateChanged?.Invoke(this, RuntimeState.Clone());
    }
}
