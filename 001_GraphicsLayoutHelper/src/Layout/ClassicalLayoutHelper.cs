/*
 * Classical layout: the root's children split by NodeDirection into a left column, placed
 * right-aligned, and a right column, both centered on the root. SetDirection gives a whole branch
 * one direction, so a non-root node fills only one side and its subtree grows away from the root.
 * Lines join the node edges that face each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Business.Enum;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 经典布局：根节点的LeftChilds在它左方、RightChilds在它右方各排成一列；
    /// 左侧的子树向左展开，右侧的向右展开
    /// </summary>
    public class ClassicalLayoutHelper : BaseLayoutHelper
    {
        protected override bool ChildsInColumn
        {
            get { return true; }
        }

        protected override bool SplitsRootChilds
        {
            get { return true; }
        }

        protected override Size GetSubtreeSize(MMBaseNode node)
        {
            Size left = GetLineSize(ShownSide(node, true), true);
            Size right = GetLineSize(ShownSide(node, false), true);
            // Example: a 100x40 node with a 120x96 left column and no right side is 100+160+0=260
            // wide and 96 high.
            int width = node.Width + SideWidth(left) + SideWidth(right);
            return new Size(width, Math.Max(node.Height, Math.Max(left.Height, right.Height)));
        }

        protected override Point GetRootLocation(MMBaseNode root)
        {
            // Shifting right by the left side's width keeps the left columns inside the margin.
            int left = SideWidth(GetLineSize(ShownSide(root, true), true));
            return new Point(Margin + left, Margin + (root.LayoutPosiUtil.TotalNeedsSize.Height - root.Height) / 2);
        }

        protected override void PlaceChilds(MMBaseNode node)
        {
            int centerY = node.Top + node.Height / 2;
            PlaceColumn(ShownSide(node, true), node.Left - LevelSpace, centerY, true);
            PlaceColumn(ShownSide(node, false), node.Right + LevelSpace, centerY, false);
        }

        /// <summary>
        /// 线从父节点朝向子节点的一边的中点，连到子节点朝向父节点的内容边的中点
        /// </summary>
        protected override Point GetLineStart(MMBaseNode parent, MMBaseNode child)
        {
            int y = parent.GetContentY() + parent.GetContentHeight() / 2;
            // x is the parent's full edge on the child's side, outside any expand strip.
            return new Point(IsLeft(child) ? parent.Left : parent.Right, y);
        }

        protected override Point GetLineEnd(MMBaseNode child)
        {
            // Left children are reached at their content's right edge, right children at its left
            // edge.
            int x = IsLeft(child) ? child.GetContentX() + child.GetContentWidth() : child.GetContentX();
            return new Point(x, child.GetContentY() + child.GetContentHeight() / 2);
        }

        private static bool IsLeft(MMBaseNode node)
        {
            return node.NodeModel.NodeDirection == MMNodeDirection.LEFT;
        }

        /// <summary>
        /// 显示的在左侧（或右侧）的子节点：根节点按左右两侧，其他节点整棵子树在同一侧
        /// </summary>
        private static List<MMBaseNode> ShownSide(MMBaseNode node, bool left)
        {
            return node.ShownChilds.Where(p => IsLeft(p) == left).ToList();
        }

        private static int SideWidth(Size side)
        {
            // An empty side adds nothing; otherwise it adds its width plus the level gap.
            return side.IsEmpty ? 0 : side.Width + LevelSpace;
        }
    }
}
