/*
 * What AppController publishes to the main window: recording, follow, zoom, frame and recorder
 * status. Clone copies the backend status too, so StateChanged subscribers never share the live
 * object.
 */
using System.Windows;

namespace sixScreenRec.App.Models;

public sealed class RuntimeState
{
    public bool IsRecording { get; set; }
    public bool IsFollowing { get; set; }
    public bool IsProcessing { get; set; }
    public bool OverlayVisible { get; set; }
    public double ZoomFactor { get; set; } = 1.0;
    public Rect CurrentFrameRect { get; set; }
    public Rect TargetFrameRect { get; set; }
    public string? CurrentOutputPath { get; set; }
    public string? LastError { get; set; }
    public BackendStatus BackendStatus { get; set; } = new();

    public RuntimeState Clone()
    {
        var copy = (RuntimeState)MemberwiseClone();
        copy.BackendStatus = BackendStatus.Clone();
        return copy;
    }
}

public sealed class BackendStatus
{
    public CaptureBackendKind PreferredBackend { get; set; }
    public CaptureBackendKind ActiveBackend { get; set; }
    public string ActiveBackendName { get; set; } = string.Empty;
    public bool DynamicCropSupported { get; set; }
    public bool OverlayExcludedFromCapture { get; set; }
    public string OverlayExclusionState { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;

    public BackendStatus Clone() => (BackendStatus)MemberwiseClone();
}
