/*
 * Stand-in for WPF's System.Windows.Rect and System.Windows.Point, for the tests alone: WPF's
 * WindowsBase can't load on Linux. Only the members the non-UI source files call, behaving as
 * WPF's do (a negative width or height is refused).
 */
namespace System.Windows;

public struct Point
{
    public Point(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }
}

public struct Rect
{
    public Rect(double x, double y, double width, double height)
    {
        if (width < 0 || height < 0)
        {
            throw new ArgumentException("Width and Height must be non-negative.");
        }

        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Left => X;
    public double Top => Y;
    public double Right => X + Width;
    public double Bottom => Y + Height;
}
