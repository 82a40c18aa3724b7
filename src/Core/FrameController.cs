/*
 * Moves the capture frame: a BaseWidth x BaseHeight rect divided by the zoom, kept inside the
 * desktop bounds. While following it glides toward the mouse; a soft detach lets it finish that
 * glide, a hard detach stops it where it is. Recenter and zoom place it at once.
 */
using System.Windows;

namespace sixScreenRec.App.Core;

public sealed class FrameState
{
    public bool IsFollowing { get; set; }
    // Sane before Initialize, because MainWindow publishes state before InitializeAsync runs.
    public Rect CurrentRect { get; set; } = new(0, 0, 270, 480);
    public Rect TargetRect { get; set; } = new(0, 0, 270, 480);
    public double ZoomFactor { get; set; } = 1.0;
}

public sealed class FrameController
{
    private const double MinZoom = 0.5;
    private const double MaxZoom = 4;
    // Glide rate per second: the frame covers 1 - e^-1 (63%) of the gap every 100 ms.
    private const double GlideRate = 10;

    public double BaseWidth { get; set; } = 270;
    public double BaseHeight { get; set; } = 480;
    public FrameState State { get; } = new();

    public void Initialize(Rect desktopBounds, float zoom)
    {
        State.ZoomFactor = Math.Clamp(zoom, MinZoom, MaxZoom);
        RecenterToPoint(desktopBounds.Center(), desktopBounds);
        State.IsFollowing = true;
    }

    public void Tick(TimeSpan delta, Point mouse, Rect desktopBounds)
    {
        if (State.IsFollowing)
        {
            State.TargetRect = FrameAt(mouse, desktopBounds);
        }

        // Exponential smoothing from the elapsed time, so the glide is the same at any tick rate.
        var t = 1 - Math.Exp(-delta.TotalSeconds * GlideRate);
        var from = State.CurrentRect;
        var to = State.TargetRect;
        State.CurrentRect = new Rect(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t, to.Width, to.Height);
    }

    /// <summary>
    /// The next Tick aims the frame at the mouse inside the bounds; it glides from where it is.
    /// </summary>
    public void AttachToMouse(Point mouse)
    {
        State.IsFollowing = true;
    }

    public void Detach(bool soft)
    {
        State.IsFollowing = false;
        if (!soft)
        {
            State.TargetRect = State.CurrentRect;
        }
    }

    public void RecenterToPoint(Point point, Rect desktopBounds)
    {
        State.CurrentRect = State.TargetRect = FrameAt(point, desktopBounds);
    }

    public void ApplyZoom(float delta, Point anchor, Rect desktopBounds)
    {
        State.ZoomFactor = Math.Clamp(State.ZoomFactor + delta, MinZoom, MaxZoom);
        RecenterToPoint(anchor, desktopBounds);
    }

    private Rect FrameAt(Point center, Rect bounds)
    {
        var width = BaseWidth / State.ZoomFactor;
        var height = BaseHeight / State.ZoomFactor;
        // Min then Max, so a frame bigger than the bounds sits at their top-left.
        var x = Math.Max(bounds.Left, Math.Min(center.X - width / 2, bounds.Right - width));
        var y = Math.Max(bounds.Top, Math.Min(center.Y - height / 2, bounds.Bottom - height));
        return new Rect(x, y, width, height);
    }
}

public static class RectExtensions
{
    public static Point Center(this Rect rect) => new(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
}
