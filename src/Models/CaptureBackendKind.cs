/*
 * Identifies which capture backend is preferred or active in status reporting.
 */
namespace sixScreenRec.App.Models;

public enum CaptureBackendKind
{
    Unknown,
    WindowsGraphicsCapture,
    FfmpegGdiGrab
}
