/*
 * Lays out a mind-map tree in two passes that must run in order. CaculateNodeSizeRecursively
 * measures bottom-up and stores each node's subtree size in LayoutPosiUtil.TotalNeedsSize.
 * LayoutNodeAndSubnodes then places top-down: each node goes to its origin and its children are
 * placed relative to its new Location. Subclasses supply the subtree size, root position and child
 * placement, and share PlaceColumn and GetLineSize, which read the stored sizes. DrawConnetPath
 * walks the same shown subtree to draw parent-child lines, and GetNodeInsertIndexWithMousePosition
 * turns a drag position into a NodeIndex for MMBaseNode.AddChildNode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Business.BusinessModel.Model;
using Business.Enum;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 布局：测量节点和子树的大小、排列节点、画连接线、拖动时求插入位置。
    /// 只处理显示的子树（折叠或拖动时隐藏的子节点不参与）。
    /// </summary>
    public abstract class BaseLayoutHelper
    {
        /// <summary>
        /// 页面边距、父子之间的距离、兄弟之间的距离
        /// </summary>
        protected const int Margin = 36;
        protected const int LevelSpace = 40;
        protected const int SiblingSpace = 16;

        /// <summary>
        /// 子节点排成一列（true）还是一行（false）
        /// </summary>
        protected abstract bool ChildsInColumn { get; }

        /// <summary>
        /// Runs after every shown child has its TotalNeedsSize, so it can combine them through
        /// GetLineSize.
        /// </summary>
        protected abstract Size GetSubtreeSize(MMBaseNode node);

        protected abstract Point GetRootLocation(MMBaseNode root);

        /// <summary>
        /// Runs once node.Location is set; an implementation must call LayoutNodeAndSubnodes for
        /// each shown child or the recursion stops there.
        /// </summary>
        protected abstract void PlaceChilds(MMBaseNode node);

        /// <summary>
        /// 测量子树的每个节点，并记下每个节点的子树需要的大小；width为整棵子树的宽
        /// </summary>
        public void CaculateNodeSizeRecursively(MMBaseNode node, ref int width)
        {
            node.MeasureNodeSize();
            foreach (MMBaseNode child in node.ShownChilds)
            {
                // Each child's reported width is discarded; only this node's own total leaves
                // through width.
                int childWidth = 0;
                CaculateNodeSizeRecursively(child, ref childWidth);
            }
            // Stored after the loop, since GetSubtreeSize reads the children's totals just
            // written.
            node.LayoutPosiUtil.TotalNeedsSize = GetSubtreeSize(node);
            width = node.LayoutPosiUtil.TotalNeedsSize.Width;
        }

        public Size GetTotalNeedsSizeForNode(MMBaseNode node)
        {
            return node.LayoutPosiUtil.TotalNeedsSize;
        }

        /// <summary>
        /// 排列节点及其显示的子树。根节点总是放在页面边距内它的位置上；其他节点放在origin，
        /// 子孙节点相对它排列。b没有用到。
        /// </summary>
        public void LayoutNodeAndSubnodes(MMBaseNode node, Point origin, bool b)
        {
            // The node is positioned before PlaceChilds, which reads its Location.
            node.Location = node.ParentNode == null ? GetRootLocation(node) : origin;
            PlaceChilds(node);
        }

        /// <summary>
        /// 一列或一行子节点的总长（含间距）和最大宽度
        /// </summary>
        protected static Size GetLineSize(IEnumerable<MMBaseNode> nodes, bool column)
        {
            List<Size> sizes = nodes.Select(p => p.LayoutPosiUtil.TotalNeedsSize).ToList();
            if (sizes.Count == 0)
            {
                return Size.Empty;
            }
            // Example, column: totals 100x30 and 80x50 give length 30+50+16=96 and thickness 100,
            // so Size(100, 96).
            int length = sizes.Sum(p => column ? p.Height : p.Width) + SiblingSpace * (sizes.Count - 1);
            int thickness = sizes.Max(p => column ? p.Width : p.Height);
            return column ? new Size(thickness, length) : new Size(length, thickness);
        }

        /// <summary>
        /// 把一列子节点以centerY为中心排在x处；alignRight为true时x是节点右边
        /// </summary>
        protected void PlaceColumn(List<MMBaseNode> childs, int x, int centerY, bool alignRight)
        {
            // Starts half the column length above centerY. Example: centerY 200 and totals 30 and
            // 50 high give length 96, so y starts at 152; a 20-high second child then goes at
            // 198+(50-20)/2=213, centered in its band.
            int y = centerY - GetLineSize(childs, true).Height / 2;
            foreach (MMBaseNode child in childs)
            {
                Size total = child.LayoutPosiUtil.TotalNeedsSize;
                LayoutNodeAndSubnodes(child, new Point(alignRight ? x - child.Width : x, y + (total.Height - child.Height) / 2), false);
                y += total.Height + SiblingSpace;
            }
        }

        #region 连接线
        public void DrawConnetPath(MMBaseNode node, Color lineColor, Graphics g, MMLineType lineType, int offsetX, int offsetY)
        {
            // One pen of width 2 serves the whole recursive walk and is disposed after it.
            using (Pen pen = new Pen(lineColor, 2))
            {
                DrawConnetPath(node, pen, g, lineType, new Size(offsetX, offsetY));
            }
        }

        private void DrawConnetPath(MMBaseNode node, Pen pen, Graphics g, MMLineType lineType, Size offset)
        {
            foreach (MMBaseNode child in node.ShownChilds)
            {
                // The offset shifts page coordinates into the target Graphics' space.
                Point start = GetLineStart(node, child) - offset;
                Point end = GetLineEnd(child) - offset;
                if (lineType == MMLineType.RECT)
                {
                    // Elbow line: for columns it runs horizontally to the midpoint X, then
                    // vertically, then horizontally; for rows the axes swap.
                    g.DrawLines(pen, ChildsInColumn
                        ? new[] { start, new Point((start.X + end.X) / 2, start.Y), new Point((start.X + end.X) / 2, end.Y), end }
                        : new[] { start, new Point(start.X, (start.Y + end.Y) / 2), new Point(end.X, (start.Y + end.Y) / 2), end });
                }
                else
                {
                    // The Bezier uses the elbow's two corners as control points, so it follows the
                    // same shape curved.
                    g.DrawBezier(pen, start,
                        ChildsInColumn ? new Point((start.X + end.X) / 2, start.Y) : new Point(start.X, (start.Y + end.Y) / 2),
                        ChildsInColumn ? new Point((start.X + end.X) / 2, end.Y) : new Point(end.X, (start.Y + end.Y) / 2),
                        end);
                }
                // Only shown children are visited, so folded or hidden subtrees get no lines.
                DrawConnetPath(child, pen, g, lineType, offset);
            }
        }

        protected virtual Point GetLineStart(MMBaseNode parent, MMBaseNode child)
        {
            return parent.GetStartPoint();
        }

        protected virtual Point GetLineEnd(MMBaseNode child)
        {
            return child.GetEndPoint();
        }
        #endregion

        #region 拖动时的插入位置
        /// <summary>
        /// 拖动node时鼠标处（页面坐标）的兄弟位置；鼠标不在兄弟节点所在的行或列上时为null。
        /// 位置按移走node后的兄弟计算；父节点是根节点时还给出node在它那一侧的位置。
        /// </summary>
        public NodeIndex GetNodeInsertIndexWithMousePosition(MMBaseNode node, Point mousePos, Point nodeSourcePos)
        {
            // The root has no siblings to reorder, so dragging it yields no position.
            MMBaseNode parent = node.ParentNode;
            if (parent == null)
            {
                return null;
            }
            // Siblings keep Childs order, so indexes match the list after node is removed.
            List<MMBaseNode> others = parent.Childs.Where(p => p != node).ToList();
            MMNodeDirection side = node.NodeModel.NodeDirection;
            List<MMBaseNode> line = others;
            if (parent.ParentNode == null && SplitsRootChilds)
            {
                // Over the root itself there is no side to choose.
                if (parent.Bounds.Contains(mousePos))
                {
                    return null;
                }
                side = mousePos.X < parent.Left + parent.Width / 2 ? MMNodeDirection.LEFT : MMNodeDirection.RIGHT;
                line = others.Where(p => p.NodeModel.NodeDirection == side).ToList();
            }
            else
            {
                // The band is the cross-axis extent of node's original rectangle and its siblings;
                // for columns only X is checked, for rows only Y.
                Rectangle band = others.Aggregate(new Rectangle(nodeSourcePos, node.Size), (r, p) => Rectangle.Union(r, p.Bounds));
                if (ChildsInColumn ? mousePos.X < band.Left || mousePos.X >= band.Right : mousePos.Y < band.Top || mousePos.Y >= band.Bottom)
                {
                    return null;
                }
            }

            int before = line.Count(p => ChildsInColumn ? p.Top + p.Height / 2 < mousePos.Y : p.Left + p.Width / 2 < mousePos.X);
            // Example: others A, B, C with A and C on the chosen side; a mouse past A's center but
            // not C's gives before=1 and total=IndexOf(C)=2; past both gives 3; an empty side
            // gives others.Count.
            int total = before < line.Count ? others.IndexOf(line[before])
                : line.Count > 0 ? others.IndexOf(line[line.Count - 1]) + 1 : others.Count;
            if (parent.ParentNode != null)
            {
                return new NodeIndex(-1, -1, total);
            }
            // Counts same-side siblings ahead of total, with any non-LEFT direction counting as
            // right. In the example above on the right side, total 2 gives sideIndex 1 (only A).
            int sideIndex = others.Take(total).Count(p => (p.NodeModel.NodeDirection == MMNodeDirection.LEFT) == (side == MMNodeDirection.LEFT));
            return side == MMNodeDirection.LEFT ? new NodeIndex(sideIndex, -1, total) : new NodeIndex(-1, sideIndex, total);
        }

        /// <summary>
        /// 根节点的子节点是否分在左右两侧
        /// </summary>
        protected virtual bool SplitsRootChilds
        {
            get { return false; }
        }
        #endregion
    }
}
