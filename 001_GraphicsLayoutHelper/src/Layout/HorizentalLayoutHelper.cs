/*
 * Horizontal layout: each node's shown children form one column LevelSpace to its right,
 * vertically centered on the node, and a subtree is as tall as the larger of node and column. The
 * root sits at the left margin, vertically centered in its subtree height.
 */
using System;
using System.Drawing;
using System.Linq;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 横向布局：子节点在父节点右方排成一列，父节点居中
    /// </summary>
    public class HorizentalLayoutHelper : BaseLayoutHelper
    {
        protected override bool ChildsInColumn
        {
            get { return true; }
        }

        protected override Size GetSubtreeSize(MMBaseNode node)
        {
            Size line = GetLineSize(node.ShownChilds, true);
            if (line.IsEmpty)
            {
                return node.Size;
            }
            return new Size(node.Width + LevelSpace + line.Width, Math.Max(node.Height, line.Height));
        }

        protected override Point GetRootLocation(MMBaseNode root)
        {
            return new Point(Margin, Margin + (root.LayoutPosiUtil.TotalNeedsSize.Height - root.Height) / 2);
        }

        protected override void PlaceChilds(MMBaseNode node)
        {
            PlaceColumn(node.ShownChilds.ToList(), node.Right + LevelSpace, node.Top + node.Height / 2, false);
        }
    }
}
