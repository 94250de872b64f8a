/*
 * Holds one value written during measuring and read while placing.
 */
using System.Drawing;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 节点的布局信息：整棵子树需要的大小，由布局类计算
    /// </summary>
    public class LayoutPosiUtil
    {
        public Size TotalNeedsSize { get; set; }
    }
}
