/*
 * A node of the formula layout tree. It keeps a parent link, children in source order, its LaTeX
 * span, and the geometry that BoxLayout writes. Children must be attached through Add so that
 * Parent is set, because AcceptCaret, CanBreakLine, GetContentBox and the placeholder searches all
 * walk the Parent and Children links.
 */
using System.Collections.Generic;
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// 公式排版树中的一个盒子。坐标都在整个公式的坐标系中，y向下增大：
    /// X是左边，X + Width是右边，BaseLine是基线，Ascent、Descent是基线上下的高度。
    /// </summary>
    public class Box
    {
        public Box(BoxType boxType, SourceSpan source)
        {
            BoxType = boxType;
            Source = source;
            // Text starts as an empty string rather than null, so width and Length checks can read
            // it; TextWidth gives an empty text a width of 0.
            Text = "";
        }

        public Box Parent { get; private set; }

        /// <summary>
        /// 子盒子，按源码（从左到右）的顺序
        /// </summary>
        public List<Box> Children { get; } = new List<Box>();

        /// <summary>
        /// 这个盒子来自的LaTeX文本段。参数和组的Row包含它的花括号。
        /// </summary>
        public SourceSpan Source { get; internal set; }

        public BoxType BoxType { get; }

        /// <summary>
        /// 字符和符号要画的文字
        /// </summary>
        public string Text { get; internal set; }

        public double X { get; internal set; }

        public double Width { get; internal set; }

        /// <summary>
        /// 盒子及其所有子盒子画出来的宽度（最右边到X）
        /// </summary>
        public double ActualWidth { get; internal set; }

        public double BaseLine { get; internal set; }

        public double Ascent { get; internal set; }

        public double Descent { get; internal set; }

        /// <summary>
        /// 这个盒子的字号（上下标更小）
        /// </summary>
        public double FontSize { get; internal set; }

        /// <summary>
        /// 光标能否停在它的左右两边：行、组和叠放盒子不行，大运算符本身的符号也不行。
        /// </summary>
        public bool AcceptCaret
        {
            // For example, the sum sign inside a StackBox is a Symbol whose parent is the
            // StackBox, so the caret cannot rest beside it.
            get { return BoxType != BoxType.Row && BoxType != BoxType.Stack && !(Parent is StackBox && BoxType == BoxType.Symbol); }
        }

        /// <summary>
        /// 是否是一个结构（分式、根式、上下标、重音、大运算符、括号、矩阵）
        /// </summary>
        internal bool IsStructure
        {
            // Relies on the enum order: BigOperator and every BoxType declared after it count as
            // structures.
            get { return BoxType >= BoxType.BigOperator; }
        }

        internal void Add(Box child)
        {
            // Parent is set only here; a child put straight into Children keeps a null Parent, and
            // the upward walks stop at it.
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>
        /// 直接在公式的一行里的盒子可以在它旁边换行。
        /// </summary>
        public bool CanBreakLine()
        {
            // True only at depth two: root (no parent), then a line Row, then this box. A
            // character in the first line qualifies, but a numerator inside a fraction does not.
            return Parent != null && Parent.Parent != null && Parent.Parent.Parent == null;
        }

        /// <summary>
        /// 最近的外层结构；外面没有结构时是它自己。矩阵的行和单元格不是结构，单元格里的盒子得到MatrixBox。
        /// </summary>
        public Box GetContentBox()
        {
            // Starts at Parent, so the box itself is returned only when no ancestor is a
            // structure.
            for (Box parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent.IsStructure)
                {
                    return parent;
                }
            }
            return this;
        }

        /// <summary>
        /// 同一层中caretBox后面的兄弟里的第一个占位框，没有时为null。
        /// </summary>
        public Box FindPlaceHolderInSameLevel(Box caretBox)
        {
            if (caretBox.Parent == null)
            {
                return null;
            }
            List<Box> siblings = caretBox.Parent.Children;
            for (int i = siblings.IndexOf(caretBox) + 1; i < siblings.Count; i++)
            {
                // An index of -1 accepts any placeholder in a later sibling, whatever its source
                // position.
                Box placeHolder = siblings[i].FindPlaceHolderAfter(-1, caretBox);
                if (placeHolder != null)
                {
                    return placeHolder;
                }
            }
            return null;
        }

        /// <summary>
        /// 这个结构中在caretBox后面的第一个占位框，例如光标在分子里时空的分母。没有时为null。
        /// </summary>
        public Box FindChildPlaceHolder(Box caretBox)
        {
            // Only placeholders whose source starts at or after the end of the caret box count, so
            // ones before the caret are skipped.
            return FindPlaceHolderAfter(caretBox.Source.End, caretBox);
        }

        private Box FindPlaceHolderAfter(int index, Box caretBox)
        {
            // A depth-first search in source order that checks the box before its children. The
            // caret box itself is excluded, so a caret standing on a placeholder moves past it.
            if (this is PlaceHolderBox && this != caretBox && Source.Start >= index)
            {
                return this;
            }
            foreach (Box child in Children)
            {
                Box placeHolder = child.FindPlaceHolderAfter(index, caretBox);
                if (placeHolder != null)
                {
                    return placeHolder;
                }
            }
            return null;
        }
    }
}
