/*
 * Identifies which capture backend is preferred or active in status reporting.
 */
using System.Windows;

namespace sixScreenRec.App.Models;

public enum CaptureBackendKind
{
    Unknown,
    WindowsGraphicsCapture,
    FfmpegGdiGrab
}
