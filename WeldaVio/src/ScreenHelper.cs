using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WeldaVio
{
    /// <summary>
    /// One monitor: its area in virtual-screen coordinates and its resolution in pixels.
    /// </summary>
    public class MonitorInfo
    {
        public Rectangle MonitorArea { get; set; }
        public int HorizontalResolution { get; set; }
        public int VerticalResolution { get; set; }
    }

    public static class ScreenHelper
    {
        /// <summary>
        /// Gives one entry per screen, in Screen.AllScreens order. Both resolutions come from
        /// Bounds, so they always equal the width and height of the area.
        /// </summary>
        public static List<MonitorInfo> GetMonitorsInfo()
        {
            var monitors = new List<MonitorInfo>();
            foreach (var screen in Screen.AllScreens)
            {
                monitors.Add(new MonitorInfo
                {
                    MonitorArea = screen.Bounds,
                    HorizontalResolution = screen.Bounds.Width,
                    VerticalResolution = screen.Bounds.Height
                });
            }
            return monitors;
        }
    }
}
