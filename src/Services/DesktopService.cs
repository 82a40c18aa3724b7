/*
 * Reads the virtual desktop bounds and the cursor position through Windows Forms. It copies the
 * raw pixel values into WPF Rect and Point types without rescaling them.
 */
using System.Windows.Forms;

namespace sixScreenRec.App.Services
{
    //Provides access to desktop properties and the mouse.
    public sealed class DesktopService
    {
        public System.Windows.Rect GetVirtualDesktopBounds()
        {
            // The bounds span every monitor, so X or Y is negative when a screen sits left of or
            // above the primary one.
            var bounds = SystemInformation.VirtualScreen;
            return new System.Windows.Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        public System.Windows.Point GetMousePosition()
        {
            var point = System.Windows.Forms.Cursor.Position;
            return new System.Windows.Point(point.X, point.Y);
        }
    }
}
