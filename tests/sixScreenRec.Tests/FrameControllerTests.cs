/*
 * FrameController through its public calls: the glide toward the mouse inside the bounds, soft
 * and hard detach, and zoom clamped and placed around its anchor.
 */
using System.Windows;
using sixScreenRec.App.Core;

namespace sixScreenRec.Tests;

public class FrameControllerTests
{
    private static readonly Rect Desktop = new(0, 0, 1920, 1080);

    /// <summary>
    /// Each test starts following, with the 270x480 frame centred on the desktop at 825,300.
    /// </summary>
    private static FrameController Started()
    {
        var controller = new FrameController();
        controller.Initialize(Desktop, 1f);
        return controller;
    }

    // Five seconds of 60 Hz ticks, long enough for any glide to settle.
    private static void Settle(FrameController controller, Point mouse)
    {
        for (var i = 0; i < 300; i++)
        {
            controller.Tick(TimeSpan.FromSeconds(1.0 / 60), mouse, Desktop);
        }
    }

    [Fact]
    public void Following_GlidesTowardTheMouseAndStaysInsideTheBounds()
    {
        var controller = Started();
        var start = controller.State.CurrentRect.X;

        // One 1/60 s tick covers 1 - e^-(10/60), about 15%, of the 825-pixel gap to 1650, so X
        // lands near 952: moved, but not yet at the edge.
        controller.Tick(TimeSpan.FromSeconds(1.0 / 60), new Point(1900, 1000), Desktop);
        Assert.InRange(controller.State.CurrentRect.X, start + 1, 1649);

        Settle(controller, new Point(1900, 1000));
        // The frame centred on the mouse would cross the corner, so it stops at the edges.
        Assert.Equal(1650, controller.State.CurrentRect.X, 6);
        Assert.Equal(600, controller.State.CurrentRect.Y, 6);
    }

    [Fact]
    public void Glide_IsTheSameAtAnyTickRate()
    {
        var slow = Started();
        var fast = Started();
        var mouse = new Point(1900, 1000);

        // 100 ms leaves e^-1 of the gap; ten 10 ms ticks leave (e^-0.1)^10, the same fraction, so
        // only rounding can differ.
        slow.Tick(TimeSpan.FromMilliseconds(100), mouse, Desktop);
        for (var i = 0; i < 10; i++)
        {
            fast.Tick(TimeSpan.FromMilliseconds(10), mouse, Desktop);
        }

        Assert.Equal(slow.State.CurrentRect.X, fast.State.CurrentRect.X, 6);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Detach_SoftFinishesTheGlide_HardStopsWhereItIs_AttachFollowsAgain(bool soft)
    {
        var controller = Started();
        controller.Tick(TimeSpan.FromSeconds(1.0 / 60), new Point(1900, 1000), Desktop);
        var atDetach = controller.State.CurrentRect;

        // Soft keeps the target at 1650 from the first tick; hard makes the current rect the
        // target. Until attach, the 0,0 mouse is ignored.
        controller.Detach(soft);
        Settle(controller, new Point(0, 0));

        Assert.False(controller.State.IsFollowing);
        Assert.Equal(soft ? 1650 : atDetach.X, controller.State.CurrentRect.X, 6);

        controller.AttachToMouse(new Point(0, 0));
        Settle(controller, new Point(0, 0));
        // Centred on 0,0 the frame would start at -135, so it is held at the left edge.
        Assert.Equal(0, controller.State.CurrentRect.X, 6);
    }

    [Theory]
    [InlineData(10f, 4)]
    [InlineData(-10f, 0.5)]
    public void ApplyZoom_ClampsAndResizesAroundTheAnchor(float delta, double zoom)
    {
        var controller = Started();
        var anchor = new Point(900, 500);

        // 1 + 10 clamps to 4, giving 67.5x120 at 866.25,440; 1 - 10 clamps to 0.5, giving 540x960
        // at 630,20. Both fit inside, so the centre is exactly the anchor.
        controller.ApplyZoom(delta, anchor, Desktop);

        var rect = controller.State.CurrentRect;
        Assert.Equal(zoom, controller.State.ZoomFactor);
        Assert.Equal(270 / zoom, rect.Width);
        Assert.Equal(480 / zoom, rect.Height);
        Assert.Equal(anchor, rect.Center());
        // Zoom places the frame at once, so current and target match without a tick.
        Assert.Equal(rect, controller.State.TargetRect);
    }
}
