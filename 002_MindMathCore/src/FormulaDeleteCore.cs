/*
 * Computes the formula text after each kind of deletion, working only from the parsed box tree and
 * source offsets. Each public method finds the range to remove or rewrite, and all but the column
 * removal pass it through Replace, which also builds the new caret SourceSpan. Most structure
 * handlers follow two steps: the first delete of real content swaps the slot for {}, and a later
 * delete of the resulting placeholder removes or unwraps the structure. Join keeps command names
 * from merging with following letters when text is spliced. SelectedBoxes and DeepestRow are
 * shared with the editor control for Shift selection.
 */
using System.Collections.Generic;
using MindMath.Boxes;

namespace MindMath.Core
{
    /// <summary>
    /// 删除后的公式文本。每个方法返回整个新公式，并把caret设成新公式中的光标（长度0）。
    /// 结构里唯一的内容被删掉时先留下空位（占位框），再删这个空位时拆掉结构。
    /// owner是公式控件；这里只用盒子和它们的源码位置。
    /// </summary>
    public static class FormulaDeleteCore
    {
        /// <summary>
        /// 删掉选中的一段range。这一段先扩大到最深的包含它的行中它碰到的整个盒子，所以不会把结构切开。
        /// </summary>
        public static string FormulaAfterDeleteSource(object owner, SourceSpan range, ref SourceSpan caret)
        {
            int start = range.Start;
            int end = range.End;
            // The range's own text is parsed again, so the boxes come from the same source that
            // the offsets index.
            List<Box> boxes = SelectedBoxes(LatexParser.Parse(range.Source), range);
            // When no boxes are found, the raw range is deleted as it is.
            if (boxes.Count > 0)
            {
                // Widening example: a range from 4 to 6 that touches a box spanning 2 to 7 deletes
                // from 2 to 7.
                start = System.Math.Min(start, boxes[0].Source.Start);
                end = System.Math.Max(end, boxes[boxes.Count - 1].Source.End);
            }
            // The caret ends at the start of what was removed.
            return Replace(range.Source, start, end, "", start, ref caret);
        }

        /// <summary>
        /// 按普通文本删掉deleteBox。删空组的占位框时连花括号一起删，删空行的占位框时删掉这一行。
        /// </summary>
        public static string FormulaAfterDeleteNormalBox(object owner, Box deleteBox, ref SourceSpan caret)
        {
            Box parent = deleteBox.Parent;
            // Only a placeholder gets the structural cases; anything else is cut out as plain
            // text.
            if (deleteBox is PlaceHolderBox && parent != null)
            {
                // An empty braced group is removed whole, braces included.
                if (IsBraced(parent))
                {
                    return Replace(parent.Source.Source, parent.Source.Start, parent.Source.End, "", parent.Source.Start, ref caret);
                }
                // The grandparent is the root, so parent is a top-level formula line; it is
                // removed only when another line remains.
                if (parent.Parent != null && parent.Parent.Parent == null && parent.Parent.Children.Count > 1)
                {
                    return RemoveRow(parent, ref caret);
                }
            }
            return Replace(deleteBox.Source.Source, deleteBox.Source.Start, deleteBox.Source.End, "", deleteBox.Source.Start, ref caret);
        }

        /// <summary>
        /// 大运算符的上限或下限：先清空，再删掉这个上限或下限（连同^或_）。
        /// </summary>
        public static string FormulaAfterDeleteBigOpBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            return DeleteScript(contentBox, deleteBox, ref caret);
        }

        /// <summary>
        /// 重音、上划线、下划线、向量：先清空参数，再删掉整个结构。
        /// </summary>
        public static string FormulaAfterDeleteAccentBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            // Real content: the argument is replaced by {}, which leaves a placeholder for the
            // next delete.
            if (!(deleteBox is PlaceHolderBox))
            {
                return EmptySlot(Slot(contentBox, deleteBox), ref caret);
            }
            // The argument is already empty, so the whole accent structure is removed.
            return Replace(contentBox.Source.Source, contentBox.Source.Start, contentBox.Source.End, "", contentBox.Source.Start, ref caret);
        }

        /// <summary>
        /// 分子或分母：先清空，再拆掉分式，只留下另一半的内容。
        /// </summary>
        public static string FormulaAfterDeleteFracBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            Box slot = Slot(contentBox, deleteBox);
            if (!(deleteBox is PlaceHolderBox))
            {
                return EmptySlot(slot, ref caret);
            }
            // Which half was emptied decides which half survives.
            bool numerator = slot == contentBox.Children[0];
            // The other half's content, without its braces.
            string kept = Inner(contentBox.Children[numerator ? 1 : 0]);
            SourceSpan source = contentBox.Source;
            // The caret sits where the removed half was: before the kept text for a numerator,
            // after it for a denominator. Example: deleting the empty numerator of \frac{}{ab}
            // starting at 0 gives ab with the caret at 0.
            return Replace(source.Source, source.Start, source.End, kept, source.Start + (numerator ? 0 : kept.Length), ref caret);
        }

        /// <summary>
        /// 删括号时去掉\left和\right，留下内容；内容唯一的盒子先删成空位，再删空位时去掉整个括号。
        /// </summary>
        public static string FormulaAfterDeleteFencedBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            SourceSpan source = contentBox.Source;
            // A delimiter was deleted: the fence is unwrapped and the inner row's content is kept;
            // the caret goes where that delimiter was, at the front for the left one.
            if (((FencedBox)contentBox).IsDelimeterBox(deleteBox))
            {
                string kept = Inner(contentBox.Children[1]);
                return Replace(source.Source, source.Start, source.End, kept, source.Start + (deleteBox == contentBox.Children[0] ? 0 : kept.Length), ref caret);
            }
            if (!(deleteBox is PlaceHolderBox))
            {
                // Non-placeholder content: only the inner span is deleted, which keeps \left and
                // \right.
                SourceSpan inner = contentBox.Children[1].Source;
                return Replace(source.Source, inner.Start, inner.End, "", inner.Start, ref caret);
            }
            // A placeholder: the whole fence is removed.
            return Replace(source.Source, source.Start, source.End, "", source.Start, ref caret);
        }

        /// <summary>
        /// 根指数被删时去掉[n]；被开方数先清空，再删掉整个根式。
        /// </summary>
        public static string FormulaAfterDeleteRadicalBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            Box slot = Slot(contentBox, deleteBox);
            SourceSpan source = contentBox.Source;
            // With two children the first is the index, and deleting inside it removes that slot's
            // whole source span at once, with no placeholder step.
            if (contentBox.Children.Count == 2 && slot == contentBox.Children[0])
            {
                return Replace(source.Source, slot.Source.Start, slot.Source.End, "", slot.Source.Start, ref caret);
            }
            if (!(deleteBox is PlaceHolderBox))
            {
                return EmptySlot(slot, ref caret);
            }
            return Replace(source.Source, source.Start, source.End, "", source.Start, ref caret);
        }

        /// <summary>
        /// 上标或下标：先清空，再删掉这个角标（连同^或_）；底数的组同样先清空再删掉。
        /// </summary>
        public static string FormulaAfterDeleteScriptBox(object owner, Box deleteBox, ref SourceSpan caret)
        {
            return DeleteScript(deleteBox.GetContentBox(), deleteBox, ref caret);
        }

        /// <summary>
        /// 单元格里唯一的盒子删成空位。删空单元格时，整行都空就删掉这一行（只有一行时删掉整个矩阵），
        /// 整列都空就删掉这一列，光标到前一个单元格的末尾；否则什么也不做（needUpdate为false）。
        /// </summary>
        public static string FormulaAfterDeleteMatrixBox(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret, out bool needUpdate)
        {
            needUpdate = true;
            string text = deleteBox.Source.Source;
            if (!(deleteBox is PlaceHolderBox))
            {
                // Content in a cell is removed as plain text.
                return Replace(text, deleteBox.Source.Start, deleteBox.Source.End, "", deleteBox.Source.Start, ref caret);
            }
            Box cell = deleteBox;
            // Climbs to the cell, which is the box whose grandparent is the matrix.
            while (cell.Parent.Parent != contentBox)
            {
                cell = cell.Parent;
            }
            Box row = cell.Parent;
            int column = row.Children.IndexOf(cell);
            if (row.Children.TrueForAll(IsEmpty))
            {
                // A single empty row means the whole matrix environment is removed.
                if (contentBox.Children.Count == 1)
                {
                    return Replace(text, contentBox.Source.Start, contentBox.Source.End, "", contentBox.Source.Start, ref caret);
                }
                return RemoveRow(row, ref caret);
            }
            // Column 0 is never removed, and neither is a column with any non-empty cell; a row
            // shorter than the column counts as empty there. In those cases the text is returned
            // unchanged and needUpdate is false.
            if (column == 0 || !contentBox.Children.TrueForAll(other => other.Children.Count <= column || IsEmpty(other.Children[column])))
            {
                needUpdate = false;
                return text;
            }
            // The caret target is the end of the cell before the removed one in this row.
            int caretIndex = row.Children[column - 1].Source.End;
            // Rows are edited from last to first so that earlier offsets in text stay valid.
            for (int i = contentBox.Children.Count - 1; i >= 0; i--)
            {
                List<Box> cells = contentBox.Children[i].Children;
                if (cells.Count > column)
                {
                    // The span from the previous cell's end to this cell's end holds the ampersand
                    // and the cell. For example, in a&b with b spanning 2 to 3, the text from 1 to
                    // 3 is removed.
                    int start = cells[column - 1].Source.End;
                    text = text.Remove(start, cells[column].Source.End - start);
                    // Removals before the caret shift it left by their length; this row's own
                    // removal starts exactly at the caret and does not move it.
                    caretIndex -= start < caretIndex ? cells[column].Source.End - start : 0;
                }
            }
            // The caret is built here directly because several spans were removed.
            caret = new SourceSpan(text, caretIndex, 0);
            return text;
        }

        /// <summary>
        /// 选中的盒子：包含range的最深的行中和range有重叠的子盒子，按顺序。
        /// </summary>
        internal static List<Box> SelectedBoxes(Box root, SourceSpan range)
        {
            List<Box> boxes = new List<Box>();
            Box row = root == null ? null : DeepestRow(root, range);
            if (row != null)
            {
                // Spans are treated as half-open, so a child that touches the range only at an
                // edge is not included.
                boxes = row.Children.FindAll(child => child.Source.Start < range.End && range.Start < child.Source.End);
            }
            return boxes;
        }

        /// <summary>
        /// 包含range的最深的行；range正好是一个子盒子时不进入它，这样这个盒子被整个选中。
        /// </summary>
        private static Box DeepestRow(Box box, SourceSpan range)
        {
            foreach (Box child in box.Children)
            {
                SourceSpan source = child.Source;
                // Descends only into a child that contains the range and is strictly larger than
                // it; a child equal to the range stays whole and is selected from its parent row.
                if (source.Start <= range.Start && range.End <= source.End && (source.Start < range.Start || range.End < source.End))
                {
                    Box row = DeepestRow(child, range);
                    if (row != null)
                    {
                        return row;
                    }
                }
            }
            // Only Row boxes qualify; a box that is not a row and has no row beneath it returns
            // null, so the caller's loop tries the next child.
            return box.BoxType == BoxType.Row ? box : null;
        }

        private static string DeleteScript(Box contentBox, Box deleteBox, ref SourceSpan caret)
        {
            Box slot = Slot(contentBox, deleteBox);
            if (!(deleteBox is PlaceHolderBox))
            {
                return EmptySlot(slot, ref caret);
            }
            // The nucleus is removed from its own start; a script is removed from the operator
            // index, so its ^ or _ goes with it.
            int start = slot == LatexParser.Nucleus(contentBox) ? slot.Source.Start : LatexParser.ScriptOperatorIndex(slot);
            return Replace(slot.Source.Source, start, slot.Source.End, "", start, ref caret);
        }

        /// <summary>
        /// box所在的结构contentBox的那个参数（contentBox或大运算符的叠放盒子的直接子盒子）
        /// </summary>
        private static Box Slot(Box contentBox, Box box)
        {
            // The climb also stops under a StackBox, so each limit of a big operator is its own
            // slot.
            while (box.Parent != contentBox && !(box.Parent is StackBox))
            {
                box = box.Parent;
            }
            return box;
        }

        private static bool IsEmpty(Box row)
        {
            // An empty row has exactly one child, and that child is a placeholder.
            return row.Children.Count == 1 && row.Children[0] is PlaceHolderBox;
        }

        /// <summary>
        /// 行是否是一个花括号组（源码以{开始，内容在它后面）
        /// </summary>
        private static bool IsBraced(Box row)
        {
            // The first child must start after the brace; this tells a group such as {a} apart
            // from a row whose first child itself starts with {.
            return row.BoxType == BoxType.Row && row.Source.Length > 0 && row.Source.Source[row.Source.Start] == '{' && row.Children[0].Source.Start > row.Source.Start;
        }

        /// <summary>
        /// 行的内容，不含花括号
        /// </summary>
        private static string Inner(Box row)
        {
            string text = row.Source.ToString();
            if (IsEmpty(row))
            {
                return "";
            }
            if (IsBraced(row))
            {
                // Drops the leading { and, if present, the closing }: {ab} gives ab, and an
                // unclosed {ab also gives ab.
                return text.Substring(1, text.Length - (text.EndsWith("}") ? 2 : 1));
            }
            return text;
        }

        private static string EmptySlot(Box slot, ref SourceSpan caret)
        {
            // Replaces the slot with {} and puts the caret between the braces.
            return Replace(slot.Source.Source, slot.Source.Start, slot.Source.End, "{}", slot.Source.Start + 1, ref caret);
        }

        /// <summary>
        /// 删掉一行（公式的一行或矩阵的一行）和它前面的\\，是第一行时删掉它后面的\\。
        /// </summary>
        private static string RemoveRow(Box row, ref SourceSpan caret)
        {
            List<Box> rows = row.Parent.Children;
            int index = rows.IndexOf(row);
            string text = row.Source.Source;
            // Not the first row: removes from the previous row's end through this row's end, which
            // takes the separator between them.
            if (index > 0)
            {
                int start = rows[index - 1].Source.End;
                return Replace(text, start, row.Source.End, "", start, ref caret);
            }
            // First row: removes from its start up to the next row's start, which takes the
            // separator after it; this needs at least two rows.
            return Replace(text, row.Source.Start, rows[1].Source.Start, "", row.Source.Start, ref caret);
        }

        /// <summary>
        /// 把text中的[start, end)换成replacement，光标在caretIndex。
        /// </summary>
        private static string Replace(string text, int start, int end, string replacement, int caretIndex, ref SourceSpan caret)
        {
            // Join may put a space at this seam, and that shifts everything after it by one.
            string head = Join(text.Substring(0, start), replacement);
            // Only a space that Join adds before the replacement is counted. For example,
            // replacing at 3 with x right after \pi gives the head "\pi x", so a caret at 3 moves
            // to 4.
            caretIndex += caretIndex >= start ? head.Length - start - replacement.Length : 0;
            caret = new SourceSpan(Join(head, text.Substring(end)), caretIndex, 0);
            return caret.Source;
        }

        /// <summary>
        /// 连接两段文本；左边以命令名结尾、右边以字母开始时中间加一个空格，免得连成另一个命令（例如\pi和x）。
        /// </summary>
        private static string Join(string left, string right)
        {
            int i = left.Length;
            // Walks back over the ASCII letters at the end of left.
            while (i > 0 && char.IsLetter(left[i - 1]) && left[i - 1] < 128)
            {
                i--;
            }
            // The letters count as a command only if they directly follow a backslash: \pi
            // followed by x gives "\pi x", but ab followed by x stays abx.
            bool command = i > 0 && i < left.Length && left[i - 1] == '\\';
            return command && right.Length > 0 && char.IsLetter(right[0]) ? left + " " + right : left + right;
        }
    }
}
