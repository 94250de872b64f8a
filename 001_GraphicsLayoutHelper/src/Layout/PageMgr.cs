/*
 * Reads the primary screen's working area, which excludes the taskbar, anew on every access.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 页面大小
    /// </summary>
    public static class PageMgr
    {
        /// <summary>
        /// 页面的最小大小：能见区域（主屏幕的工作区）的大小
        /// </summary>
        public static Size PageFitSize
        {
            get { return Screen.PrimaryScreen.WorkingArea.Size; }
        }
    }
}
