/*
 * Draws a laid-out formula box tree into a WPF DrawingContext. Draw pushes one scale transform, so
 * every coordinate below it is in em units. DrawFormula paints the selection highlights first,
 * then the box tree, then the caret when active. DrawBox recurses through the tree and draws each
 * box's own mark, chosen by its BoxType, before drawing its children. Rule lengths and offsets are
 * fractions of each box's font size. Text and stretched delimiters are both built through Format
 * with one shared Cambria Math typeface.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using MindMath.Boxes;
using MindMath.Core;

namespace MindMathControl
{
    /// <summary>
    /// 用WPF画公式的盒子树：文字、分数线、根号、重音、括号，以及选中的背景、高亮的占位框和光标。
    /// 盒子的坐标以em为单位，画的时候放大scale倍。
    /// </summary>
    public class FormulaRenderer
    {
        /// <summary>
        /// Shared by all renderers. The alpha of 80 out of 255 makes the highlight translucent.
        /// </summary>
        private static readonly Typeface MathTypeface = new Typeface("Cambria Math");
        private static readonly Brush HighlightBrush = new SolidColorBrush(Color.FromArgb(80, 51, 153, 255));
        private readonly double scale;
        private readonly Pen pen;
        private readonly Pen placeHolderPen;

        public FormulaRenderer(double scale)
        {
            this.scale = scale;
            // The pen is used inside the scale transform, so its thickness is divided by scale.
            // With scale 20 the width is 0.05 em, which comes out as one unit on screen.
            pen = new Pen(Brushes.Black, 1 / scale);
            placeHolderPen = new Pen(Brushes.Gray, 1 / scale) { DashStyle = DashStyles.Dash };
        }

        /// <summary>
        /// 画整个公式。active时画光标；公式为空时光标在左上角，高1em。
        /// </summary>
        public void Draw(DrawingContext dc, Box root, List<Box> selection, CaretBoxInfo caret, bool active)
        {
            // Everything drawn until the matching Pop is in em coordinates.
            dc.PushTransform(new ScaleTransform(scale, scale));
            DrawFormula(dc, root, selection, caret, active);
            dc.Pop();
        }

        private void DrawFormula(DrawingContext dc, Box root, List<Box> selection, CaretBoxInfo caret, bool active)
        {
            // Highlights are painted before the tree so the glyphs land on top of them. Each
            // rectangle runs from the ascent above the baseline to the descent below it.
            foreach (Box box in selection)
            {
                dc.DrawRectangle(HighlightBrush, null, new Rect(box.X, box.BaseLine - box.Ascent, box.Width, box.Ascent + box.Descent));
            }
            if (root != null)
            {
                DrawBox(dc, root);
            }
            if (!active)
            {
                return;
            }
            // Defaults used when caret is null: the origin and a height of 1 em.
            Point location = new Point(0, 0);
            double height = 1;
            if (caret != null)
            {
                // The call may overwrite both the location and the height through ref.
                caret.updateCaretLocation(ref location, ref height);
            }
            dc.DrawLine(pen, location, new Point(location.X, location.Y + height));
        }

        private void DrawBox(DrawingContext dc, Box box)
        {
            double size = box.FontSize;
            double top = box.BaseLine - box.Ascent;
            double right = box.X + box.Width;
            switch (box.BoxType)
            {
                case BoxType.Char:
                case BoxType.Symbol:
                    // Characters inside a FencedBox are delimiters. They are stretched to the
                    // box's full height instead of being drawn at text size.
                    if (box.Parent is FencedBox)
                    {
                        DrawDelimiter(dc, box.Text, box.X, top, box.Width, box.Ascent + box.Descent, size);
                    }
                    else
                    {
                        // Big operators are found by their source text. They are drawn 1.3 times
                        // larger but stay centred in the same box width, so at size 1 they use 1.3
                        // em.
                        bool bigOperator = Array.IndexOf(LatexParser.BigOperators, box.Source.ToString()) >= 0;
                        DrawText(dc, box.Text, box.X, box.BaseLine, box.Width, bigOperator ? 1.3 * size : size);
                    }
                    break;
                case BoxType.PlaceHolder:
                    // A focused placeholder gets the highlight fill. The dashed outline is inset
                    // 0.05 size on each side.
                    Brush fill = ((PlaceHolderBox)box).Focus ? HighlightBrush : null;
                    dc.DrawRectangle(fill, placeHolderPen, new Rect(box.X + 0.05 * size, top, box.Width - 0.1 * size, box.Ascent + box.Descent));
                    break;
                case BoxType.Fraction:
                    // The bar sits 0.25 size above the baseline and is inset 0.05 size at each
                    // end. For size 1 and baseline 2 it is drawn at y 1.75.
                    double axis = box.BaseLine - 0.25 * size;
                    dc.DrawLine(pen, new Point(box.X + 0.05 * size, axis), new Point(right - 0.05 * size, axis));
                    break;
                case BoxType.Radical:
                    // The last child is treated as the radicand. The sign starts 0.6 size to its
                    // left.
                    Box radicand = box.Children[box.Children.Count - 1];
                    double signX = radicand.X - 0.6 * size;
                    double bottom = box.BaseLine + box.Descent;
                    double barY = radicand.BaseLine - radicand.Ascent - 0.1 * size;
                    // The sign has three strokes. The first starts 40 percent of the way up from
                    // the bottom and runs down to the bottom. The second climbs to the bar height.
                    // The third is the bar itself, which runs to the box's right edge. With bottom
                    // 3 and barY 1, the first stroke starts at y 3 − 0.4 × 2 = 2.2.
                    DrawLines(dc, new Point(signX, bottom - 0.4 * (bottom - barY)), new Point(signX + 0.25 * size, bottom), new Point(signX + 0.55 * size, barY), new Point(right - 0.05 * size, barY));
                    break;
                case BoxType.Accent:
                    double hatY = top + 0.2 * size;
                    // The hat peaks at the horizontal centre, 0.05 size below the top. Its ends
                    // are 0.2 size below the top and inset 0.1 size.
                    DrawLines(dc, new Point(box.X + 0.1 * size, hatY), new Point(box.X + box.Width / 2, top + 0.05 * size), new Point(right - 0.1 * size, hatY));
                    break;
                case BoxType.Vector:
                    double arrowY = top + 0.15 * size;
                    // A line across the full width, then a barb going back left and up from the
                    // right end.
                    DrawLines(dc, new Point(box.X, arrowY), new Point(right, arrowY), new Point(right - 0.12 * size, arrowY - 0.08 * size));
                    break;
                case BoxType.OverBar:
                    dc.DrawLine(pen, new Point(box.X, top + 0.1 * size), new Point(right, top + 0.1 * size));
                    break;
                case BoxType.UnderLine:
                    // The line sits 0.05 size above the bottom of the descent.
                    double lineY = box.BaseLine + box.Descent - 0.05 * size;
                    dc.DrawLine(pen, new Point(box.X, lineY), new Point(right, lineY));
                    break;
                case BoxType.Matrix:
                    string environment = ((MatrixBox)box).Environment;
                    // Only pmatrix and cases get delimiters here; any other environment draws just
                    // its children. Parentheses fill strips 0.35 size wide at both edges, while
                    // cases gets a single brace 0.5 size wide on the left.
                    if (environment == "pmatrix")
                    {
                        DrawDelimiter(dc, "(", box.X, top, 0.35 * size, box.Ascent + box.Descent, size);
                        DrawDelimiter(dc, ")", right - 0.35 * size, top, 0.35 * size, box.Ascent + box.Descent, size);
                    }
                    else if (environment == "cases")
                    {
                        DrawDelimiter(dc, "{", box.X, top, 0.5 * size, box.Ascent + box.Descent, size);
                    }
                    break;
            }
            // Children are drawn after the box's own mark, so they paint over it.
            foreach (Box child in box.Children)
            {
                DrawBox(dc, child);
            }
        }

        private void DrawLines(DrawingContext dc, params Point[] points)
        {
            // Joins each point to the next one. Fewer than two points draws nothing.
            for (int i = 1; i < points.Length; i++)
            {
                dc.DrawLine(pen, points[i - 1], points[i]);
            }
        }

        private static FormattedText Format(string text, double size)
        {
            return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, MathTypeface, size, Brushes.Black, 1.0);
        }

        /// <summary>
        /// 文字在盒子里水平居中，基线对齐
        /// </summary>
        private static void DrawText(DrawingContext dc, string text, double x, double baseLine, double width, double size)
        {
            FormattedText formatted = Format(text, size);
            // The x offset centres the text: (box width − text width) / 2. DrawText positions the
            // text by its top, so formatted.Baseline is subtracted to put the glyph baseline on
            // the box's baseline.
            dc.DrawText(formatted, new Point(x + (width - formatted.WidthIncludingTrailingWhitespace) / 2, baseLine - formatted.Baseline));
        }

        /// <summary>
        /// 括号竖直拉伸到height
        /// </summary>
        private static void DrawDelimiter(DrawingContext dc, string text, double x, double top, double width, double height, double size)
        {
            // Empty delimiter text draws nothing.
            if (text.Length == 0)
            {
                return;
            }
            FormattedText formatted = Format(text, size);
            // The matrix scales only y, by height / text height, and moves the origin to the
            // centred x and the box top. A glyph 1.2 tall in a box 3.6 tall is stretched 3 times.
            dc.PushTransform(new MatrixTransform(1, 0, 0, height / formatted.Height, x + (width - formatted.WidthIncludingTrailingWhitespace) / 2, top));
            dc.DrawText(formatted, new Point(0, 0));
            dc.Pop();
        }
    }
}
