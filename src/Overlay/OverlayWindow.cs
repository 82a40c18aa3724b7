/*
 * Click-through, topmost, never-activated window over the whole virtual desktop. ApplyState draws
 * the frame's border (red while recording), dims the desktop outside the frame and shows a
 * one-line status when asked. The window asks Windows to keep it out of screen capture.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace sixScreenRec.App.Overlay;

public sealed class OverlayWindow : Window
{
    private const double Edge = 3;

    private readonly Path _dim = new() { Fill = new SolidColorBrush(Color.FromArgb(110, 0, 0, 0)) };
    private readonly Rectangle _border = new() { StrokeThickness = Edge };
    private readonly TextBlock _hud = new()
    {
        Foreground = Brushes.White,
        Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)),
        Padding = new Thickness(4, 1, 4, 1)
    };

    public bool IsExcludedFromCapture { get; private set; }
    public string ExcludeFromCaptureState { get; private set; } = "Not applied yet";

    public OverlayWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        // SystemParameters gives the virtual screen in WPF units already.
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
        Content = new Canvas { Children = { _dim, _border, _hud } };
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        var hwnd = new WindowInteropHelper(this).Handle;
        // WS_EX_TRANSPARENT with WS_EX_LAYERED lets clicks through; WS_EX_TOOLWINDOW keeps it out of Alt+Tab.
        Win32.SetWindowLong(hwnd, Win32.GWL_EXSTYLE, Win32.GetWindowLong(hwnd, Win32.GWL_EXSTYLE)
            | Win32.WS_EX_TRANSPARENT | Win32.WS_EX_LAYERED | Win32.WS_EX_TOOLWINDOW);

        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041))
        {
            ExcludeFromCaptureState = "Not supported on this Windows version";
        }
        else if (Win32.SetWindowDisplayAffinity(hwnd, Win32.WDA_EXCLUDEFROMCAPTURE))
        {
            IsExcludedFromCapture = true;
            ExcludeFromCaptureState = "Excluded";
        }
        else
        {
            ExcludeFromCaptureState = $"Failed (error {Marshal.GetLastWin32Error()})";
        }
    }

    public void ApplyState(OverlayRenderState state)
    {
        // FrameRect is in desktop pixels: scale to WPF units and make it relative to the window.
        var dpi = VisualTreeHelper.GetDpi(this);
        var frame = state.FrameRect;
        frame.Scale(1 / dpi.DpiScaleX, 1 / dpi.DpiScaleY);
        frame.Offset(-Left, -Top);

        // The border sits just outside the frame, so it stays out of the recording even when
        // capture exclusion is unavailable.
        Canvas.SetLeft(_border, frame.X - Edge);
        Canvas.SetTop(_border, frame.Y - Edge);
        _border.Width = frame.Width + 2 * Edge;
        _border.Height = frame.Height + 2 * Edge;
        _border.Stroke = state.IsRecording ? Brushes.Red : Brushes.DeepSkyBlue;

        _dim.Visibility = state.ShowDimmedOutside ? Visibility.Visible : Visibility.Collapsed;
        _dim.Data = new GeometryGroup
        {
            FillRule = FillRule.EvenOdd,
            Children = { new RectangleGeometry(new Rect(0, 0, Width, Height)), new RectangleGeometry(frame) }
        };

        _hud.Visibility = state.ShowHud ? Visibility.Visible : Visibility.Collapsed;
        _hud.Text = $"Zoom {state.ZoomFactor:0.00}x | Follow {(state.IsFollowing ? "ON" : "OFF")}";
        Canvas.SetLeft(_hud, frame.X);
        Canvas.SetTop(_hud, frame.Bottom + 2 * Edge);
    }
}
