/*
 * Defines the contract every recorder follows: Start with a path, rect, fps and desktop bounds,
 * then UpdateCaptureRect while recording, then Stop.
 */
using System.Windows;

namespace sixScreenRec.App.Recording;

public interface IRecorderBackend
{
    string BackendName { get; }
    bool IsAvailable { get; }
    bool IsRecording { get; }
    bool IsProcessing { get; }
    string CurrentOutputPath { get; }
    string LastError { get; }

    void Start(string outputPath, Rect rect, int fps, Rect desktopBounds);
    void UpdateCaptureRect(Rect rect);
    void Stop();
}
