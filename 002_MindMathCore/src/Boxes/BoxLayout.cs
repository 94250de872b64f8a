/*
 * Lays out a box tree in two passes. Measure recurses on BoxType and sets FontSize, Width, Ascent
 * and Descent; it also positions children relative to their parent's origin (left edge, baseline).
 * Place then walks top-down, adds each parent's absolute position, and computes ActualWidth.
 * Layout runs Measure before Place, and it puts the root baseline at root.Ascent, so the top of
 * the first line lands at y = 0.
 */
using System;
using System.Collections.Generic;

namespace MindMath.Boxes
{
    /// <summary>
    /// 排版：给盒子树算出整个公式坐标系中的X、Width、BaseLine（y向下，第一行的顶在0）。
    /// 字体尺寸用一个简单的模型，以em（FontSize）为单位：字母数字宽0.55，运算符和关系符0.8，标点0.35，
    /// 其它符号0.6，多字母的名字每个字母0.5；字符高于基线0.75、低于基线0.25。上下标和大运算符的上下限缩小到0.7，
    /// 分数线在基线上0.25处，根号宽0.6，括号宽0.35，矩阵列间距1、行间距0.3，行与行之间0.3。
    /// </summary>
    public class BoxLayout
    {
        /// <summary>
        /// The scale for scripts and for big-operator limits.
        /// </summary>
        private const double ScriptScale = 0.7;
        private const string Operators = "+-=<>±∓×÷·≤≥≠≈≡→←⇒∈∉⊂∪∩";
        private const string Punctuation = ",.;:!'|()[]{}";

        public BoxLayout(double fontSize)
        {
            FontSize = fontSize;
        }

        /// <summary>
        /// em：公式的字号
        /// </summary>
        public double FontSize { get; }

        public void Layout(Box root)
        {
            Measure(root, FontSize);
            // Measure never sets the root's own offset, so it is cleared here; otherwise Place
            // would add a previous layout's position again.
            root.X = 0;
            root.BaseLine = 0;
            // Example: with font size 20 and one line of letters, the ascent is 15, so the
            // baseline is at y = 15 and the top at y = 0.
            Place(root, 0, root.Ascent);
        }

        /// <summary>
        /// 算出盒子的大小，子盒子的X和BaseLine先相对于这个盒子的原点（左边、基线）。
        /// </summary>
        private void Measure(Box box, double size)
        {
            box.FontSize = size;
            switch (box.BoxType)
            {
                case BoxType.Row:
                    // Only the parentless root row holds several lines; every nested Row is a
                    // single line.
                    if (box.Parent == null)
                    {
                        MeasureLines(box, size);
                    }
                    else
                    {
                        MeasureRow(box, size);
                    }
                    break;
                case BoxType.PlaceHolder:
                    // A fixed box 0.6 em wide, 0.7 em up and 0.1 em down; at size 20 that is 12 x
                    // 14 x 2.
                    SetSize(box, 0.6 * size, 0.7 * size, 0.1 * size);
                    break;
                case BoxType.Space:
                    // The width is chosen by the command text, for example "\\quad" gives 1 em; a
                    // space has no height.
                    SetSize(box, SpaceWidth(box.Source.ToString()) * size, 0, 0);
                    break;
                case BoxType.Fraction:
                    MeasureFraction(box, size);
                    break;
                case BoxType.Radical:
                    MeasureRadical(box, size);
                    break;
                case BoxType.Scripts:
                    MeasureScripts(box, size);
                    break;
                case BoxType.Accent:
                case BoxType.Vector:
                case BoxType.OverBar:
                case BoxType.UnderLine:
                    Box body = Child(box, 0, size, 0);
                    bool under = box.BoxType == BoxType.UnderLine;
                    // The body stays at x = 0. Accent, vector and overbar add 0.25 em above it,
                    // and underline adds 0.15 em below it.
                    SetSize(box, body.Width, body.Ascent + (under ? 0 : 0.25 * size), body.Descent + (under ? 0.15 * size : 0));
                    break;
                case BoxType.BigOperator:
                    // The stack inside a big operator is measured by MeasureStack itself rather
                    // than through Child, and the operator box takes the stack's size.
                    Box stack = box.Children[0];
                    MeasureStack(stack, size);
                    SetSize(box, stack.Width, stack.Ascent, stack.Descent);
                    break;
                case BoxType.Fenced:
                    MeasureFence(box, size);
                    break;
                case BoxType.Matrix:
                    MeasureMatrix((MatrixBox)box, size);
                    break;
                default:
                    // A symbol whose source matches an entry of LatexParser.BigOperators gets 1 em
                    // width and 0.9/0.35 em height instead of the text metrics.
                    if (Array.IndexOf(LatexParser.BigOperators, box.Source.ToString()) >= 0)
                    {
                        SetSize(box, size, 0.9 * size, 0.35 * size);
                    }
                    else
                    {
                        // Example: "x" at size 20 is 11 wide, 15 above the baseline and 5 below
                        // it.
                        SetSize(box, TextWidth(box.Text) * size, 0.75 * size, 0.25 * size);
                    }
                    break;
            }
        }

        private static void SetSize(Box box, double width, double ascent, double descent)
        {
            box.Width = width;
            box.Ascent = ascent;
            box.Descent = descent;
        }

        /// <summary>
        /// 排第index个子盒子，放在相对的(x, baseLine)
        /// </summary>
        private Box Child(Box box, int index, double size, double x)
        {
            Box child = box.Children[index];
            Measure(child, size);
            child.X = x;
            // Resetting X and BaseLine on each measure matters because Place adds offsets with +=;
            // stale absolute values would otherwise accumulate across layouts.
            child.BaseLine = 0;
            return child;
        }

        private static double TextWidth(string text)
        {
            if (text.Length != 1)
            {
                // A multi-letter name gets 0.5 em per letter, so "sin" is 1.5 em.
                return 0.5 * text.Length;
            }
            char c = text[0];
            // Only ASCII letters and digits get 0.55; other letters, such as Greek ones, fall
            // through to the lists below or to 0.6.
            if (char.IsLetterOrDigit(c) && c < 128)
            {
                return 0.55;
            }
            // Examples: "+" gives 0.8, "," gives 0.35, and "α" gives 0.6.
            return Operators.IndexOf(c) >= 0 ? 0.8 : Punctuation.IndexOf(c) >= 0 ? 0.35 : 0.6;
        }

        private static double SpaceWidth(string command)
        {
            switch (command)
            {
                case "\\,":
                    return 0.17;
                case "\\:":
                    return 0.22;
                case "\\;":
                    return 0.28;
                case "\\quad":
                    return 1;
                case "\\qquad":
                    return 2;
                default:
                    return 0.33;
            }
        }

        private void MeasureRow(Box row, double size)
        {
            double x = 0;
            double ascent = 0;
            double descent = 0;
            // Children sit side by side from x = 0; the row's height is the largest ascent and the
            // largest descent among them.
            for (int i = 0; i < row.Children.Count; i++)
            {
                Box child = Child(row, i, size, x);
                x += child.Width;
                ascent = Math.Max(ascent, child.Ascent);
                descent = Math.Max(descent, child.Descent);
            }
            SetSize(row, x, ascent, descent);
        }

        /// <summary>
        /// 根：各行从上往下排，行间距0.3em；根的基线是第一行的基线。
        /// </summary>
        private void MeasureLines(Box root, double size)
        {
            double width = 0;
            double baseLine = 0;
            for (int i = 0; i < root.Children.Count; i++)
            {
                Box line = Child(root, i, size, 0);
                if (i > 0)
                {
                    Box previous = root.Children[i - 1];
                    // Example at size 20: the previous line's descent 5, plus the 6 gap, plus this
                    // line's ascent 15, puts this baseline 26 lower.
                    baseLine += previous.Descent + 0.3 * size + line.Ascent;
                }
                line.BaseLine = baseLine;
                width = Math.Max(width, line.Width);
            }
            // Needs at least one line; the root's baseline is the first line's, and its descent
            // reaches to the bottom of the last line.
            Box first = root.Children[0];
            Box last = root.Children[root.Children.Count - 1];
            SetSize(root, width, first.Ascent, last.BaseLine + last.Descent);
        }

        /// <summary>
        /// 分子分母居中，分数线在基线上0.25em，和分子分母各隔0.15em，左右各留0.1em。
        /// </summary>
        private void MeasureFraction(Box box, double size)
        {
            Box numerator = Child(box, 0, size, 0);
            Box denominator = Child(box, 1, size, 0);
            double width = Math.Max(numerator.Width, denominator.Width) + 0.2 * size;
            double axis = 0.25 * size;
            double gap = 0.15 * size;
            numerator.X = (width - numerator.Width) / 2;
            // Example at size 20 with "1" over "2" (11 wide, 15 up, 5 down): the width is 15 and X
            // is 2. The numerator baseline is -5 - 3 - 5 = -13, and the denominator baseline is -5
            // + 3 + 15 = 13.
            numerator.BaseLine = -axis - gap - numerator.Descent;
            denominator.X = (width - denominator.Width) / 2;
            denominator.BaseLine = -axis + gap + denominator.Ascent;
            // Continuing the example, the ascent is 5 + 3 + 5 + 15 = 28 and the descent is 13 + 5
            // = 18.
            SetSize(box, width, axis + gap + numerator.Descent + numerator.Ascent, denominator.BaseLine + denominator.Descent);
        }

        /// <summary>
        /// 根号宽0.6em，上面的横线高出被开方数0.15em，右边留0.1em；根指数缩小到0.6，放在根号左上方。
        /// </summary>
        private void MeasureRadical(Box box, double size)
        {
            // Two children means child 0 is the index, measured at 0.6 of the size; the radicand
            // is always the last child.
            Box index = box.Children.Count == 2 ? Child(box, 0, 0.6 * size, 0) : null;
            // An index wider than 0.3 em pushes the sign right so the index does not reach left of
            // x = 0. Example at size 20: "3" at 12 is 6.6 wide, so signX is 0.6 and the radicand
            // starts at 12.6.
            double signX = index == null ? 0 : Math.Max(0, index.Width - 0.3 * size);
            Box radicand = Child(box, box.Children.Count - 1, size, signX + 0.6 * size);
            SetSize(box, radicand.X + radicand.Width + 0.1 * size, radicand.Ascent + 0.15 * size, radicand.Descent);
            if (index != null)
            {
                // The index ends 0.3 em into the sign, and its baseline is raised by half of the
                // box's ascent.
                index.X = signX + 0.3 * size - index.Width;
                index.BaseLine = -box.Ascent / 2;
                box.Ascent = Math.Max(box.Ascent, box.Ascent / 2 + index.Ascent);
            }
        }

        /// <summary>
        /// 上标升高max(0.45em, 底数高度-0.3em)，下标降低max(0.2em, 底数深度-0.05em)，都缩小到0.7。
        /// </summary>
        private void MeasureScripts(Box box, double size)
        {
            // Without a nucleus, the shifts are computed from a default one-character height, and
            // the scripts start at x = 0 from child 0.
            Box nucleus = LatexParser.Nucleus(box);
            double x = 0;
            double ascent = 0.75 * size;
            double descent = 0.25 * size;
            if (nucleus != null)
            {
                Child(box, 0, size, 0);
                x = nucleus.Width;
                ascent = nucleus.Ascent;
                descent = nucleus.Descent;
            }
            // Example at size 20 with the nucleus "x" (ascent 15, descent 5): superShift = max(9,
            // 9) = 9 and subShift = max(4, 4) = 4.
            double superShift = Math.Max(0.45 * size, ascent - 0.3 * size);
            double subShift = Math.Max(0.2 * size, descent - 0.05 * size);
            double width = x;
            for (int i = nucleus == null ? 0 : 1; i < box.Children.Count; i++)
            {
                // Every script starts at the same x, so a superscript and a subscript stack
                // vertically, and the box's width comes from the wider one.
                Box script = Child(box, i, size * ScriptScale, x);
                if (IsSuperscript(script))
                {
                    script.BaseLine = -superShift;
                    ascent = Math.Max(ascent, superShift + script.Ascent);
                }
                else
                {
                    script.BaseLine = subShift;
                    descent = Math.Max(descent, subShift + script.Descent);
                }
                width = Math.Max(width, x + script.Width);
            }
            SetSize(box, width, ascent, descent);
        }

        private static bool IsSuperscript(Box script)
        {
            // The character at the script operator position in the source decides the kind: '^'
            // means superscript, and anything else is a subscript.
            return script.Source.Source[LatexParser.ScriptOperatorIndex(script)] == '^';
        }

        /// <summary>
        /// 大运算符居中，上限在它上面、下限在它下面，各隔0.1em，都缩小到0.7。
        /// </summary>
        private void MeasureStack(Box stack, double size)
        {
            Box op = Child(stack, 0, size, 0);
            double width = op.Width;
            for (int i = 1; i < stack.Children.Count; i++)
            {
                // The operator is measured at full size and the limits at 0.7; the stack is as
                // wide as the widest of them.
                width = Math.Max(width, Child(stack, i, size * ScriptScale, 0).Width);
            }
            double ascent = op.Ascent;
            double descent = op.Descent;
            foreach (Box child in stack.Children)
            {
                // Every child, including the operator, is centred within the stack's width.
                child.X = (width - child.Width) / 2;
                if (child == op)
                {
                    continue;
                }
                if (IsSuperscript(child))
                {
                    child.BaseLine = -(op.Ascent + 0.1 * size + child.Descent);
                    // BaseLine is negative here, so child.Ascent - child.BaseLine is the distance
                    // from the stack's baseline up to the top of the upper limit.
                    ascent = child.Ascent - child.BaseLine;
                }
                else
                {
                    child.BaseLine = op.Descent + 0.1 * size + child.Ascent;
                    descent = child.BaseLine + child.Descent;
                }
            }
            // The stack is not measured through Child, so its own offset is reset here for the
            // same reason Child resets it.
            stack.X = 0;
            stack.BaseLine = 0;
            SetSize(stack, width, ascent, descent);
        }

        /// <summary>
        /// 括号和内容一样高（至少一个字符高），宽0.35em；没有括号（\left.）时宽0.1em。
        /// </summary>
        private void MeasureFence(Box box, double size)
        {
            Box left = box.Children[0];
            Box right = box.Children[2];
            // The delimiters are never passed to Measure, so their FontSize is set directly here.
            left.FontSize = right.FontSize = size;
            Box content = Child(box, 1, size, 0);
            double ascent = Math.Max(content.Ascent, 0.75 * size);
            double descent = Math.Max(content.Descent, 0.25 * size);
            double x = 0;
            foreach (Box child in box.Children)
            {
                if (child != content)
                {
                    // Each delimiter matches the content's height; an empty delimiter Text, as
                    // from \left., takes 0.1 em instead of 0.35 em.
                    SetSize(child, (child.Text.Length == 0 ? 0.1 : 0.35) * size, ascent, descent);
                }
                child.X = x;
                child.BaseLine = 0;
                x += child.Width;
            }
            SetSize(box, x, ascent, descent);
        }

        /// <summary>
        /// 每列取最宽的单元格，列间距1em，行间距0.3em，整体的中线在基线上0.25em。
        /// matrix和pmatrix的单元格在列中居中，cases靠左；pmatrix两边各有0.35em的括号，cases左边有0.5em的花括号。
        /// </summary>
        private void MeasureMatrix(MatrixBox matrix, double size)
        {
            bool cases = matrix.Environment == "cases";
            // cases reserves 0.5 em on the left only, pmatrix reserves 0.35 em on both sides, and
            // other environments reserve nothing.
            double left = cases ? 0.5 * size : matrix.Environment == "pmatrix" ? 0.35 * size : 0;
            double right = cases ? 0 : left;
            List<double> columnWidths = new List<double>();
            foreach (Box row in matrix.Children)
            {
                double ascent = 0;
                double descent = 0;
                for (int j = 0; j < row.Children.Count; j++)
                {
                    Box cell = row.Children[j];
                    Measure(cell, size);
                    // A new column is added when a row has more cells than any row before it, so
                    // rows may have different cell counts.
                    if (j == columnWidths.Count)
                    {
                        columnWidths.Add(0);
                    }
                    columnWidths[j] = Math.Max(columnWidths[j], cell.Width);
                    ascent = Math.Max(ascent, cell.Ascent);
                    descent = Math.Max(descent, cell.Descent);
                }
                // The row's width is filled in later, once all column widths are known.
                SetSize(row, 0, ascent, descent);
            }
            double contentWidth = (columnWidths.Count - 1) * size;
            columnWidths.ForEach(width => contentWidth += width);
            double height = (matrix.Children.Count - 1) * 0.3 * size;
            matrix.Children.ForEach(row => height += row.Ascent + row.Descent);
            // Example at size 20 with a 2x2 matrix of 11-wide cells (15 up, 5 down): contentWidth
            // = 20 + 22 = 42, height = 6 + 40 = 46, and top = -5 - 23 = -28. The ascent is then 28
            // and the descent 18, which centres the block 5 (0.25 em) above the baseline.
            double top = -0.25 * size - height / 2;
            double y = top;
            foreach (Box row in matrix.Children)
            {
                row.X = left;
                row.Width = contentWidth;
                // Row baselines are relative to the matrix, and cell positions are relative to
                // their row.
                row.BaseLine = y + row.Ascent;
                y += row.Ascent + row.Descent + 0.3 * size;
                double x = 0;
                for (int j = 0; j < row.Children.Count; j++)
                {
                    Box cell = row.Children[j];
                    // cases cells sit at the left of their column; the other environments centre
                    // them.
                    cell.X = x + (cases ? 0 : (columnWidths[j] - cell.Width) / 2);
                    cell.BaseLine = 0;
                    x += columnWidths[j] + size;
                }
            }
            SetSize(matrix, left + contentWidth + right, -top, top + height);
        }

        /// <summary>
        /// 把相对坐标换成整个公式的坐标，并算出ActualWidth。
        /// </summary>
        private static void Place(Box box, double parentX, double parentBaseLine)
        {
            // Relies on relative values from Measure; calling Place again without measuring first
            // would add the offsets twice.
            box.X += parentX;
            box.BaseLine += parentBaseLine;
            double right = box.X + box.Width;
            foreach (Box child in box.Children)
            {
                Place(child, box.X, box.BaseLine);
                // ActualWidth grows when a child reaches past the box's own Width.
                right = Math.Max(right, child.X + child.ActualWidth);
            }
            box.ActualWidth = right - box.X;
        }
    }
}
