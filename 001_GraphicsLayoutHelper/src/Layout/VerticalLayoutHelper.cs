/*
 * Vertical layout: shown children form one row LevelSpace below the node, and the row is centered
 * under it. Each child is centered in its own subtree width, and the children's tops are aligned.
 */
using System;
using System.Drawing;
using System.Linq;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 纵向布局：子节点在父节点下方排成一行，父节点居中
    /// </summary>
    public class VerticalLayoutHelper : BaseLayoutHelper
    {
        protected override bool ChildsInColumn
        {
            get { return false; }
        }

        protected override Size GetSubtreeSize(MMBaseNode node)
        {
            Size line = GetLineSize(node.ShownChilds, false);
            if (line.IsEmpty)
            {
                return node.Size;
            }
            return new Size(Math.Max(node.Width, line.Width), node.Height + LevelSpace + line.Height);
        }

        protected override Point GetRootLocation(MMBaseNode root)
        {
            return new Point(Margin + (root.LayoutPosiUtil.TotalNeedsSize.Width - root.Width) / 2, Margin);
        }

        protected override void PlaceChilds(MMBaseNode node)
        {
            // Example: node center x 300 and row totals 100 and 60 (row 176) start x at 212; a
            // 40-wide first child sits at 242, then x moves to 328.
            int x = node.Left + node.Width / 2 - GetLineSize(node.ShownChilds, false).Width / 2;
            int y = node.Bottom + LevelSpace;
            foreach (MMBaseNode child in node.ShownChilds.ToList())
            {
                Size total = child.LayoutPosiUtil.TotalNeedsSize;
                LayoutNodeAndSubnodes(child, new Point(x + (total.Width - child.Width) / 2, y), false);
                x += total.Width + SiblingSpace;
            }
        }
    }
}
