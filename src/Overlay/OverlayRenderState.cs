/*
 * What the overlay draws on one tick: the frame rect in desktop pixels, whether a recording is
 * running, whether the frame follows the mouse, the zoom, and the dimming and status switches.
 */
using System.Windows;

namespace sixScreenRec.App.Overlay;

public sealed class OverlayRenderState
{
    public Rect FrameRect { get; init; }
    public bool IsRecording { get; init; }
    public bool IsFollowing { get; init; }
    public double ZoomFactor { get; init; }
    public bool ShowDimmedOutside { get; init; }
    public bool ShowHud { get; init; }
}
