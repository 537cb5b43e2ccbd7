using System.Drawing;

namespace WeldaVio.TaskbarIcon
{
    /// <summary>
    /// The program's icon in the notification area, with the menu of the main window. The
    /// program's art is not in the repository, so the icon is blank.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public TaskbarIcon()
        {
            using (var bitmap = new Bitmap(16, 16))
                Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
            ToolTipText = "WeldaVio";
        }
    }
}
